/*
 * Keeps a list of manual field positions that can also be looked up by field name.
 */
using System.Collections.Generic;

namespace WelnoRio.Base.Manuals
{
    public class CustomFieldDataList : List<ManualFieldData>
    {
        /// <summary>
        /// Searches the list in order and returns the first entry whose Name matches exactly, or
        /// null if none does; integer indexing still works.
        /// </summary>
        new public ManualFieldData this[string s]
        {
            get
            {
                foreach (var e in this)
                {
                    if (e.Name == s) return e;
                }
                return null;
            }
        }

        public CustomFieldDataList() : base()
        {
        }
    }
}
