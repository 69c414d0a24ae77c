/*
 * Aligns each spectrum so that its strongest point within a search window lands at a target
 * wavenumber. It can then refine the alignment with centre-of-mass steps. Execute finds the
 * maximum between Low and High and moves the spectrum by the index difference to the target using
 * the Spectrum >> operator. It then runs IterativeWeightedShift up to Iterations times and stops
 * early once a pass needs no shift. Swap keeps Low no greater than High before each search and in
 * ToPrintableString.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using WelnoRio.Base;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    public class ShiftSpectrumSpectralFilter : WavenumberAdjustingSpectralFilter
    {
        private int m_nLowWavenumber = 200;
        private int m_nHighWavenumber = 2000;
        private int m_nTargetWavenumber = 2000;

        /// <summary>
        /// Low peak searching wavenumber
        /// </summary>
        public int Low
        {
            get { return m_nLowWavenumber; }
            set { m_nLowWavenumber = value; }
        }

        /// <summary>
        /// High peak searching wavenumber
        /// </summary>
        public int High
        {
            get { return m_nHighWavenumber; }
            set { m_nHighWavenumber = value; }
        }

        /// <summary>
        /// Target Center to shift to
        /// </summary>
        public int Center
        {
            get { return m_nTargetWavenumber; }
            set { m_nTargetWavenumber = value; }
        }

        /// <summary>
        /// Total number of shifting iterations
        /// </summary>
        public int Iterations { get; set; }

        public ShiftSpectrumSpectralFilter()
        {
            input = null;
        }

        public ShiftSpectrumSpectralFilter(Sequence seq, int nLow, int nHigh, int nTargetCenter)
        {
            input = seq.DeepCopy();
            m_nLowWavenumber = nLow;
            m_nHighWavenumber = nHigh;
            m_nTargetWavenumber = nTargetCenter;

            Swap();
        }
        protected void Swap()
        {
            if (m_nHighWavenumber < m_nLowWavenumber)
            {
                int tmp = m_nHighWavenumber;
                m_nHighWavenumber = m_nLowWavenumber;
                m_nLowWavenumber = tmp;
            }
        }
        protected override bool Execute()
        {
            for (int i = 0; i < output.Count; i++)      // for every one 
            {
                // Bounds set through the properties in either order are put in order before they
                // are turned into indices.
                Swap();
                int start_index = output.WavenumberToIndex(m_nLowWavenumber);
                int end_index = output.WavenumberToIndex(m_nHighWavenumber);
                // diff excludes the end sample, so the refinement window is one sample shorter
                // than the inclusive maximum search.
                int diff = end_index - start_index;

                // first search for the max 
                double max = output[m_nLowWavenumber, i];
                int max_index = output.WavenumberToIndex(m_nLowWavenumber);
                for (int j = start_index; j <= end_index; j++)
                {
                    // Because the test is >= 0, ties move max_index to the last equal sample:
                    // values 5, 7, 7 select the second 7.
                    if (output.m_spectraData[i].m_sData[j] - max >= 0)
                    {
                        max = output.m_spectraData[i].m_sData[j];
                        max_index = j;
                    }
                }

                int target_index = output.WavenumberToIndex(m_nTargetWavenumber);
                // The shift is positive when the peak lies above the target index: a peak at index
                // 120 with target 100 gives 20. The direction of the move is set by the >>
                // operator.
                int shift = max_index - target_index;

                output.m_spectraData[i] = output.m_spectraData[i] >> shift;

                // Apply iterative center of mass correction here!!!
                for (int j = 0; j < Iterations; j++)
                {
                    // Iterations defaults to 0, so no refinement happens unless it is set.
                    if (IterativeWeightedShift(i, start_index, diff))
                    {
                        break;
                    }
                }
            }
            return true;
        }

        private bool IterativeWeightedShift(int nSpectralID, int nStartIdx, int nLength)
        {
            int nTargetIndex = output.WavenumberToIndex(m_nTargetWavenumber);
            int nShift = 0;

            // The window is read after the coarse shift, starting at start_index for diff samples.
            List<double> sAmplitude = output.m_spectraData[nSpectralID].m_sData.GetRange(nStartIdx, nLength);
            List<double> sWavenumber = output.m_nWavenumbers.GetRange(nStartIdx, nLength);

            double dTotalIntensity = 0;
            double dAdjustedWavenumber = 0.0;
            for (int i = 0; i < nLength; i++)
            {
                dAdjustedWavenumber += sAmplitude[i] * sWavenumber[i];
                dTotalIntensity += sAmplitude[i];
            }
            // Centroid example: amplitudes 1 and 3 at wavenumbers 100 and 110 give (100 + 330) / 4
            // = 107.5. A window whose amplitudes sum to zero gives a non-finite centroid.
            dAdjustedWavenumber /= dTotalIntensity;

            nShift = output.WavenumberToIndex(dAdjustedWavenumber) - nTargetIndex;
            output.m_spectraData[nSpectralID] = output.m_spectraData[nSpectralID] >> nShift;
            // Returning true tells Execute the spectrum is centred and iteration can stop.
            return (nShift == 0);
        }

        public override string ToString()
        {
            return "ShiftSpectrumSpectralFilter";
        }

        public override string ToPrintableString()
        {
            // Swap reorders the stored bounds themselves, not only the printed text.
            Swap();
            return $"{this.ToString()}: MAX[{this.Low},{this.High}] --> {this.Center}";
        }
    }
}
