/*
 * Lookup tables of unit names and their numeric factors: concentration scales, plus mass relative
 * to grams and volume relative to litres.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelnoRio.Helpers
{
    public static class Units
    {
        private static Dictionary<string, double> AvailableUnits = new Dictionary<string, double>
        {
            {"ppm", 1000000},
            {"ppb", 1000000000},
            {"percent", 100},
            {"%-wt", 100},
            {"ppth", 1000},
            {"%", 100},
            {"mM", 1000},
            {"millimolar", 1000},
            {"micromolar", 1000000},
            {"µM", 1000000},
            {"nM", 1000000000},
            {"ppt", 1000000000000},
            {"mg/L", 1000000},
            {"µg/L", 1000000000},
            {"ng/L", 1000000000000}
        };

        public static Dictionary<string, double> Mass = new Dictionary<string, double>
        {
            {"kg", 1000},
            {"g", 1},
            {"mg", 0.001},
            {"ug", 0.000001}
        };

        public static Dictionary<string, double> Volume = new Dictionary<string, double>
        {
            {"L", 1},
            {"mL", 0.001},
            {"uL", 0.000001}
        };

        /// <summary>
        /// Names match case-sensitively, and an unknown name gives 1.0, so "ppm" gives 1e6 while
        /// "PPM" gives 1.
        /// </summary>
        public static double Scale(this string strUnits)
        {
            if (!AvailableUnits.ContainsKey(strUnits))
            {
                return 1.0;
            }

            return AvailableUnits[strUnits];
        }

        /// <summary>
        /// The unit names of a kind: "Mass", "Volume", otherwise concentration units.
        /// </summary>
        public static List<string> GetAvailableUnits(string strType)
        {
            // Any type other than "Mass" or "Volume" falls back to the concentration unit names.
            var units = strType == "Mass" ? Mass : strType == "Volume" ? Volume : AvailableUnits;
            return units.Keys.ToList();
        }
    }
}
