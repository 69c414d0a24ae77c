using System;
using WelnoRio.Analysis.Decomposition;

namespace WelnoRio.Analysis.Fitting
{
    /// <summary>
    /// The model a fit adjusts: the value y at x for the parameters a, and dy/da for each
    /// parameter.
    /// </summary>
    public delegate void ModelFunction(double x, double[] a, ref double y, ref double[] dyda);

    /// <summary>
    /// Levenberg-Marquardt least squares: adjusts the caller's parameter array a in place so the
    /// model fits the points (x, y) with uncertainties sig.
    /// </summary>
    public class MRQ
    {
        private const int MaximumIterations = 1000;
        private const int RequiredSmallSteps = 4;

        private readonly double[] m_dblX;
        private readonly double[] m_dblY;
        private readonly double[] m_dblSig;
        private readonly double[] m_dblA;
        private readonly ModelFunction m_funk;

        /// <summary>
        /// Change of chi-square (relative, and at least this much absolute) below which a step
        /// counts as small.
        /// </summary>
        public double tol = 1e-3;

        public double chisq;

        public MRQ(double[] x, double[] y, double[] sig, double[] a, ModelFunction funk)
        {
            m_dblX = x;
            m_dblY = y;
            m_dblSig = sig;
            m_dblA = a;
            m_funk = funk;
        }

        /// <summary>
        /// Runs the fit; true when chi-square settled (a few small steps in a row) within the
        /// iteration limit. The best parameters found are left in the caller's array either way.
        /// </summary>
        public bool fit()
        {
            int nParams = m_dblA.Length;
            double dblLambda = 0.001;
            chisq = ChiSquare(m_dblA, out var alpha, out var beta);
            int nSmallSteps = 0;

            for (int nIter = 0; nIter < MaximumIterations; nIter++)
            {
                var curvature = (double[,])alpha.Clone();
                for (int j = 0; j < nParams; j++)
                    curvature[j, j] = alpha[j, j] * (1.0 + dblLambda) + (alpha[j, j] == 0.0 ? dblLambda : 0.0);

                double[] da = null;
                try
                {
                    new LUdcmp(curvature).solve(beta, ref da);
                }
                catch (ArgumentException)
                {
                    return false;
                }

                var trial = new double[nParams];
                for (int j = 0; j < nParams; j++)
                    trial[j] = m_dblA[j] + da[j];

                double dblTrialChisq = ChiSquare(trial, out var trialAlpha, out var trialBeta);
                bool bSmall = Math.Abs(chisq - dblTrialChisq) < Math.Max(tol, tol * chisq);
                nSmallSteps = bSmall ? nSmallSteps + 1 : 0;
                if (!double.IsNaN(dblTrialChisq) && dblTrialChisq <= chisq)
                {
                    Array.Copy(trial, m_dblA, nParams);
                    chisq = dblTrialChisq;
                    alpha = trialAlpha;
                    beta = trialBeta;
                    dblLambda *= 0.1;
                }
                else
                {
                    dblLambda *= 10.0;
                }

                if (nSmallSteps >= RequiredSmallSteps || chisq == 0.0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Chi-square of the parameters a, with the curvature matrix alpha and gradient beta.
        /// </summary>
        private double ChiSquare(double[] a, out double[,] alpha, out double[] beta)
        {
            int nParams = a.Length;
            alpha = new double[nParams, nParams];
            beta = new double[nParams];
            double dblChisq = 0.0;
            double y = 0.0;
            double[] dyda = new double[nParams];

            for (int i = 0; i < m_dblX.Length; i++)
            {
                m_funk(m_dblX[i], a, ref y, ref dyda);
                double dblWeight = 1.0 / (m_dblSig[i] * m_dblSig[i]);
                double dy = m_dblY[i] - y;
                for (int j = 0; j < nParams; j++)
                {
                    beta[j] += dy * dyda[j] * dblWeight;
                    for (int k = 0; k <= j; k++)
                        alpha[j, k] += dyda[j] * dyda[k] * dblWeight;
                }
                dblChisq += dy * dy * dblWeight;
            }

            for (int j = 1; j < nParams; j++)
                for (int k = 0; k < j; k++)
                    alpha[k, j] = alpha[j, k];

            return dblChisq;
        }
    }
}
