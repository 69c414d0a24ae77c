using WelnoRio.Analysis.Analytes;
using System;
using System.Collections.Generic;

namespace WelnoRio.Analysis.Analytes
{
    public class AnalyteListCollection: List<AnalyteListItem>
    {
        /// <summary>
        /// Ensures that the DisplayName which is used in the Analyte selection menu
        /// is uniquely defined for each analyte, so that there can never be two 
        /// analytes with the same DisplayName added to the collection.
        /// </summary>
        /// <param name="ali"></param>
        public new void Add(AnalyteListItem ali)
        {
            ali.DisplayName = GetMenuDisplayName(ali.ToString());
            base.Add(ali);
        }

        public void SortAlphabetic()
        {
            // Throws if any Name is null, because CompareTo is called on x.Name.
            this.Sort((AnalyteListItem x, AnalyteListItem y) => { return x.Name.CompareTo(y.Name); });
        }

        /// <summary>
        /// Checks whether the requested DisplayName is already taken by an AnalyteListItem,
        /// and if so returns a name based on the initial value, so that all names are unique.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public String GetMenuDisplayName(String name)
        {
            String strDisplayName = name;
            int k = 0;
            // For a taken "X [1]", this tries "X [1] (0)", then "X [1] (1)", and so on until one
            // is free.
            while (Contains(strDisplayName))
            {
                strDisplayName = $"{name} ({k++})";
            }
            return strDisplayName;
        }

        /// <summary>
        /// Returns true iff a member of the this collection has the given DisplayName
        /// </summary>
        /// <param name="strDisplayName"></param>
        /// <returns></returns>
        public Boolean Contains(String strDisplayName)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // Items with an empty DisplayName never match, so a duplicate empty name can still
                // be added.
                if (String.IsNullOrEmpty(this[i].DisplayName))
                {
                    continue;
                }
                if (this[i].DisplayName == strDisplayName)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Returns all AnalyteListItems with the given name.
        /// </summary>
        /// <param name="name"></param>
        public new List<AnalyteListItem> this[String name]
        {
            get
            {
                return this.FindAll((AnalyteListItem ali) => { return ali.Name == name; });
            }
        }

        /// <summary>
        /// Returns an analyte given its DisplayName
        /// </summary>
        /// <param name="strDisplayName"></param>
        /// <returns></returns>
        public AnalyteListItem GetAliFromDisplayName(String strDisplayName)
        {
            return this.Find((AnalyteListItem ali) => { return ali.DisplayName == strDisplayName; });
        }
    }

	public class AnalyteListItem
	{
		public String Name;
        public String DisplayName;
		public String FileName;
        public String UFID;
        public String UPID;
		public String Version;
		public List<String> AllowedInstruments;


		public AnalyteListItem(Analyte an)
		{
			// A null analyte leaves every field null, and ToString then gives " []".
			if (an == null) return;
			Name = an.Name;
			UFID = an.UFID;
			UPID = an.UPID;
			Version = an.Version;
			AllowedInstruments = an.AllowedInstruments;
		}

		public AnalyteListItem(Analyte an, String file)
		{
            if (an == null)
            {
                return;
            }
            Name             = an.Name;
            UFID             = an.UFID;
            UPID             = an.UPID;
            Version          = an.Version;
            FileName         = file;
			AllowedInstruments = an.AllowedInstruments;
        }

        public override string ToString()
		{
			return Name + " [" + Version + "]";
		}
	}
}
