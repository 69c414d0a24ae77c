using WelnoRio.DataStructures;
using WelnoRio.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelnoRio.Analysis.FilterSet
{

    /// <summary>
    /// Calculate the properties of a QD sample
    /// </summary>
    [Serializable]
    public class NanoparticlePropertiesCalculationFilter : CalculationFilter
	{
		/// <summary>
		/// The lower boundary of the wavelength range of the exciton absorption peak
		/// </summary>
		public double LowerWavelength { get; set; } = 450.0;

		/// <summary>
		/// The upper boundary of the wavelength range of the exciton absorption peak
		/// </summary>
		public double UpperWavelength { get; set; } = 650.0;

		/// <summary>
		/// A value approximately 450 nm where the 1S peak is well above the LOD, but below the lowest
		/// energy transition.  This value is used to choose an indepeandet wavelength to estimate
		/// the molar absorptivity against 
		/// </summary>
		public double RatioWavelength { get; set; } = 450.0;

		/// <summary>
		/// The parameters used to estimate the size of the sample.  It is a Gaussian curve, so
		/// 3 parameters are needed for calculation.
		/// </summary>
		public double[] SizeParameters { get; set; } = { 512.0, 6.53, 0.0216 };

		/// <summary>
		/// The parameters required to estimate the molarity of the sample.  This function is
		/// bimodal Gaussian, requiring 4 parameters.
		/// </summary>
		public double[] DensityParameters { get; set; } = { -0.295, 1.36, 96.8, 78.2 };

		public NanoparticlePropertiesCalculationFilter() : base() { }
		protected override bool Execute()
		{
            //find the indexes of the wavenumbers that are closest to the wavelengths
            output = input.DeepCopy();
            int peakLowIdx = input.WavenumberToIndex(LowerWavelength);
            // This is a count, not an index: it is the inclusive span between the two positions.
            // For example, indices 10 and 30 give 21 points.
            int peakPointCount = input.WavenumberToIndex(UpperWavelength) - peakLowIdx + 1;

            //Calculate the mean and max of the range
            List<double> intensityRange = input.m_spectraData[0].m_sData.GetRange(peakLowIdx, peakPointCount);
            List<double> wavenumberRange = input.m_nWavenumbers.GetRange(peakLowIdx, peakPointCount);

            // The intensity-weighted mean position of the peak region.
            double mean = DataAnalysis.Dot(intensityRange, wavenumberRange) / intensityRange.Sum();
            // Inverts the Gaussian size fit. If mean is not above SizeParameters[0], the log
            // yields NaN or negative infinity.
            double size = Math.Log((mean - SizeParameters[0]) / SizeParameters[1]) / SizeParameters[2];
            double max = intensityRange.Max();

            //compute the std to find the spread of the exciton transition
            List<double> squaredDeviations = new List<double>(wavenumberRange);
            for (int i = 0; i < wavenumberRange.Count; i++)
                squaredDeviations[i] = MathExtensions.Square(wavenumberRange[i] - mean);
            // The intensity-weighted standard deviation around the mean. It is reported in the
            // "full width half max" slot without any conversion.
            double std = Math.Sqrt(DataAnalysis.Dot(intensityRange, squaredDeviations) / Math.Abs(intensityRange.Sum()));

            //Use the ratio to determine the concentration
            int ratioLowIdx = input.WavenumberToIndex(RatioWavelength);
            // Averages 6 points from index-3 to index+2. This needs at least 3 points below the
            // ratio index.
            double ratio = input.m_spectraData[0].m_sData.GetRange(ratioLowIdx - 3, 6).Average();

            double powKD = -(MathExtensions.Square((size - DensityParameters[2]) / DensityParameters[3]));
            double frac = DensityParameters[1] * Math.Exp(powKD);
            double molarAbs = MathExtensions.Square(size) * (DensityParameters[0] + frac);
            // A molarAbs of zero gives an infinite molarity.
            double density = ratio * 1E14 / molarAbs;

            // Order of arrays used to populate values
            // 0 : Peak Size
            // 1 : Molarity
            // 2 : Peak Wavelength
            // 3 : Peak Max
            // 4 : Peak Full Width Half Max
            NanoparticleProperties properties = NanoparticleProperties.FromArray(new double[] { size, density, mean, max, std });

            Parameters.Add(new Parameter("properties", properties.ToXml()));

            return true;
		}
	}
}
