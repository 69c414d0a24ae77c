using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace WelnoRio.Helpers
{
  public static class DataFormattingExtensions
    {
        /// <summary>
        /// An empty array throws IndexOutOfRangeException at the last element. Values are formatted
        /// with the invariant culture, so a decimal comma never splits a field.
        /// </summary>
        public static string ToCsvArray(this double[] array,string format="0")
        {
            var sb = new StringBuilder();

            for (int i = 0; i < array.Length-1; i++)
            {
                sb.Append(array[i].ToString(format, CultureInfo.InvariantCulture)+ ",");
            }

            sb.Append(array[array.Length-1].ToString(format, CultureInfo.InvariantCulture));

            return sb.ToString();
        }

        public static string ToCsvArray(this List<double> array, string format = "0")
        {
            return array.ToArray().ToCsvArray(format);
        }

        public static string ToStringWithSignificantFigures(this double value, int figures)
        {
            return Formatters.ToStringWithSignificantFigures(value, figures);
        }

        public static string ToSqlString(this DateTime dt)
        {
            // The time of day is dropped, and only the date part is kept.
            return dt.ToString("yyyy-MM-dd");
        }
    }
}
