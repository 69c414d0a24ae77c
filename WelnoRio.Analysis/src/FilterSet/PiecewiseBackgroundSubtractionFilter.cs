/*
 * Removes a baseline from each spectrum by drawing straight lines between baseline indices and
 * subtracting those lines piece by piece. Execute turns the points into index lists for each
 * spectrum, and UpdateSpectra rebuilds output from input using them. In ITERATIVE mode the indices
 * are picked again from the latest output until they stop changing or 25 extra passes have run.
 * Points, the index lists, input and output are shared instance state that Execute fills in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using WelnoRio.Base;
using WelnoRio.DataStructures;
using WelnoRio.Analysis.Fitting;

namespace WelnoRio.Analysis.FilterSet
{
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class PiecewiseBackgroundSubtractionFilter : SubtractionFilter
	{
		[XmlAttribute]
		public int Range { get; set; }

		[XmlAttribute]
		public string BaselinePoints { get; set; }

		[XmlAttribute]
		public string Type { get; set; } = "LINEAR";

		private List<List<int>> PointsAsIndicies = null;
		private const int MAX_ITERATIONS = 25;

		public PiecewiseBackgroundSubtractionFilter()
			: base()
		{
		}

		public PiecewiseBackgroundSubtractionFilter(Sequence seq)
			: base()
		{
			input = seq.DeepCopy();
		}

		private PiecewisePoints Points { get; set; } = null;
		private Int32 LowerRange { get; set; }
		private Int32 UpperRange { get; set; }

		protected override Boolean Execute()
		{
			// Without points nothing is computed and false is returned, leaving output as it was.
			if ((Points == null) || (Points.Count < 1))
			{
				return false;
			}

			// Range is used as both the lower and the upper search width.
			UpperRange = LowerRange = Range;
			Points.Reorder();
			PointsAsIndicies = Points.GetBaselineIndices(input, LowerRange, UpperRange);
			UpdateSpectra(ref PointsAsIndicies);

			if (!String.IsNullOrEmpty(Points.Type) && (Points.Type == "ITERATIVE"))
			{
				List<List<Int32>> lastPoints = new List<List<Int32>>();
				Int32 count = 0;
				// The empty lastPoints differs from the first indices unless those are empty too;
				// count++ tests the old value, so at most 25 extra passes run.
				while (AreIndexPointArraysDifferent(lastPoints, PointsAsIndicies) && (count++ < MAX_ITERATIONS))
				{
					// Copies only the outer list, keeping the previous pass's index lists for
					// comparison.
					lastPoints = new List<List<Int32>>(PointsAsIndicies);
					// Later passes choose indices from the already corrected output, but
					// UpdateSpectra still draws its lines through the original input values.
					PointsAsIndicies = Points.GetBaselineIndices(output, LowerRange, UpperRange);
					UpdateSpectra(ref PointsAsIndicies);
				}
			}
			return true;
		}

		private static Boolean AreIndexPointArraysDifferent(List<List<Int32>> array1, List<List<Int32>> array2)
		{
			if (array1.Count != array2.Count)
			{
				return true;
			}
			for (Int32 i = 0; i < array1.Count; i++)
			{
				var list1 = array1[i];
				var list2 = array2[i];
				if (list1.Count != list2.Count)
				{
					return true;
				}
				// Except is a set difference, so lists of equal length that hold the same values
				// in another order count as equal, and so do lists like [1,1,3] and [1,3,3].
				if (list1.Except(list2).Count() > 0)
				{
					return true;
				}
			}
			return false;
		}

		private bool UpdateSpectra(ref List<List<Int32>> nIndexPoints)
		{
			for (int i = 0; i < input.Count; ++i)
			{
				// If any spectrum has fewer than two indices or data points, the whole output
				// becomes a copy of input, which discards spectra already processed, and true is
				// still returned.
				if (nIndexPoints[i].Count < 2 || input.m_spectraData[i].m_sData.Count < 2)
				{
					output = input.DeepCopy();
					return true;
				}
				output.m_spectraData[i].m_sData.Clear();
				for (int j = 0; j < nIndexPoints[i].Count - 1; ++j)
				{
					var x1 = (double)nIndexPoints[i][j];
					var y1 = input.m_spectraData[i].m_sData[nIndexPoints[i][j]];
					var x2 = (double)nIndexPoints[i][j + 1];
					var y2 = input.m_spectraData[i].m_sData[nIndexPoints[i][j + 1]];
					var line = new Linear(x1, y1, x2, y2);
					// For example, indices 10 and 20 give ni = 10, so points 10 to 19 are written
					// minus the line through (10,y10) and (20,y20); point 20 is written by the
					// next segment.
					var ni = nIndexPoints[i][j + 1] - nIndexPoints[i][j];
					var n = nIndexPoints[i][j];
					for (int k = 0; k < ni; ++k)
					{
						var result = input.m_spectraData[i].m_sData[n + k] - line[(k + n)];
						output.m_spectraData[i].m_sData.Add(result);
					}
				}
				// Adds a zero for the last baseline index, where the line meets the data. Output
				// then holds last index minus first index plus one values.
				output.m_spectraData[i].m_sData.Add(0);
			}
			return true;
		}

		public override string ToString()
		{
			return "PiecewiseBackgroundSubtractionFilter";
		}

		public override String ToPrintableString()
		{
			return ToString() + ": " + Points.ToString();
		}
	}
}
