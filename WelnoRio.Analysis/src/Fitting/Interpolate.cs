using System;

namespace WelnoRio.Analysis.Fitting
{
    /// <summary>
    /// A curve through tabulated points (x ascending) that can be evaluated anywhere.
    /// </summary>
    public abstract class Interpolate
    {
        protected double[] m_dblX;
        protected double[] m_dblY;

        protected Interpolate(double[] x, double[] y)
        {
            m_dblX = x;
            m_dblY = y;
        }

        public abstract double interp(double x);

        /// <summary>
        /// Index j with x[j] <= x < x[j + 1], clamped to the table.
        /// </summary>
        protected int Locate(double x)
        {
            int j = Array.BinarySearch(m_dblX, x);
            if (j < 0)
                j = ~j - 1;
            return Math.Max(0, Math.Min(j, m_dblX.Length - 2));
        }
    }

    /// <summary>
    /// Cubic spline. End slopes yp1 and ypn of 1e99 or more give a natural spline (zero second
    /// derivative) at that end.
    /// </summary>
    public class SplineInterpolate : Interpolate
    {
        private readonly double[] m_dblSecondDerivatives;

        public SplineInterpolate(double[] x, double[] y, double yp1, double ypn) : base(x, y)
        {
            int n = x.Length;
            m_dblSecondDerivatives = new double[n];
            var u = new double[n];

            if (yp1 < 0.99e99)
            {
                m_dblSecondDerivatives[0] = -0.5;
                u[0] = 3.0 / (x[1] - x[0]) * ((y[1] - y[0]) / (x[1] - x[0]) - yp1);
            }

            // Tridiagonal system for the second derivatives, forward elimination.
            for (int i = 1; i < n - 1; i++)
            {
                double sig = (x[i] - x[i - 1]) / (x[i + 1] - x[i - 1]);
                double p = sig * m_dblSecondDerivatives[i - 1] + 2.0;
                m_dblSecondDerivatives[i] = (sig - 1.0) / p;
                u[i] = (y[i + 1] - y[i]) / (x[i + 1] - x[i]) - (y[i] - y[i - 1]) / (x[i] - x[i - 1]);
                u[i] = (6.0 * u[i] / (x[i + 1] - x[i - 1]) - sig * u[i - 1]) / p;
            }

            double qn = 0.0, un = 0.0;
            if (ypn < 0.99e99)
            {
                qn = 0.5;
                un = 3.0 / (x[n - 1] - x[n - 2]) * (ypn - (y[n - 1] - y[n - 2]) / (x[n - 1] - x[n - 2]));
            }
            m_dblSecondDerivatives[n - 1] = (un - qn * u[n - 2]) / (qn * m_dblSecondDerivatives[n - 2] + 1.0);

            // Back substitution.
            for (int k = n - 2; k >= 0; k--)
                m_dblSecondDerivatives[k] = m_dblSecondDerivatives[k] * m_dblSecondDerivatives[k + 1] + u[k];
        }

        public override double interp(double x)
        {
            int j = Locate(x);
            double h = m_dblX[j + 1] - m_dblX[j];
            double a = (m_dblX[j + 1] - x) / h;
            double b = (x - m_dblX[j]) / h;
            return a * m_dblY[j] + b * m_dblY[j + 1]
                + ((a * a * a - a) * m_dblSecondDerivatives[j] + (b * b * b - b) * m_dblSecondDerivatives[j + 1]) * (h * h) / 6.0;
        }
    }
}
