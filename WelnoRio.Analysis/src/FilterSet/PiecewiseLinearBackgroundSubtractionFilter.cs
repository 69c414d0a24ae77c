/*
 * Removes a baseline from each spectrum by drawing straight lines between chosen baseline points
 * and subtracting them. Execute turns Points into per-spectrum index lists through
 * GetBaselineIndices, and UpdateSpectra subtracts the line segments from input into output. For
 * type ITERATIVE, the indices are recomputed from the corrected output and applied again until
 * they stop changing or 25 passes have run.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using WelnoRio.Base;
using WelnoRio.DataStructures;
using WelnoRio.Analysis.Fitting;

namespace WelnoRio.Analysis.FilterSet
{
	[Serializable()]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class PiecewiseLinearBackgroundSubtractionFilter : SubtractionFilter
	{
		#region Member Variables
		public PiecewisePoints Points { get; set; }

		/// <summary>
		/// One index list per spectrum, in the order of input's spectra.
		/// </summary>
		private List<List<int>> PointsAsIndicies;
		private const int MAX_ITERATIONS = 25;
		#endregion

		#region Properties and Constructor
		public int LowerRange { get; set; }
		public int UpperRange { get; set; }
		public int? Range { get; set; }

		public PiecewiseLinearBackgroundSubtractionFilter() : base() { }

		public PiecewiseLinearBackgroundSubtractionFilter(PiecewisePoints pwPoints, int nLowerRange = 0, int nUpperRange = 0) : base()
		{
			Points = pwPoints;
			LowerRange = nLowerRange;
			UpperRange = nUpperRange;
		}

		public PiecewiseLinearBackgroundSubtractionFilter(double[] array) : base()
		{
			Points = new PiecewisePoints { m_points = array.ToList() };
		}
		#endregion

		#region Processing Methods

		//Posts input and output data
		protected override bool Execute()
		{
			if (Points == null || Points.Count < 1)
				return false;
			// Range, when set, overrides both LowerRange and UpperRange.
			if (Range.HasValue)
				UpperRange = LowerRange = Range.Value;
			Points.Reorder();


			PointsAsIndicies = Points.GetBaselineIndices(input, LowerRange, UpperRange);
			UpdateSpectra(ref PointsAsIndicies);

			if (!string.IsNullOrEmpty(Points.Type) && Points.Type == "ITERATIVE")
			{
				List<List<int>> PointsAsIndicies2 = new List<List<int>>();

				int nIteration = 0;
				// The empty starting list differs in count from the first result, so at least one
				// pass runs whenever there is any spectrum. The counter only advances while the
				// lists differ, capping passes at 25.
				while (AreIndexPointArraysDifferent(PointsAsIndicies2, PointsAsIndicies) && nIteration++ < MAX_ITERATIONS)
				{
					PointsAsIndicies2 = new List<List<int>>(PointsAsIndicies);
					// New indices come from the corrected output, but UpdateSpectra still
					// subtracts from input, drawing lines through the input values at those
					// indices.
					PointsAsIndicies = Points.GetBaselineIndices(output, LowerRange, UpperRange);
					UpdateSpectra(ref PointsAsIndicies);
				}
			}
			return true;
		}

		private static bool AreIndexPointArraysDifferent(List<List<int>> array1, List<List<int>> array2)
		{
			// Order within each list is ignored: [3, 5] and [5, 3] count as equal.
			if (array1.Count != array2.Count)
				return true;
			for (int i = 0; i < array1.Count; i++)
			{
				List<int> temp1 = array1[i];
				List<int> temp2 = array2[i];
				if (temp1.Count != temp2.Count)
					return true;
				var unmatchedPoints = temp1.Except(temp2);
				if (unmatchedPoints.Count() > 0)
					return true;
			}
			return false;
		}

		private bool UpdateSpectra(ref List<List<int>> nIndexPoints)
		{
			for (int i = 0; i < input.Count; ++i)
			{
				//Make sure you've received the proper number of indexed points, and that the selection range is not null
				if (nIndexPoints[i].Count < 2 || input.m_spectraData[i].m_sData.Count < 2)
				{
					output = input.DeepCopy();
					return true;
				}
				output.m_spectraData[i].m_sData.Clear();

				for (int n = 0; n < nIndexPoints[i].Count - 1; ++n)
				{
					Linear f = new Linear(nIndexPoints[i][n], input.m_spectraData[i].m_sData[nIndexPoints[i][n]], nIndexPoints[i][n + 1], input.m_spectraData[i].m_sData[nIndexPoints[i][n + 1]]);
					int range = nIndexPoints[i][n + 1] - nIndexPoints[i][n];
					int nFirstValue = nIndexPoints[i][n];
					// Each segment covers its start index up to just before the next point. Output
					// therefore starts at the first index and drops any points before it; indices
					// [0, 4, 9] give 4 + 5 values here.
					for (int j = 0; j < range; ++j)
					{
						double val = input.m_spectraData[i].m_sData[nFirstValue + j] - f[j + nFirstValue];
						output.m_spectraData[i].m_sData.Add(val);
					}
				}
				// The final baseline point closes the list: the line passes through it, so its
				// residual is 0, and indices [0, 4, 9] end with 10 values.
				output.m_spectraData[i].m_sData.Add(0);
			}
			return true;
		}

		public override string ToString()
		{
			return "PiecewiseLinearBackgroundSubtractionFilter";
		}

		public override string ToPrintableString()
		{
			return ToString() + ": " + Points.ToString();
		}
		#endregion
	}
}
