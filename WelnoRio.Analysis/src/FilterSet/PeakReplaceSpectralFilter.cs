/*
 * Replaces a wavenumber window of each spectrum with the sum of fitted peak models. For each
 * spectrum it slices the wavenumbers and signal between Left and Right and seeds each Gaussian's
 * height with the signal at its center. It then runs the fit, adds every peak's parameters to the
 * parameter set, and overwrites the window with the summed values of the peaks marked Replace.
 */
using WelnoRio.Analysis.Fitting;
using WelnoRio.Base;
using WelnoRio.DataStructures;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    [XmlInclude(typeof(GaussianPeakReplaceSpectralFilter))]
    public class PeakReplaceSpectralFilter : SpectralFilter
    {
        [XmlAttribute]
        public double Left { get; set; }
        [XmlAttribute]
        public double Right { get; set; }

        public NonlinearFits Peaks { get; set; } = new NonlinearFits();

        public PeakReplaceSpectralFilter()
        {
            input = null;
        }

        public PeakReplaceSpectralFilter(Sequence seq)
        {
            input = seq.DeepCopy();
        }

        protected override bool Execute()
        {
            output = input.DeepCopy();
            // With no peaks there is nothing to fit, so execution fails, but output already holds
            // an unmodified copy of the input.
            if (Peaks.Items.Count == 0)
                return false;

            int startIdx = input.WavenumberToIndex(Left);
            // The window runs from Left's index up to, but not including, Right's index, so Right
            // must map to a higher index than Left.
            int rangeSize = input.WavenumberToIndex(Right) - startIdx;

            for (int spectrum = 0; spectrum < input.Count; spectrum++)
            {
                double[] wavenumbers = input.m_nWavenumbers.GetRange(startIdx, rangeSize).ToArray();
                double[] signalData = input.m_spectraData[spectrum].m_sData.GetRange(startIdx, rangeSize).ToArray();

                foreach (Gaussian pk in Peaks.Items.OfType<Gaussian>())
                {
                    pk._Height = input[pk._Center, spectrum];
                }

                // A failed fit stops the loop; spectra handled before this one keep their replaced
                // windows.
                if (!Peaks.Execute(wavenumbers, signalData))
                    return false;
                foreach(PeakFitType pk in Peaks.Items)
                    Parameters.Add(pk.GetParameters());

                for (int idx = 0; idx < rangeSize; idx++)
                {
                    //store the iterators
                    double curWavenumber = wavenumbers[idx];

                    //reset the data
                    double newVal = 0.0f;

                    // Peaks with Replace unset are still fitted and reported but add nothing here,
                    // so a window with no Replace peaks becomes all zeros.
                    foreach(PeakFitType pk in Peaks.Items.Where(pk => pk.Replace))
                        newVal += pk[curWavenumber];

                    output.m_spectraData[spectrum].m_sData[startIdx + idx] = newVal;

                }
            }
            return true;
        }
    }
}
