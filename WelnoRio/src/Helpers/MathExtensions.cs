using System;
using System.Collections.Generic;
using System.Linq;

namespace WelnoRio.Helpers
{
    public static class MathExtensions
    {
        /// <summary>
        /// Needs at least two values, otherwise the result is NaN. The result is the population
        /// standard deviation.
        /// </summary>
        public static double Stdev(this List<double> array)
        {
            return DataAnalysis.StandardDeviation(array);
        }

        public static double Stdev(this double[] array) { 
            return DataAnalysis.StandardDeviation(new List<double>(array));
        }

        public static List<double> Clone(this List<double> list)
        {
            return new List<double>(list);
        }

        /// <summary>
        /// Absolute wavenumbers (cm-1) to wavelengths (nm), and back: x -> 1e7 / x.
        /// </summary>
        public static IEnumerable<double> WavenumbersToWavelengths(this IEnumerable<double> wavenumbers)
        {
            return wavenumbers.Select(wn => 1e7 / wn);
        }

        public static IEnumerable<double> WavelengthsToWavenumbers(this IEnumerable<double> wavelengths)
        {
            return wavelengths.Select(nm => 1e7 / nm);
        }

        public static double Square(this double d)
        {
            return d * d;
        }

        /// <summary>
        /// Take a vertical slice (many horizontal lines), assert that the dimensions are the same. Then take an average
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static List<double> VerticalAverage(this List<List<double>> array) 
        { 
            var list = new List<double>();

            // The column count comes from the first row, so an empty outer list throws, and a
            // shorter row throws IndexOutOfRangeException.
            for (int i=0;i<array[0].Count;i++)
            {
                double sum = 0.0;
                for (int j = 0; j<array.Count; j++)
                {
                    sum += array[j][i];
                }
                list.Add(sum/array.Count);
            }
            return list;
        }
    }
}
