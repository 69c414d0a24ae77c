using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using WelnoRio.Base;
using WelnoRio.Helpers;

namespace WelnoRio.Analysis.LibraryAnalysis
{
    /// <summary>
    /// A named list of reference spectra, stored as an XML library file (*.xmllib). Each entry is
    /// named by its spectrum's Name.
    /// </summary>
    [Serializable]
    public class Library
    {
        [XmlAttribute]
        public string Name { get; set; }

        public List<CompressedSpectrum> Items { get; set; } = new List<CompressedSpectrum>();

        [XmlIgnore]
        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// The name of entry n.
        /// </summary>
        public string this[int n]
        {
            get { return Items[n].Name; }
        }

        /// <summary>
        /// Entry n as a one-spectrum sequence.
        /// </summary>
        public Sequence Take(int n)
        {
            return Items[n].GetSequence();
        }

        /// <summary>
        /// Adds the last spectrum of the sequence under the given name.
        /// </summary>
        public void Add(Sequence seq, string strName)
        {
            var cs = new CompressedSpectrum(seq);
            cs.Attributes["Name"] = strName;
            Items.Add(cs);
        }

        public void Clear()
        {
            Items.Clear();
        }

        /// <summary>
        /// False when the file could not be written.
        /// </summary>
        public bool Save(string strFilename)
        {
            if (string.IsNullOrEmpty(Name))
                Name = Path.GetFileNameWithoutExtension(strFilename);
            return this.Serialize(strFilename);
        }

        /// <summary>
        /// Null when the file is missing or not a library.
        /// </summary>
        public static Library Load(string strFilename)
        {
            return XmlFileSerialization.Deserialize<Library>(strFilename);
        }
    }
}
