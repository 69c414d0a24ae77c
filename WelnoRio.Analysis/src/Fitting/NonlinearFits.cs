using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.Fitting
{
    /// <summary>
    /// A sum of terms fitted together to data by Levenberg-Marquardt (MRQ); the fitted
    /// parameters are written back into the terms.
    /// </summary>
    [Serializable]
    public class NonlinearFits
    {
        public List<PeakFitType> Items { get; set; } = new List<PeakFitType>();

        /// <summary>
        /// Chi-square of the last Execute.
        /// </summary>
        [XmlIgnore]
        public double m_fitChisq;

        public PeakFitType this[int n]
        {
            get { return Items[n]; }
        }

        public void Add(PeakFitType pk)
        {
            Items.Add(pk);
        }

        /// <summary>
        /// Fits the free parameters of all terms to (x, y), each y with uncertainty dblSigma.
        /// False when the fit did not converge or gave non-finite parameters; the terms then keep
        /// their starting values.
        /// </summary>
        public bool Execute(double[] x, double[] y, double dblSigma = 1.0)
        {
            // The free parameters of all terms, in order, as (term, parameter index).
            var free = Items.SelectMany(pk => Enumerable.Range(0, pk.ParameterCount).Where(pk.IsFitted).Select(n => (pk, n))).ToList();
            double[] a = free.Select(f => f.pk.Values[f.n]).ToArray();
            double[] sig = Enumerable.Repeat(dblSigma, x.Length).ToArray();

            var fit = new MRQ(x, y, sig, a, (double xi, double[] ai, ref double yi, ref double[] dyda) =>
            {
                yi = Model(xi, ai, free);
                for (int j = 0; j < ai.Length; j++)
                {
                    double dblStep = 1e-6 * Math.Max(Math.Abs(ai[j]), 1.0);
                    double dblSaved = ai[j];
                    ai[j] = dblSaved + dblStep;
                    dyda[j] = (Model(xi, ai, free) - yi) / dblStep;
                    ai[j] = dblSaved;
                }
            });

            bool bConverged = fit.fit();
            m_fitChisq = fit.chisq;
            if (!bConverged || a.Any(d => double.IsNaN(d) || double.IsInfinity(d)))
                return false;

            for (int j = 0; j < free.Count; j++)
                free[j].pk.Values[free[j].n] = a[j];
            return true;
        }

        /// <summary>
        /// The sum of the terms at x, with the free parameters taken from a.
        /// </summary>
        private double Model(double x, double[] a, List<(PeakFitType pk, int n)> free)
        {
            double y = 0.0;
            int j = 0;
            foreach (var pk in Items)
            {
                double[] values = (double[])pk.Values.Clone();
                for (; j < free.Count && free[j].pk == pk; j++)
                    values[free[j].n] = a[j];
                y += pk.Evaluate(x, values);
            }
            return y;
        }
    }
}
