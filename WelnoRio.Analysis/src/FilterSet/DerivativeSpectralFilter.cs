/*
 * A Savitzky–Golay filter set up for derivatives. By default it takes the first derivative with a
 * 5-point window and a cubic polynomial.
 */
using System;

namespace WelnoRio.Analysis.FilterSet
{
	[Serializable]
	public class DerivativeSpectralFilter : SavitskyGolayFilter
	{
		public DerivativeSpectralFilter()
		{
			// default to first derivative
			Order = 1;
			Window = 5;
			Polynomial = 3;
		}

		/// <summary>
		/// Passes polynomial order 3 and window 5, the same values the parameterless constructor
		/// sets.
		/// </summary>
		public DerivativeSpectralFilter(int nOrder)
			: base(nOrder, 3, 5)
		{
		}

		public DerivativeSpectralFilter(int nDerivativeOrder, int nPolynomialOrder, int nWindowSize)
			: base(nDerivativeOrder, nPolynomialOrder, nWindowSize)
		{
		}
	}
}
