using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelnoRio.Helpers;

namespace WelnoRio.Spectrometers.Serialization
{
    /// <summary>
    /// The known spectrometers with their settings and calibration (spectrometers.xml), looked up
    /// by serial number.
    /// </summary>
    public class SpectrometerList
    {
        public List<Spectrometer> Spectrometers { get; set; } = new List<Spectrometer>();

        /// <summary>
        /// Reads the list from strFilename. A missing file is created with an empty list; an
        /// unreadable one gives an empty list.
        /// </summary>
        public static SpectrometerList DeserializeOrCreate(string strFilename)
        {
            if (File.Exists(strFilename))
                return XmlFileSerialization.Deserialize<SpectrometerList>(strFilename) ?? new SpectrometerList();

            var list = new SpectrometerList();
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(strFilename)));
            list.Serialize(strFilename);
            return list;
        }

        public void Serialize(string strFilename)
        {
            XmlFileSerialization.Serialize(this, strFilename);
        }

        public void Add(Spectrometer spectrometer)
        {
            Spectrometers.Add(spectrometer);
        }

        public bool Exists(Spectrometer spectrometer)
        {
            return Spectrometers.Contains(spectrometer);
        }

        public bool Exists(string strSerialNumber)
        {
            return this[strSerialNumber] != null;
        }

        /// <summary>
        /// The spectrometer with this serial number, or null. Setting replaces it, or adds the
        /// value when there is none.
        /// </summary>
        public Spectrometer this[string strSerialNumber]
        {
            get => Spectrometers.FirstOrDefault(s => s.SerialNumber == strSerialNumber);
            set
            {
                int nIndex = Spectrometers.FindIndex(s => s.SerialNumber == strSerialNumber);
                if (nIndex < 0)
                    Spectrometers.Add(value);
                else
                    Spectrometers[nIndex] = value;
            }
        }
    }
}
