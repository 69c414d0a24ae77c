/*
 * Smooths or differentiates each spectrum with a Savitzky–Golay filter whose window, derivative
 * order and polynomial order come from the properties. Execute builds one SavitskyGolay instance
 * and runs it over every spectrum in turn, writing into output at the same positions.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Linq;
using WelnoRio.Analysis.Filters;
using WelnoRio.Base;

namespace WelnoRio.Analysis.FilterSet
{

	[Serializable()]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class SavitskyGolayFilter : SpectralFilter, ICheckFormat
	{

		#region Private Member Variables

		private int m_nOrder = 1;
		private int m_nWindowSize = 5;
		private int m_nPolynomialOrder = 3;

		#endregion

		#region Public Member Variables

		/// <summary>
		/// These setters do not apply the minimums that the parameterised constructor enforces.
		/// </summary>
		public int Order { get { return m_nOrder; } set { m_nOrder = value; } }
		public int Window { get { return m_nWindowSize; } set { m_nWindowSize = value; } }
		public int Polynomial { get { return m_nPolynomialOrder; } set { m_nPolynomialOrder = value; } }

		[XmlAttribute]
		public override bool Display { get; set; } = true;

		#endregion

		#region Constructors
		/// <summary>
		/// A call with no arguments binds here rather than to the all-optional constructor, so the
		/// defaults are order 1, window 5 and polynomial 3.
		/// </summary>
		public SavitskyGolayFilter() : base()
		{
			input = null;
		}

		//Allow a class to be instantiated with an available sequence
		public SavitskyGolayFilter(Sequence seq) : base()
		{
			input = seq.DeepCopy();
		}

		/// <summary>
		/// Clamps order to at least 0, polynomial to at least 1 and window to at least 5.
		/// </summary>
		public SavitskyGolayFilter(int nOrder = 0, int nPolynomialOrder = 2, int nWindowSize = 5) : base()
		{
			Order = nOrder < 0 ? 0 : nOrder;
			Polynomial = nPolynomialOrder < 1 ? 1 : nPolynomialOrder;
			Window = nWindowSize < 5 ? 5 : nWindowSize;
		}

		#endregion

		#region Filter Methods

		protected override bool Execute()
		{
			// Integer division: a window of 5 gives 2 points on each side, and a window of 6 also
			// gives 2.
			var SGConstructorArg = (Window - 1) / 2; //split window into +window and -window;
			var SGFilter = new SavitskyGolay(Window, SGConstructorArg, SGConstructorArg, Order, Polynomial);

			for (int nSpectrum = 0; nSpectrum < input.m_spectraData.Count; ++nSpectrum)
			{
				if (input.m_spectraData[nSpectrum].m_sData.Count == 0)
				{
					// Empty spectra pass through as empty lists without calling the filter.
					output.m_spectraData[nSpectrum].m_sData = new System.Collections.Generic.List<double>();
					continue;
				}
				var array = input.m_spectraData[nSpectrum].m_sData.ToArray();
				SGFilter.Smoothed(array, out double[] result, 0, 0, SavitskyGolay.Style.CONSTANT);

				// The result is cut to the input length, dropping any extra points.
				output.m_spectraData[nSpectrum].m_sData = new System.Collections.Generic.List<double>(result.Take(array.Length));

			}
			return true;
		}

		#endregion
	}
}
