using System;

namespace WelnoRio.Analysis.Decomposition
{
    /// <summary>
    /// LU decomposition with partial pivoting of a square matrix, for solving A x = b.
    /// </summary>
    public class LUdcmp
    {
        private readonly double[,] m_dblLU;
        private readonly int[] m_nPivot;
        private readonly int m_nSize;

        /// <summary>
        /// Decomposes a copy of a; a singular matrix throws ArgumentException.
        /// </summary>
        public LUdcmp(double[,] a)
        {
            m_nSize = a.GetLength(0);
            m_dblLU = (double[,])a.Clone();
            m_nPivot = new int[m_nSize];

            for (int k = 0; k < m_nSize; k++)
            {
                // The row with the largest entry in column k becomes the pivot row.
                int nMax = k;
                for (int i = k + 1; i < m_nSize; i++)
                {
                    if (Math.Abs(m_dblLU[i, k]) > Math.Abs(m_dblLU[nMax, k]))
                        nMax = i;
                }
                if (m_dblLU[nMax, k] == 0.0)
                    throw new ArgumentException("Singular matrix in LUdcmp");

                m_nPivot[k] = nMax;
                if (nMax != k)
                {
                    for (int j = 0; j < m_nSize; j++)
                    {
                        double dblSwap = m_dblLU[k, j];
                        m_dblLU[k, j] = m_dblLU[nMax, j];
                        m_dblLU[nMax, j] = dblSwap;
                    }
                }

                for (int i = k + 1; i < m_nSize; i++)
                {
                    m_dblLU[i, k] /= m_dblLU[k, k];
                    for (int j = k + 1; j < m_nSize; j++)
                        m_dblLU[i, j] -= m_dblLU[i, k] * m_dblLU[k, j];
                }
            }
        }

        /// <summary>
        /// Solves A x = b into x (b is left unchanged).
        /// </summary>
        public void solve(double[] b, ref double[] x)
        {
            double[] y = (double[])b.Clone();
            for (int k = 0; k < m_nSize; k++)
            {
                double dblSwap = y[k];
                y[k] = y[m_nPivot[k]];
                y[m_nPivot[k]] = dblSwap;
            }

            // Forward substitution with the unit lower triangle, then back substitution.
            for (int i = 0; i < m_nSize; i++)
            {
                for (int j = 0; j < i; j++)
                    y[i] -= m_dblLU[i, j] * y[j];
            }
            for (int i = m_nSize - 1; i >= 0; i--)
            {
                for (int j = i + 1; j < m_nSize; j++)
                    y[i] -= m_dblLU[i, j] * y[j];
                y[i] /= m_dblLU[i, i];
            }

            if (x == null || x.Length != m_nSize)
                x = new double[m_nSize];
            Array.Copy(y, x, m_nSize);
        }
    }
}
