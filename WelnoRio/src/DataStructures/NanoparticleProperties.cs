/*
 * Holds five nanoparticle properties as strings, all present from construction with empty values.
 * FromArray and ToArray convert to and from a fixed five-slot order: size, density,
 * absorption_wavelength, ratio, adsorption_width. Note that this order puts ratio before
 * adsorption_width, unlike the constructor. The getters parse single entries.
 */
using WelnoRio.Base;
using WelnoRio.Helpers;

namespace WelnoRio.DataStructures
{
    public class NanoparticleProperties : SerializableDictionary<string, string>
    {
        public NanoparticleProperties()
        {
            Add("size", "");
            Add("density", "");
            Add("absorption_wavelength", "");
            Add("adsorption_width", "");
            Add("ratio", "");
        }

        /// <summary>
        /// Needs at least five elements or it throws IndexOutOfRangeException. Density uses
        /// scientific notation, so 1.5e10 becomes "1.5000E+010". The formatting follows the current
        /// culture, as does the parsing in ToArray.
        /// </summary>
        public static NanoparticleProperties FromArray(double[] results)
        {
                return new NanoparticleProperties
                {
                    ["size"] = $"{results[0]:F4}",
                    ["density"] = $"{results[1]:E4}",
                    ["absorption_wavelength"] = $"{results[2]:F4}",
                    ["ratio"] = $"{results[3]:F4}",
                    ["adsorption_width"] = $"{results[4]:F4}"
                };
        }

        public string ToXml()
        {
            return XmlStringSerialization.Serialize(this, true);
        }

        /// <summary>
        /// An empty or unparseable entry becomes 0, so a freshly constructed instance returns five
        /// zeros.
        /// </summary>
        public double[] ToArray()
        {
            double.TryParse(this["size"], out var atrr0);
            double.TryParse(this["density"], out var atrr1);
            double.TryParse(this["absorption_wavelength"], out var atrr2);
            double.TryParse(this["ratio"], out var atrr3);
            double.TryParse(this["adsorption_width"], out var atrr4);

            return new[] { atrr0, atrr1, atrr2, atrr3, atrr4 };
        }

        public double Size()
        {
            double.TryParse(this["size"], out var s);
            return s;
        }

        public double Density()
        {
            double.TryParse(this["density"], out var s);
            return s;
        }

        public double Width()
        {
            double.TryParse(this["adsorption_width"], out var s);
            return s;
        }

        public double Ratio()
        {
            double.TryParse(this["ratio"], out var s);
            return s;
        }
    }
}
