/*
 * Fits one scale factor per input spectrum so that subtracting that multiple of a single
 * background spectrum leaves the least structure, then subtracts a scaled reference spectrum from
 * each input. Execute resamples the input and background onto the background's wavenumber span,
 * then runs an MRQ fit per spectrum whose model function is AbsoluteIntegratedIntensity. The
 * spectrum-number field is shared by the loop and that callback, and the resampled fields must be
 * set before any fit starts. Each fitted coefficient passes through CheckCoefficientRange before
 * subtraction, and the last one is published as a parameter.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using WelnoRio.Base;
using WelnoRio.Analysis.Filters;
using WelnoRio.Analysis.Fitting;
using WelnoRio.DataStructures;

namespace WelnoRio.Analysis.FilterSet
{
	[Serializable()]
	public class MinimizedSpectrumSubtractionSpectralFilter : SubtractionFilter
	{
		public CompressedSpectrum Background { get; set; }
		public CompressedSpectrum Subtraction { get; set; }
		public string Parameter_In_PerformSubtraction { get; set; }
		/// <summary>
		/// NaN disables either bound; see CheckCoefficientRange.
		/// </summary>
		public double MinimumCoefficient { get; set; } = double.NaN;
		public double MaximumCoefficient { get; set; } = double.NaN;
		public string Parameter_Out_ScalingFactorResult { get; set; } = "MSSSFScalingFactor";

		private double m_fCoefficient;
		/// <summary>
		/// Index of the spectrum being fitted. Execute advances it and AbsoluteIntegratedIntensity
		/// reads it, since the fit callback has no other way to know which spectrum it is
		/// evaluating.
		/// </summary>
		private int m_nSpectrumNumber;
		private Sequence m_seqRescaledInput;
		private Spectrum m_spectrumRescaledBackground;
		
		#region Constructors

		public MinimizedSpectrumSubtractionSpectralFilter() : base()
		{
			input = null;
		}

		#endregion

		#region Filter Methods

		private Sequence ResampleSequence(Sequence seq, double nWnStart = double.NaN, double nWnEnd = double.NaN)
		{
			if (input == null || seq == null)
				return null;
			// A new list is built from tempData for each spectrum, so reusing the one buffer
			// across spectra leaves no data shared between them.
			Sequence _ret = seq.DeepCopy();
			var Wavenumbers = GetWavenumberRange(input, nWnStart, nWnEnd);
			var tempData = Enumerable.Repeat(0d, Wavenumbers.Count).ToArray();

			for (int i = 0; i < seq.Count; ++i)
			{
				for (int j = 0; j < Wavenumbers.Count; ++j)
				{
					tempData[j] = seq[Wavenumbers[j], i, false];
				}
				_ret.m_spectraData[i].m_sData = new System.Collections.Generic.List<double>(tempData);
			}

			_ret.m_nWavenumbers = new System.Collections.Generic.List<double>(Wavenumbers);
			return _ret;
		}

		private System.Collections.Generic.List<double> GetWavenumberRange(Sequence seq, double nWnStart, double nWnEnd)
		{
			int nStart = double.IsNaN(nWnStart) ? input.WavenumberToIndex(seq.m_nWavenumbers.First()) : seq.WavenumberToIndex(nWnStart);
			int nEnd = double.IsNaN(nWnEnd) ? input.WavenumberToIndex(seq.m_nWavenumbers.Last()) : seq.WavenumberToIndex(nWnEnd);
			// The range is inclusive: indices 10 to 20 give 11 wavenumbers.
			return seq.m_nWavenumbers.GetRange(nStart, nEnd - nStart + 1);
		}

		protected override bool Execute()
		{
			if (input == null || Background == null)
				return false;

			Sequence background = Background.GetSequence();
			if (input.m_spectraData.Count == 0 || background.m_spectraData.Count() != 1)
				return false;
			if (Subtraction == null)
				Subtraction = Background;
			// With no bounds, the subtraction data is sampled onto the input's own wavenumbers
			// from first to last. Its indices then line up with those GetOutputDataArray finds
			// through input.WavenumberToIndex.
			Sequence subtraction = ResampleSequence(Subtraction.GetSequence());

			double nStartingCoefficient = 1.0;
			// The single fitted parameter, starting at a scale of 1.
			double[] a = { nStartingCoefficient };

			double[] x = new double[1];
			double[] y = new double[1];
			double[] sig = new double[1];

			double fAcceptableResiduals = 100.0;
			bool bConverge = true;
			m_nSpectrumNumber = 0;
			double fWavenumberStart = background.m_nWavenumbers.First<double>();
			double fWavenumberEnd = background.m_nWavenumbers.Last<double>();
			m_seqRescaledInput = ResampleSequence(input, fWavenumberStart, fWavenumberEnd);
			m_spectrumRescaledBackground = ResampleSequence(background, fWavenumberStart, fWavenumberEnd).m_spectraData[0];
			while (m_nSpectrumNumber < input.m_spectraData.Count())
			{
				// One dummy data point with target 0, so the fit drives the model value, the
				// summed absolute derivative, toward zero.
				x[0] = y[0] = 0f;
				sig[0] = fAcceptableResiduals;
				MRQ mrqMethod = new MRQ(x, y, a, sig, AbsoluteIntegratedIntensity) { tol = 0.00000001 };
				bConverge = mrqMethod.fit();
				// The coefficient is read back from sig[0], not from a. If it still equals the
				// starting value of 100, it is treated below as a failed fit.
				m_fCoefficient = sig[0];
				output.m_spectraData[m_nSpectrumNumber] = GetOutputDataArray(subtraction, input.m_spectraData[m_nSpectrumNumber], m_fCoefficient);

				// On failure the coefficient is set to 0 and an error parameter is added.
				// bConverge is overwritten by the next spectrum's fit, so the return value
				// reflects the last spectrum only.
				if (m_fCoefficient == fAcceptableResiduals)
				{
					m_fCoefficient = 0.0;
					Parameters.Add(new DataStructures.Parameter("MinimizedSubtractionError", "Failed to Converge"));
					bConverge = false;
				}
					
				m_nSpectrumNumber++;
			}

			// Only the last spectrum's coefficient is written, formatted to five decimals, e.g.
			// 0.83125.
			if (!string.IsNullOrEmpty(Parameter_Out_ScalingFactorResult))
				Parameters.Add(new DataStructures.Parameter(Parameter_Out_ScalingFactorResult, m_fCoefficient.ToString("0.00000")));

			// When the named parameter parses as false, the fit results and scaling parameter are
			// kept, but the output reverts to a copy of the input and success is reported.
			if (!string.IsNullOrEmpty(Parameters[Parameter_In_PerformSubtraction]) &&
				bool.TryParse(Parameters[Parameter_In_PerformSubtraction], out bool performSubtraction) &&
				!performSubtraction)
			{
				output = input.DeepCopy();
				return true;
			}

			return bConverge;
		}

		protected override async Task<bool> ExecuteAsync()
		{
			return await base.ExecuteAsync();
		}

		private System.Collections.Generic.List<double> GetOutputDataArray(Sequence seqToSubtract, System.Collections.Generic.List<double> linData, double coeff)
		{
			coeff = CheckCoefficientRange(coeff);
			var outputArray = new System.Collections.Generic.List<double>(linData);
			if (seqToSubtract == null || seqToSubtract.m_nWavenumbers.Count == 0)
				return outputArray;
			int start = input.WavenumberToIndex(seqToSubtract.m_nWavenumbers.First());
			int end = input.WavenumberToIndex(seqToSubtract.m_nWavenumbers.Last());

			for (int i = start; i < end; i++)
				outputArray[i] -= coeff * seqToSubtract.m_spectraData[0].m_sData[i - start];
			return outputArray;
		}

		private Spectrum GetOutputDataArray(Sequence seqToSubtract, Spectrum inSpectrum, double coeff)
		{
			coeff = CheckCoefficientRange(coeff);
			var outputSpectrum = inSpectrum.DeepCopy();
			if (seqToSubtract == null || seqToSubtract.m_nWavenumbers.Count == 0)
				return outputSpectrum;
			// Indices run from start up to, but not including, end. The subtraction data is read
			// at i - start because it begins at the first subtracted wavenumber.
			int start = input.WavenumberToIndex(seqToSubtract.m_nWavenumbers.First());
			int end = input.WavenumberToIndex(seqToSubtract.m_nWavenumbers.Last());

			for (int i = start; i < end; i++)
				outputSpectrum.m_sData[i] -= coeff * seqToSubtract.m_spectraData[0].m_sData[i - start];
			return outputSpectrum;
		}

		private double CheckCoefficientRange(double coeff)
		{
			// An out-of-range coefficient becomes 0 rather than being clamped. With
			// MinimumCoefficient 0.1, a value of 0.05 gives 0; with MaximumCoefficient 2, exactly
			// 2 also gives 0.
			if (!double.IsNaN(MinimumCoefficient) &&
				coeff <= MinimumCoefficient)
				coeff = 0.0;

			if (!double.IsNaN(MaximumCoefficient) &&
				coeff >= MaximumCoefficient)
				coeff = 0.0;

			return coeff;
		}

		private void AbsoluteIntegratedIntensity(double x, double[] k, ref double y, ref double[] dydk)
		{
			if (m_nSpectrumNumber >= m_seqRescaledInput.m_spectraData.Count)
				throw new System.ArgumentOutOfRangeException();
			//Rescale data for a convergence equal for a single sequence
			double nStepSize = 0.00000001;
			// A and B are the residual at k and at k plus a tiny step. Their difference gives a
			// forward-difference estimate of the gradient the MRQ fit needs.
			Spectrum A = m_seqRescaledInput.m_spectraData[m_nSpectrumNumber] - k[0] * m_spectrumRescaledBackground;
			Spectrum B = m_seqRescaledInput.m_spectraData[m_nSpectrumNumber] - (k[0] + nStepSize) *  m_spectrumRescaledBackground;

			// The model value is the sum of absolute values of the residual's Derivative(1, 15, 2)
			// output.
			double ValueAtK = A.Derivative(1, 15, 2).m_sData.Sum<double>(d => System.Math.Abs(d));
			double ValueAtKplusStep = B.Derivative(1, 15, 2).m_sData.Sum<double>(d => System.Math.Abs(d));
			y = ValueAtK;
			dydk[0] = (ValueAtKplusStep - ValueAtK) / nStepSize;
		}

		#endregion
	}
}
