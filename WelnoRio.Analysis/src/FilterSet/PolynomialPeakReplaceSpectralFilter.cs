/*
 * Replaces a Width-point stretch of each spectrum, placed around Wavenumber, with a quadratic
 * polynomial fitted to that stretch. Execute deep-copies the input, finds the index of Wavenumber,
 * and calls FitData once per spectrum with a start index Width/2 points earlier. FitData fits the
 * copy's values against their wavenumbers and writes the evaluated polynomial back in place.
 */
using WelnoRio.Analysis.Fitting;
using WelnoRio.Base;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    public class PolynomialPeakReplaceSpectralFilter : SpectralFilter
    {
        [XmlAttribute]
        public double Wavenumber { get; set; }
        [XmlAttribute]
        public int Width { get; set; } = 8;
        [XmlAttribute]
        public int Order { get; set; } = 2;

        public PolynomialPeakReplaceSpectralFilter()
        {
            input = null;
        }

        public PolynomialPeakReplaceSpectralFilter(Sequence seq)
        {
            input = seq.DeepCopy();
        }

        protected override bool Execute()
        {
            if (input == null)
                return false;

            output = input.DeepCopy();
            // With Width 8 and Wavenumber at index 100, ends is 4, and the fitted stretch covers
            // indexes 96 through 103.
            int ends = Width / 2;
            if (Width - ends - 1 < 0) return false;

            int startIdx = output.WavenumberToIndex(Wavenumber);

            for (int spectrum = 0; spectrum < output.m_spectraData.Count; spectrum++)
                FitData(startIdx - ends, spectrum);
            return true;
        }

        private void FitData(int start_idx, int spectrum)
        {
            List<double> vals = output.m_spectraData[spectrum].m_sData.GetRange(start_idx, Width);
            List<double> xPts = output.m_nWavenumbers.GetRange(start_idx, Width);
            double[] coeff = new double[3];
            // The values written back are computed as c0 + c1·x + c2·x², so the fit is requested
            // with degree 2, which yields those three coefficients.
            PolynomialFits.PolynomialFit(xPts, vals, 2, out coeff);

            for (int index = 0; index < Width; index++)
            {
                double wavenumber = output.m_nWavenumbers[start_idx + index];
                output.m_spectraData[spectrum].m_sData[start_idx + index] = coeff[0] + coeff[1] * wavenumber + coeff[2] * wavenumber * wavenumber;
            }
        }

        public override void CheckFormat()
        {
            if (Width < 1)
                throw new CheckFormatException("Width parameter is invalid");
        }
    }
}
