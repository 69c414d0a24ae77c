/*
 * Finds one wavenumber shift per input spectrum by running an MRQ fit whose model callback,
 * MinimizationFunction, scores the spectrum against a normalized reference by chi-squared, then
 * moves every spectrum by its own shift. Execute must set m_normalizedReference and
 * m_normalizedData before each fit, because the callback reads only these fields. Each shift is
 * also written to Parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelnoRio.Base;
using WelnoRio.Analysis.Fitting;
using WelnoRio.DataStructures;
using WelnoRio.Helpers;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    class ChiSquaredMinimizationShiftFilter : SpectralFilter
    {
        #region Class Parameters
        /// Class Members
        public CompressedSpectrum Reference
        { get; set; }

        /// <summary>
        /// NaN turns the range check off; once set, CheckCoefficientRange replaces any coefficient
        /// at or below this value with 0.
        /// </summary>
        public double MaximumShift = double.NaN;

        public string Parameter_Out_ShiftDistanceResult
        { get; set; } = "ChiSquaredMinimizedShiftDistance";

        /// <summary>
        /// Index of the spectrum being fitted; Execute resets it to 0 and steps it once per
        /// spectrum.
        /// </summary>
        private int m_nSpectrumNumber;
        private Sequence m_normalizedReference;
        private Sequence m_normalizedData;
        /// <summary>
        /// Start and end wavenumbers and InitialGuess are never assigned, so they stay 0.
        /// </summary>
        private double m_nStartWavenumber;
        private double m_nEndWavenumber;
        private double InitialGuess;
        #endregion

        /// Constructor.
        public ChiSquaredMinimizationShiftFilter()
        {
            input = null;
        }

        public ChiSquaredMinimizationShiftFilter(Sequence seq)
        {
            input = seq;
        }

        /// Public methods.        
        protected override bool Execute()
        {
            if (input == null)
                return false;

            /// Init the fit.
            bool fitstatus = true;
            // A single point at x = 0 with weight 0 and a single coefficient; a[0] is read back
            // after the fit as the shift.
            double[] fTolerance = { 1 };
            double[] fWavenumbers = new double[1] { 0.0 };
            double[] wgt = new double[1];
            double[] a = new double[1];

            // The scale factor comes from the raw reference's first spectrum, before wavenumber
            // normalization: a sum of 200 gives a factor of 0.005.
            Sequence reference = Reference.GetSequence();
            SpectralFilterSet filter = new SpectralFilterSet(reference);
            filter.Add(new NormalizeWavenumbersSpectralFilter((int)m_nStartWavenumber, (int)m_nEndWavenumber));
            filter.Add(new ScalingFilter(1.0 / reference.m_spectraData[0].m_sData.Sum()));
            filter.Process();
            m_normalizedReference = filter.output;

            List<double> nValues = new List<double>();

            m_nSpectrumNumber = 0;
            while (m_nSpectrumNumber < input.m_spectraData.Count())
            {
                // normalize the spectrum as we will be using chi-squared values

                NormalizeWavenumbersSpectralFilter normWave = new NormalizeWavenumbersSpectralFilter((int)m_nStartWavenumber, (int)m_nEndWavenumber);
                normWave.input = input.Take(m_nSpectrumNumber);
                normWave.Process();
                m_normalizedData = normWave.output;

                // Reset on every pass, so each spectrum's fit starts from InitialGuess rather than
                // from the previous result.
                fWavenumbers[0] = wgt[0] = 0.0;
                a[0] = InitialGuess;

                MRQ fit = new MRQ(fWavenumbers, wgt, fTolerance, a, MinimizationFunction);
                fit.tol = 1e-8;
                // The status is overwritten on every pass, so only the last spectrum's fit status
                // is returned.
                fitstatus = fit.fit();

                nValues.Add(a[0]);

                Parameters.Add(new Parameter(Parameter_Out_ShiftDistanceResult, nValues.Last().ToString("0.00000")));

                m_nSpectrumNumber++;
            }
            // nValues holds one shift per spectrum, in input order, which is the pairing
            // ShiftSequence expects.
            output = ShiftSequence(input, nValues);

            return fitstatus;
        }

        /// <summary>
        /// Delegates to the base, which runs Execute through Task.Run.
        /// </summary>
        protected override Task<bool> ExecuteAsync()
        {
            return base.ExecuteAsync();
        }
            
        /// <summary>
        /// With MaximumShift 2, a coefficient of 1.5 becomes 0 and 3 stays 3.
        /// </summary>
        private double CheckCoefficientRange(double coeff)
        {
            if (!double.IsNaN(MaximumShift) && coeff <= MaximumShift)
            {
                coeff = 0.0;
            }
            return coeff;
        }

        #region Private methods.
        /// <summary>
        /// Subtracts distances[n] from the wavenumbers of spectrum n and passes that spectrum
        /// through NormalizeWavenumbersSpectralFilter over the unshifted, int-cast wavenumber
        /// range. distances needs an entry for every spectrum in seq.
        /// </summary>
        private Sequence ShiftSequence(Sequence seq, List<double> distances)
        {
            // Works on a deep copy, so seq is left untouched and only each spectrum's m_sData is
            // replaced.
            Sequence outputSeq = seq.DeepCopy();
            int n = 0; 
            while (n < seq.Count)
            {
                Sequence tempSeq = seq.Take(n);
                tempSeq.m_nWavenumbers = seq.m_nWavenumbers.ConvertAll(d => d - distances[n]);
                NormalizeWavenumbersSpectralFilter normWave = new NormalizeWavenumbersSpectralFilter((int)seq.m_nWavenumbers.Min(), (int)seq.m_nWavenumbers.Max());
                normWave.input = tempSeq;
                normWave.Process();

                outputSeq.m_spectraData[n].m_sData = new List<double>(normWave.output.m_spectraData[0].m_sData);
                ++n;
            }
            return outputSeq;
        }

        /// <summary>
        /// y is the chi-squared of the current data against the reference. dyda[0] is a forward
        /// difference: c2 = 5.0 and c2p = 5.000002 give (0.000002) / 0.000001 = 2.
        /// </summary>
        private void MinimizationFunction(double x, double[] a, ref double y, ref double[] dyda)
        {
            double dx = 0.000001;
            List<double> nRef = new List<double>(m_normalizedReference.m_spectraData[0].m_sData);
            List<double> nOrig = new List<double>(m_normalizedData.m_spectraData[0].m_sData);
            // The list holds one distance, which covers the single spectrum in m_normalizedData.
            List<double> nShifted = new List<double>(ShiftSequence(m_normalizedData, new List<double>() { dx }).m_spectraData[0].m_sData);

            double c2 = DataAnalysis.ChiSquared(nRef, nOrig);
            double c2p = DataAnalysis.ChiSquared(nRef, nShifted);

            y = c2;
            dyda[0] = (c2p - c2) / dx;
        }
        #endregion
    }
}
