using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using WelnoRio.Base;
using WelnoRio.DataStructures;

namespace WelnoRio.Analysis.FilterSet
{
	/// <summary>
	/// This filter screens for spectral quality based upon the
	/// quality and size of the spectral-reference peaks.  It is
	/// based upon the fixed assumption that a spectral reference
	/// spectrum should not sag at these peaks.
	/// </summary>
	[Serializable]
	public class ReferencePeaksQualityFilter : SpectralQualityFilter, ICheckFormat
	{
		/// <summary>
		/// Comma-separated wavenumbers, written with one decimal in invariant culture so files read
		/// the same on any locale.
		/// </summary>
		[XmlAttribute]
		public string Peaks
		{
			get
			{
				return string.Join(",", ReferencePeaks.Select(d => d.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture)));
			}
			set
			{
				// Parsing replaces the whole list; an empty or malformed entry makes double.Parse
				// throw, leaving the list partly filled.
				var values = value.Split(',');
				ReferencePeaks.Clear();
				foreach (var v in values)
				{
					ReferencePeaks.Add(double.Parse(v, System.Globalization.CultureInfo.InvariantCulture));
				}
			}
		}

		private List<double> ReferencePeaks
		{
			get;
			set;
		} = new List<double>();

		public ReferencePeaksQualityFilter() : base()
		{
			m_strErrorString = "Poor reference signal";
		}

		public ReferencePeaksQualityFilter(string str) : base()
		{
			m_strErrorString = str;
		}

		/// <summary>
		/// Every reference peak is checked even after a failure, so the error text names the last
		/// failing wavenumber.
		/// </summary>
		protected override bool Execute()
		{
			m_bValid = true;
			foreach (var rp in ReferencePeaks)
			{
				var wn = (float)rp;
				if (!IsItAPeak(output, wn))
				{
					m_strErrorString = string.Format("Poor reference signal at {0}-cm⁻¹", wn);
					m_bValid = false;
				}
			}
			return m_bValid;
		}

		/// <summary>
		/// A peak passes only if its intensity exceeds both neighbours 10 cm⁻¹ away by more than
		/// 10%, e.g. 120 against 100 passes, 105 does not.
		/// </summary>
		private bool IsItAPeak(Sequence s, double wn)
		{
			var peakval = s[wn, -1, false];
			var below = s[wn - 10, -1, false];
			var above = s[wn + 10, -1, false];
			return (peakval > below * 1.1) && (peakval > above * 1.1);
		}

		/// <summary>
		/// The difference in intensities must be greater than diff
		/// </summary>
		/// <param name="s"></param>
		/// <param name="wn"></param>
		/// <param name="wn_base"></param>
		/// <param name="diff"></param>
		/// <returns></returns>
		private bool PeakHeightTest(Sequence s, double wn, double wn_base, double diff)
		{
			return (s[wn, -1, false] - s[wn_base, -1, false] > diff);
		}

		public override string ToString()
		{
			return "ReferencePeaksQualityFilter";
		}

		public override string ToPrintableString()
		{
			return ToString() + ": " + Peaks;
		}

		/// <summary>
		/// Rejects a filter with no peaks, since Execute would then always report valid.
		/// </summary>
		public override void CheckFormat()
		{
			if (ReferencePeaks == null)
			{
				throw new CheckFormatException("No reference peaks section defined");
			}
			if(ReferencePeaks.Count == 0)
			{
				throw new CheckFormatException("The reference peaks list is empty");
			}
		}

		/// <summary>
		/// No automatic repair exists for a missing peak list, so callers get null.
		/// </summary>
		public override SpectralFilter FixFormat()
		{
			// none
			return null;
		}

	}
}
