using System;
using System.Collections.Generic;
using System.Linq;
using WelnoRio.Analysis.Decomposition;

namespace WelnoRio.Analysis.Fitting
{
    public static class PolynomialFits
    {
        /// <summary>
        /// Least-squares polynomial of the given order through (x, y); coefficients lowest order
        /// first, so y = c[0] + c[1] x + c[2] x^2 + ... The fit is done on x centred and scaled to
        /// [-1, 1] for conditioning and expanded back. Too few distinct points for the order (a
        /// normal matrix singular to dblDigits decimal digits) give NaN coefficients.
        /// </summary>
        public static void PolynomialFit(List<double> x, List<double> y, int nOrder, out double[] coeff, double dblDigits = 15)
        {
            int nTerms = nOrder + 1;
            coeff = Enumerable.Repeat(double.NaN, nTerms).ToArray();
            if (x.Count < nTerms)
                return;
            double dblMean = x.Average();
            double dblScale = x.Max(d => Math.Abs(d - dblMean));
            if (dblScale == 0.0)
                dblScale = 1.0;

            var a = new double[nTerms, nTerms];
            var b = new double[nTerms];
            for (int n = 0; n < x.Count; n++)
            {
                double t = (x[n] - dblMean) / dblScale;
                for (int i = 0; i < nTerms; i++)
                {
                    b[i] += Math.Pow(t, i) * y[n];
                    for (int j = 0; j < nTerms; j++)
                        a[i, j] += Math.Pow(t, i + j);
                }
            }

            double dblMaxDiagonal = Enumerable.Range(0, nTerms).Max(i => a[i, i]);
            if (Enumerable.Range(0, nTerms).Any(i => a[i, i] < dblMaxDiagonal * Math.Pow(10, -dblDigits)))
                return;

            double[] c = null;
            new LUdcmp(a).solve(b, ref c);

            // Expand sum c_k ((x - m) / s)^k into powers of x.
            coeff = new double[nTerms];
            for (int k = 0; k < nTerms; k++)
            {
                double dblBinomial = 1.0;
                for (int j = 0; j <= k; j++)
                {
                    coeff[j] += c[k] * dblBinomial * Math.Pow(-dblMean, k - j) / Math.Pow(dblScale, k);
                    dblBinomial = dblBinomial * (k - j) / (j + 1);
                }
            }
        }
    }
}
