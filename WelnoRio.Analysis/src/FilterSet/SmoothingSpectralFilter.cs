/*
 * Applies a Savitzky–Golay smoothing, or a derivative when Order is nonzero, to each spectrum of
 * the input sequence. Order, window and polynomial are stored as XML attributes. Execute builds
 * one SavitskyGolay filter with a symmetric window and replaces each matching output spectrum with
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;
using WelnoRio.Analysis.Filters;
using WelnoRio.Base;
using WelnoRio.DataStructures;

namespace WelnoRio.Analysis.FilterSet
{
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class SmoothingSpectralFilter : SpectralFilter, ICheckFormat
	{
		[XmlAttribute]
		public int Order { get; set; } = 1;

		[XmlAttribute]
		public int Window { get; set; } = 5; // Smallest is 5

		[XmlAttribute]
		public int Polynomial { get; set; } = 3;

		[XmlAttribute]
		public string Type { get; set; } = "SG";

		public SmoothingSpectralFilter()
			: base()
		{
			input = null;
		}

		public SmoothingSpectralFilter(Sequence seq)
			: base()
		{
			input = seq.DeepCopy();
		}

		/// <summary>
		/// Out-of-range arguments are clamped: an order below 0 becomes 0, a polynomial below 1
		/// becomes 1, and a window below 5 becomes 5.
		/// </summary>
		public SmoothingSpectralFilter(int nOrder = 0, int nPolynomialOrder = 2, int nWindowSize = 5)
			: base()
		{
			Order = (nOrder < 0) ? 0 : nOrder;
			Polynomial = (nPolynomialOrder < 1) ? 1 : nPolynomialOrder;
			Window = (nWindowSize < 5) ? 5 : nWindowSize;
		}

		#region Overridden Methods

		protected override bool Execute()
		{
			// A window of 5 gives half_window 2, so two points on each side of the centre. An even
			// window such as 6 also gives 2, because this is integer division.
			var half_window = (Window - 1) / 2;
			var sg_filter = new SavitskyGolay(Window, half_window, half_window, Order, Polynomial);
			for (int i = 0; i < input.m_spectraData.Count; ++i)
			{
				// Empty spectra get an empty list instead of being passed to the filter.
				if (input.m_spectraData[i].m_sData.Count == 0)
				{
					output.m_spectraData[i].m_sData = new List<double>();
				}
				else
				{
					var spec = input.m_spectraData[i].m_sData.ToArray();
					sg_filter.Smoothed(spec, out double[] result, 0, 0, SavitskyGolay.Style.CONSTANT);
					// Only the first spec.Length values are kept, so each output spectrum has the
					// same length as its input even if the filter returns more.
					output.m_spectraData[i].m_sData = new List<double>(result.Take(spec.Length));
				}
			}
			return true;
		}

		#endregion

	}
}
