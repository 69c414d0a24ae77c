/*
 * Resamples every spectrum onto a regular wavenumber grid that runs from a low bound up to, but
 * not including, a high bound in fixed steps. Both classes use the same grid. One fits a spline
 * through each spectrum's data and background; the other reads values through the sequence's
 * wavenumber indexer. Both rewrite output.m_nWavenumbers first and then replace each output
 * spectrum's data and background lists, so output must hold at least as many spectra as input.
 */
using System;
using System.Linq;

using WelnoRio.Base;

using WelnoRio.Analysis.Fitting;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    public class SplineNormalizeWavenumbersSpectralFilter : SpectralFilter
    {
        [XmlAttribute("Low")]
        public double m_nLowWavenumber = 200;


        [XmlAttribute("High")]
        public double m_nHighWavenumber = 2000;


        [XmlAttribute]
        public double Step = 1.0;

        public SplineNormalizeWavenumbersSpectralFilter()
        {
            input = null;
        }

        public SplineNormalizeWavenumbersSpectralFilter(int nLow, int nHigh)
        {
            input = null;
            m_nHighWavenumber = nHigh;
            m_nLowWavenumber = nLow;
        }

        /// <summary>
        /// Bounds come from the sequence's own axis. Because the upper bound is exclusive, the grid
        /// stops short of the maximum wavenumber itself.
        /// </summary>
        public SplineNormalizeWavenumbersSpectralFilter(Sequence seq)
        {
            input = seq.DeepCopy();
            m_nLowWavenumber = seq.m_nWavenumbers.Min();
            m_nHighWavenumber = seq.m_nWavenumbers.Max();
        }

        protected override bool Execute()
        {
            output.m_nWavenumbers.Clear();

            // Grid example: Low 200, High 203 and Step 1 give 200, 201 and 202. Step must be
            // positive for this loop to end when Low is below High.
            for (double w = m_nLowWavenumber; w < m_nHighWavenumber; w += Step)
            {
                output.m_nWavenumbers.Add(w);
            }


            for (int i = 0; i < input.m_spectraData.Count; i++)   // for every spectrum
            {
                // Two splines are built per spectrum, one for data and one for background, both
                // over the input wavenumber axis.
                SplineInterpolate spS = new SplineInterpolate(input.m_nWavenumbers.ToArray(), input.m_spectraData[i].m_sData.ToArray(), 1e99, 1e99);
                SplineInterpolate spB = new SplineInterpolate(input.m_nWavenumbers.ToArray(), input.m_spectraData[i].m_sBkg.ToArray(), 1e99, 1e99);

                output.m_spectraData[i].m_sData.Clear();
                output.m_spectraData[i].m_sBkg.Clear();

                // This loop repeats the grid loop exactly, so the data and background lists end
                // with the same count as output.m_nWavenumbers.
                for (double w = m_nLowWavenumber; w < m_nHighWavenumber; w += Step)
                {
                    output.m_spectraData[i].m_sData.Add(spS.interp(w));
                    output.m_spectraData[i].m_sBkg.Add(spB.interp(w));
                }
            }

            return true;
        }

        public override string ToString()
        {
            return "SplineNormalizeWavenumberSpectralFilter";
        }
    }

    [Serializable]
    public class NormalizeWavenumbersSpectralFilter : WavenumberAdjustingSpectralFilter
    {
        [XmlAttribute]
        public double Low { get; set; } = 200d;

        [XmlAttribute]
        public double High { get; set; } = 2000d;

        [XmlAttribute]
        public double Step { get; set; } = 1.0;

        public NormalizeWavenumbersSpectralFilter()
        {
            input = null;
        }

        public NormalizeWavenumbersSpectralFilter(int nLow, int nHigh)
        {
            input = null;
            High = nHigh;
            Low = nLow;
        }

        public NormalizeWavenumbersSpectralFilter(Sequence seq)
        {
            input = seq.DeepCopy();
            Low = seq.m_nWavenumbers.Min();
            High = seq.m_nWavenumbers.Max();
        }

        protected override bool Execute()
        {
            output.m_nWavenumbers.Clear();

            for (double w = Low; w < High; w += Step)
            {
                output.m_nWavenumbers.Add(w);
            }

            for (int i = 0; i < input.m_spectraData.Count; i++)   // for every spectrum
            {
                output.m_spectraData[i].m_sData.Clear();
                output.m_spectraData[i].m_sBkg.Clear();

                for (double w = Low; w < High; w += Step)
                {
                    // The data value comes from the indexer with wavenumber and spectrum index.
                    // The value stored as background comes from the same indexer with the extra
                    // true argument.
                    output.m_spectraData[i].m_sData.Add(input[w, i]);
                    output.m_spectraData[i].m_sBkg.Add(input[w, i, true]);
                }
            }
            return true;
        }

        public override string ToString()
        {
            return "NormalizeWavenumberSpectralFilter";
        }
    }
}
