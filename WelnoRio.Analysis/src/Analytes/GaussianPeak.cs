/*
 * Measures a single spectral peak inside a wavenumber window. The constructor turns the window
 * ends and a nominal center into sample indices. Each measurement call then slices the window's
 * intensities and subtracts a straight background drawn between the window's end heights. From
 * that it takes a crude height, area or centroid, estimates a width from the second derivative,
 * and fits a Gaussian plus a line over the window. Results stay in public fields and in
 * m_pfGaussian, so an instance holds the state of its latest call; calls also move m_nCenterIndex
 * and replace m_pfLine, which later calls and ToString read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelnoRio.Analysis.Analytes
{
    public class GaussianPeak
    {
        public List<double> m_dWavenumbers;
        public List<double> m_nIntensities;
        public double[] m_dWavenumberRange;

        /// <summary>
        /// Absolute sample indices of the window ends in the full spectrum; the window includes
        /// both ends, so lower 10 and upper 14 gives five samples.
        /// </summary>
        private int m_nLowerIndex;
        private int m_nUpperIndex;

        /// <summary>
        /// Spectrum values at the two window ends; each measurement must set them before the
        /// background line is built from them.
        /// </summary>
        private double m_nLowerHeight;
        private double m_nUpperHeight;

        /// <summary>
        /// Absolute index of the peak: it starts at the nominal center, and CrudePeakHeight moves
        /// it to the local maximum, which the Gaussian fit and ToString then use.
        /// </summary>
        private int m_nCenterIndex;

        public double m_nCrudePeakHeight;
        public double m_dCrudePeakCenter;
        public double m_dCrudePeakArea;

        /// <summary>
        /// Holds the crude background line once a subtraction has run; the fits reuse it as their
        /// linear term, so a fit starts from that background rather than from a fresh line.
        /// </summary>
        private Fitting.Linear m_pfLine;

        /// <summary>
        /// These properties read and write m_pfGaussian directly, so setting them before a fit sets
        /// its starting guess.
        /// </summary>
        public double Height { get { return m_pfGaussian._Height; } set { m_pfGaussian._Height = value; } }
        public double Width { get { return m_pfGaussian._Width; } set { m_pfGaussian._Width = value; } }
        public double Center { get { return m_pfGaussian._Center; } set { m_pfGaussian._Center = value; } }

        public Fitting.Gaussian m_pfGaussian = new Fitting.Gaussian();

        public double m_dblArea;
        public double m_dblChisq;

        /// <summary>
        /// About the square root of 2π, used to turn the second-derivative minimum into a Gaussian
        /// sigma.
        /// </summary>
        public static double m_dblGaussianFactor = Math.Sqrt(6.2831852);

        public double m_dPeakQualityMetric;

        public GaussianPeak(Base.Sequence spectralDataSequence, double nCenter, double[] dWavenumberRange)
        {
            m_dWavenumberRange = dWavenumberRange;

            m_nLowerIndex = spectralDataSequence.WavenumberToIndex(dWavenumberRange[0]);
            m_nUpperIndex = spectralDataSequence.WavenumberToIndex(dWavenumberRange[1]);

            m_nCenterIndex = spectralDataSequence.WavenumberToIndex(nCenter);

            SetWavenumberArray(spectralDataSequence);
        }

        public void SetWavenumberArray(Base.Sequence spectralDataSequence)
        {
            // An upper index below 1 leaves m_dWavenumbers null, and SetIntensitiesArray then
            // refuses the same window.
            if (m_nUpperIndex < 1) { return; }
            m_dWavenumbers = spectralDataSequence.m_nWavenumbers.GetRange(m_nLowerIndex, m_nUpperIndex - m_nLowerIndex + 1);
        }

        public bool SetIntensitiesArray(List<double> nProcessedSpectrumData)
        {
            //If low and high wavenumbers were zero
            if (m_nUpperIndex < 1) { return false; }

            //If low wavenumber was higher than the high wavenumber
            if (m_nLowerIndex > m_nUpperIndex)
                return false;

            //If the processed spectrum data array is empty
            if (nProcessedSpectrumData.Count < 1)
                return false;

            // Slices the same inclusive span as the wavenumbers, so the two lists stay
            // index-aligned for the background, centroid and fits.
            m_nIntensities = nProcessedSpectrumData.GetRange(m_nLowerIndex, m_nUpperIndex - m_nLowerIndex + 1);

            return true;
        }

        /// <summary>
        /// Order matters: the end heights come first because the background line uses them, and the
        /// crude height comes next because it moves the peak index the fit starts from. Returns the
        /// crude height, not the fitted one; fit results stay in m_pfGaussian, m_dblArea and
        /// m_dblChisq. Returns NaN when the window or data is unusable.
        /// </summary>
        public double PeakHeight(List<double> nProcessedSpectrumData)
        {
            //Set the intensities
            if (!SetIntensitiesArray(nProcessedSpectrumData)) return double.NaN;

            //Get the heights at the start and end wavenumbers
            m_nLowerHeight = nProcessedSpectrumData[m_nLowerIndex];
            m_nUpperHeight = nProcessedSpectrumData[m_nUpperIndex];

            //crude intensity 
            CrudePeakHeight();

            //crude peak area
            CrudePeakArea(nProcessedSpectrumData);

            //second derivative
            double nPeakWidth = GetSecondDerivative(nProcessedSpectrumData, m_nCrudePeakHeight);

            // A negative crude height or width estimate is replaced by fixed starting guesses of
            // 10 and 3; zero passes through unchanged.
            double startingGuessHeight = m_nCrudePeakHeight < 0 ? 10 : m_nCrudePeakHeight;
            double startingGuessWidth = nPeakWidth < 0 ? 3 : nPeakWidth;

            //Gaussian Fit
            m_dblChisq = GaussianPeakHeight(m_nCenterIndex - m_nLowerIndex, startingGuessHeight, startingGuessWidth);

            //Quality Metric
            PeakQualityMetric();

            return m_nCrudePeakHeight;
        }

        /// <summary>
        /// Same as the other overload, except the crude area is summed only over the absolute
        /// indices nStart to nEnd, which must lie inside the window.
        /// </summary>
        public double PeakHeight(List<double> nProcessedSpectrumData, int nStart, int nEnd)
        {
            //Set the intensities
            if (!SetIntensitiesArray(nProcessedSpectrumData)) return double.NaN;

            //Get the heights at the start and end wavenumbers
            m_nLowerHeight = nProcessedSpectrumData[m_nLowerIndex];
            m_nUpperHeight = nProcessedSpectrumData[m_nUpperIndex];

            //crude intensity 
            CrudePeakHeight();

            //crude peak area
            CrudePeakArea(nProcessedSpectrumData, nStart, nEnd);

            //second derivative
            double nPeakWidth = GetSecondDerivative(nProcessedSpectrumData, m_nCrudePeakHeight);

            double startingGuessHeight = m_nCrudePeakHeight < 0 ? 10 : m_nCrudePeakHeight;
            double startingGuessWidth = nPeakWidth < 0 ? 3 : nPeakWidth;

            //Gaussian Fit
            m_dblChisq = GaussianPeakHeight(m_nCenterIndex - m_nLowerIndex, startingGuessHeight, startingGuessWidth);

            //Quality Metric
            PeakQualityMetric();

            return m_nCrudePeakHeight;
        }

        /// <summary>
        /// Like PeakHeight, but computes the centroid and fits with all three Gaussian parameters
        /// free; returns the centroid, not the fitted center.
        /// </summary>
        public double PeakCenter(List<double> nProcessedSpectrumData)
        {
            //Set the intensities
            if (!SetIntensitiesArray(nProcessedSpectrumData)) return double.NaN;

            //Get the heights at the start and end wavenumbers
            m_nLowerHeight = nProcessedSpectrumData[m_nLowerIndex];
            m_nUpperHeight = nProcessedSpectrumData[m_nUpperIndex];

            //crude intensity 
            CrudePeakHeight();

            //crude peak center
            CrudePeakCenter(nProcessedSpectrumData);

            //second derivative
            double nPeakWidth = GetSecondDerivative(nProcessedSpectrumData, m_nCrudePeakHeight);

            double startingGuessHeight = m_nCrudePeakHeight < 0 ? 10 : m_nCrudePeakHeight;
            double startingGuessWidth = nPeakWidth < 0 ? 3 : nPeakWidth;

            //Gaussian Fit
            m_dblChisq = GaussianPeakCenter(m_nCenterIndex - m_nLowerIndex, startingGuessHeight, startingGuessWidth);

            //Quality Metric
            PeakQualityMetric();

            return m_dCrudePeakCenter;
        }

        //Crude intensity is the maximum intensity after subtracting linear background (background defined by the wavenumber range)
        private void CrudePeakHeight()
        {
            //background subtraction
            List<double> nBkgSubSpectrum = CrudeLinearBackgroundSubtraction();

            int start = 2;

            // Looks for the maximum in a five-sample span starting two samples before the center,
            // counted within the window: a center at relative index 7 scans 5 to 9. The span must
            // fit inside the window, or GetRange throws.
            int nLength = nBkgSubSpectrum.Count() < 5 ? nBkgSubSpectrum.Count() : 5;
            // The start is clamped at zero, and the index update below adds the clamped start.
            int nStart = m_nCenterIndex - m_nLowerIndex - start < 0 ? 0 : m_nCenterIndex - m_nLowerIndex - start;

            List<double> peakVCandidateRegion = nBkgSubSpectrum.GetRange(nStart, nLength);            

            if (peakVCandidateRegion.Count() > 0)
            {
                double nFinalCrudePeakHeight = peakVCandidateRegion.Max();
                // IndexOf returns the first of equal maxima; its region-relative result is shifted
                // by nStart to window-relative and by m_nLowerIndex to absolute.
                m_nCenterIndex = peakVCandidateRegion.IndexOf(nFinalCrudePeakHeight) + nStart + m_nLowerIndex;
                m_nCrudePeakHeight = nFinalCrudePeakHeight;
            }
            else
            {
                // Only reached when the window is empty.
                m_nCrudePeakHeight = 0.0;
            }
        }

        /// <summary>
        /// Intensity-weighted mean wavenumber over the raw, not background-subtracted, window:
        /// wavenumbers 100, 101, 102 with intensities 1, 2, 1 give 404 / 4 = 101. A zero intensity
        /// sum gives NaN or infinity.
        /// </summary>
        public void CrudePeakCenter(List<double> nProcessedSpectrumData)
        {
            SetIntensitiesArray(nProcessedSpectrumData);

            //Centroid algorithm
            double area = 0;
            double areaMoment = 0;

            for (int i = 0; i < m_dWavenumbers.Count; i++)
            {
                areaMoment += m_dWavenumbers[i] * m_nIntensities[i];
                area += m_nIntensities[i];
            }

            m_dCrudePeakCenter = areaMoment / area;
        }

        public double ParabolicFit(List<double> nProcessedSpectrumData)
        {
            if (!SetIntensitiesArray(nProcessedSpectrumData)) return double.NaN;

            double[] parabolaPara;

            Fitting.PolynomialFits.PolynomialFit(m_dWavenumbers, m_nIntensities, 2, out parabolaPara, 15);

            // Vertex of the fitted quadratic; the formula -a1 / (2·a2) treats index 2 of
            // parabolaPara as the squared term, and a zero squared term gives infinity or NaN.
            double peakCenter = -parabolaPara[1] / (2.0 * parabolaPara[2]);

            return peakCenter;
        }

        /// <summary>
        /// Sums background-subtracted samples over the whole window without multiplying by
        /// wavenumber spacing, so the area is in intensity times samples.
        /// </summary>
        public void CrudePeakArea(List<double> nProcessedSpectrumData)
        {
            m_nLowerHeight = nProcessedSpectrumData[m_nLowerIndex];
            m_nUpperHeight = nProcessedSpectrumData[m_nUpperIndex];

            SetIntensitiesArray(nProcessedSpectrumData);

            List<double> nBkgSubSpectrum = CrudeLinearBackgroundSubtraction();

            double nCrudePeakArea = 0;

            for (int i = 0; i < m_dWavenumbers.Count; i++)
            {
                nCrudePeakArea+=nBkgSubSpectrum[i];
            }

            m_dCrudePeakArea = nCrudePeakArea;
        }

        public void CrudePeakArea(List<double> nProcessedSpectrumData, int nStart, int nEnd)
        {
            m_nLowerHeight = nProcessedSpectrumData[m_nLowerIndex];
            m_nUpperHeight = nProcessedSpectrumData[m_nUpperIndex];

            SetIntensitiesArray(nProcessedSpectrumData);

            List<double> nBkgSubSpectrum = CrudeLinearBackgroundSubtraction();

            double nCrudePeakArea = 0;

            // Converts the absolute bounds to window-relative indices and includes both ends.
            for (int i = nStart - m_nLowerIndex; i <= nEnd - m_nLowerIndex ; i++)
            {
                nCrudePeakArea += nBkgSubSpectrum[i];
            }

            m_dCrudePeakArea = nCrudePeakArea;
        }

        //Fitting with Gaussian
        private double GaussianPeakHeight(int nPeakIndex, double nGuessHeight, double nGuessWidth)
        {
            // A peak index outside the window returns 0 without fitting and leaves the previous
            // m_dblArea untouched.
            if (nPeakIndex < 0 || nPeakIndex > m_dWavenumbers.Count())
            {
                return 0;
            }
            else
            {
                Fitting.NonlinearFits nlf = new Fitting.NonlinearFits();

                //Setup guessed gaussian
                Height = nGuessHeight;
                Width = nGuessWidth;
                Center = m_dWavenumbers[nPeakIndex];

                //Add the gaussian and line
                nlf.Add(m_pfGaussian);
                // The line added here is normally the background line from the crude subtraction,
                // which ran earlier in the same measurement.
                if (m_pfLine == null)
                    m_pfLine = new Fitting.Linear(1.0, 1.0);
                nlf.Add(m_pfLine);

                //Do the fit
                double[] dWaveNumbers = m_dWavenumbers.ToArray();
                double[] nIntens = m_nIntensities.ToArray();

                //Set these values incase of no fit
                m_dblArea = 0;
                m_dblChisq = 0;

                //Execute it
                if (nlf.Execute(dWaveNumbers, nIntens, 10.0))
                {
                    // Items[0] is the Gaussian because it was added before the line.
                    m_dblArea = nlf.Items[0].Area();
                    m_dblChisq = nlf.m_fitChisq;
                }
                
                return m_dblChisq;
            }
        }

        //Fitting with Gaussian for peak center
        private double GaussianPeakCenter(int nPeakIndex, double nGuessHeight, double nGuessWidth)
        {
            Fitting.NonlinearFits nlf = new Fitting.NonlinearFits();

            //Setup guessed gaussian
            Height = nGuessHeight;
            Width = nGuessWidth;
            Center = m_dWavenumbers[nPeakIndex];

            // These flags stay set on the shared m_pfGaussian, so later height fits on this
            // instance run with the same flags.
            m_pfGaussian.ParameterFitFlags = new bool[] { true, true, true }; //{Height, Width, Center}

            //Add the gaussian and line
            nlf.Add(m_pfGaussian);
            if (m_pfLine == null)
                m_pfLine = new Fitting.Linear(1.0, 1.0);
            nlf.Add(m_pfLine);

            //Do the fit
            double[] dWaveNumbers = m_dWavenumbers.ToArray();
            double[] nIntens = m_nIntensities.ToArray();

            //Set these values incase of no fit
            m_dblArea = 0;
            m_dblChisq = 0;

            //Execute it
            if (nlf.Execute(dWaveNumbers, nIntens, 10.0))
            {
                m_dblArea = nlf.Items[0].Area();
                m_dblChisq = nlf.m_fitChisq;
            }

            return m_dblChisq;
        }

        private void PeakQualityMetric()
        {
            // Always 0; no metric is computed.
            m_dPeakQualityMetric = 0.0;
        }

        //Derivative filter
        private double GetSecondDerivative(List<double> nProcessedSpectrumData, double nPeakHeight)
        {
            //ACE peak fit used differentiator of 2 as an input
            FilterSet.DerivativeFilter dr = new FilterSet.DerivativeFilter(2);

            // The whole spectrum goes through the filter; only afterwards is the window cut out of
            // its output.
            dr.input.m_spectraData.Last().m_sData = nProcessedSpectrumData;

            dr.Process(null);

            int nStart = m_nLowerIndex;
            int nEnd = m_nUpperIndex;

            //sigma = -peakheight/d2g
            //FWHM = 3.1(sigma)(1/3)
            List<double> nSecondDerivativeSpectrum = dr.output.m_spectraData.Last().m_sData.GetRange(nStart, nEnd - nStart + 1);
            // The minimum is the most negative curvature, near a peak top. Height 10 with minimum
            // -0.5 gives sigma ≈ 8. A positive minimum makes sigma negative, and a zero minimum
            // divides by zero.
            double nMin = nSecondDerivativeSpectrum.Min();

            double sigma = -nPeakHeight / (nMin * m_dblGaussianFactor);

            // Example: sigma 8 gives 3.1 * 2 = 6.2. A negative sigma gives a negative width,
            // which the negative-width check in the callers replaces.
            return 3.1 * (sigma < 0 ? -Math.Pow(-sigma, 1.0 / 3.0) : Math.Pow(sigma, 1.0 / 3.0));
        }

        //1st pass background subtraction using simple line that connects the max intensity at the wavenumber range end points
        private List<double> CrudeLinearBackgroundSubtraction()
        {
            List<double> nBkgSubtractedSpectrum = new List<double>();

            //1st pass Background subtraction
            m_pfLine = new Fitting.Linear(m_dWavenumberRange[0], m_nLowerHeight, m_dWavenumberRange[1], m_nUpperHeight);

            for (int i = 0; i < m_nIntensities.Count; i++)
            {
                double nWavenumberLocation = m_dWavenumbers[i];
                nBkgSubtractedSpectrum.Add(m_nIntensities[i] - m_pfLine[nWavenumberLocation]);
            }

            return nBkgSubtractedSpectrum;
        }

        public override string ToString()
        {
            string str = "C:" + Center.ToString("0.0") + " H: " + Height.ToString("0") + " W: " + Width.ToString("0") + " chisq: " + m_dblChisq.ToString("0");
            // Reads the wavenumber at the current peak index, so a measurement must have set the
            // window first, and it reflects the move made by CrudePeakHeight.
            str = str + " CH: " + m_nCrudePeakHeight.ToString() + " at " + m_dWavenumbers[m_nCenterIndex - m_nLowerIndex].ToString("0.0");
            str = str + " CC: " + m_dCrudePeakCenter.ToString("0.0") + " CA: " + m_dCrudePeakArea.ToString("0.0");

            return str;
        }
    }
}
