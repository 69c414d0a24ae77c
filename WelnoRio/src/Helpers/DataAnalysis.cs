/*
 * Numeric helpers for lists and arrays of samples: standard deviation by a running-mean update,
 * squared correlation, chi-squared and dot product.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelnoRio.Helpers
{
    public class DataAnalysis
    {
        //This function finds the standard deviation (the square root of the variance) of an integer list.
        public static double StandardDeviation(List<int> valueList)
        {
            if (valueList.Count == 0)
                return 0;

            double mean = 0.0;
            double sum = 0.0;
            double prevMean = 0.0;

            int n = 1;
            foreach (int i in valueList)
            {
                prevMean = mean;
                mean += (i - prevMean) / n;
                sum += (i - prevMean) * (i - mean);
                ++n;
            }

            return Math.Sqrt(sum / (n - 1));
        }

        //This function finds the standard deviation (the square root of the variance) of a double list.
        public static double StandardDeviation(List<double> valueList)
        {
            if (valueList.Count <= 1)
                return double.NaN;

            double mean = 0.0;
            double sum = 0.0;
            double prevMean = 0.0;

            int n = 1;
            foreach (double i in valueList)
            {
                prevMean = mean;
                mean += (i - prevMean) / n;
                sum += (i - prevMean) * (i - mean);
                ++n;
            }

            return Math.Sqrt(sum / (n - 1));
        }

        /// <summary>
        /// Computes the squared Pearson correlation from running sums. Mismatched lengths return
        /// NaN. Empty arrays, or a constant x or y, make the denominator 0, so the result is NaN or
        /// infinity.
        /// </summary>
        public static double R2(double[] x, double[] y)
        {
            if (x.Count() != y.Count())
                return double.NaN;
            var n = x.Count();

            // Sum
            double xy = 0;
            double x1 = 0;
            double y1 = 0;
            double x2 = 0;
            double y2 = 0;

            for (int i = 0; i < n; i++)
            {
                xy += x[i] * y[i];
                x1 += x[i];
                y1 += y[i];
                x2 += x[i] * x[i];
                y2 += y[i] * y[i];
            }

            double num = n * xy - x1 * y1;

            double den = (n * x2 - x1 * x1) * (n * y2 - y1 * y1);

            return num * num / den;
        }

        /// <summary>
        /// Sums squared differences divided by sigma². A sigma of 0 gives infinity or NaN.
        /// </summary>
        public static double ChiSquared(List<double> reference, List<double> data, double sigma = 1.0)
        {
            if (data.Count != reference.Count)
            {
                throw new ArgumentException("The arrays must be of equal length");
            }

            double[] res = new double[data.Count]; 
            
            for (int i = 0;i< reference.Count; i++)
            {
                double d = reference[i]-data[i];
                res[i] = d*d/(sigma*sigma);
            }

            return res.Sum();
        }

        /// <summary>
        /// Mismatched lengths throw ArgumentException; empty vectors give 0.
        /// </summary>
        public static double Dot(double[] vector1,double[] vector2)
        {

            if (vector1.Length != vector2.Length)
            {
                throw new ArgumentException("dot product not of equal length arrays");
            }

            double res = 0.0;
            for (int i = 0; i < vector1.Length; i++)
            {
                res += vector1[i]*vector2[i];
            }

            return res;
        }

        /// <summary>
        /// Copies both lists to arrays and reuses the array overload, with the same length check.
        /// </summary>
        public static double Dot(List<double> vector1, List<double> vector2)
        {

            return Dot(vector1.ToArray(), vector2.ToArray());
        }
    }
}
