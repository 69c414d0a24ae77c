/*
 * Holds a list of double positions and maps them onto a Sequence's spectra. GetBaselineIndices
 * stores the Sequence, then calls FindMinimumIndices once per spectrum, bracketing each result
 * with the first and last data index. The class also provides order-insensitive equality, hashing
 * and a comma-separated text form of the points.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace WelnoRio.DataStructures
{
    [Serializable()]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class PiecewisePoints : IEquatable<PiecewisePoints>
    {
        public string Type { get; set; }

        protected List<double> _points = new List<double>();
        public List<double> m_points
        {
            get { return _points; }
            set { _points = value; }
        }
        [System.Xml.Serialization.XmlIgnore]
        public WelnoRio.Base.Sequence Sequence { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public int Count { get { return m_points.Count; } set { } }

        public PiecewisePoints()
        {

        }

        public void Reorder()
        {
            m_points.Sort();
        }

        /// <summary>
        /// Returns null when Sequence is unset. Each point's window holds nLeft+nRight+1 samples,
        /// starts nLeft before the point's index, is clamped at 0 and is cut at the data end. For
        /// example, index 5 with nLeft 3 and nRight 2 searches indices 2..7, while index 1 searches
        /// 0..5. Points outside the wavenumber range add nothing, so the list can be shorter than
        /// m_points.
        /// </summary>
        protected List<int> FindMinimumIndices(int nSpectrumNumber, int nLeft, int nRight)
        {
            if (Sequence == null)
            {
                return null;
            }

            List<int> nMin = new List<int>();

            for (int i = 0; i < m_points.Count; i++)
            {
                double d = m_points[i];
                if (d >= Sequence.m_nWavenumbers.Min() && d <= Sequence.m_nWavenumbers.Max())
                {
                    int nIndex = Sequence.WavenumberToIndex(d);
                    int nStart = nIndex - nLeft < 0 ? 0 : nIndex - nLeft;
                    int length = Math.Min(nLeft + nRight + 1, Sequence.m_spectraData[nSpectrumNumber].m_sData.Count - nStart);
                    List<double> arr = Sequence.m_spectraData[nSpectrumNumber].m_sData.GetRange(nStart, length).ToList();
                    // On ties the first minimum in the window wins; adding nStart turns the window
                    // offset back into a data index.
                    int index = arr.FindIndex(x => x == arr.Min());
                    nMin.Add(index + nStart);
                }
            }

            return nMin;
        }

        /// <summary>
        /// Sets Sequence as a side effect. Each returned list starts with 0, ends with the
        /// spectrum's last index, and holds the window minima in m_points order in between.
        /// </summary>
        public List<List<int>> GetBaselineIndices(WelnoRio.Base.Sequence sequence, int nLowerDistance, int nUpperDistance)
        {
            Sequence = sequence;
            var nMinds = new List<List<int>>();

            for (int i = 0; i < Sequence.Count; i++)
            {
                nMinds.Add(FindMinimumIndices(i, nLowerDistance, nUpperDistance));

                nMinds[i].Insert(0, 0);
                nMinds[i].Add(Sequence.m_spectraData[i].m_sData.Count - 1);
            }

            return nMinds;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PiecewisePoints);
        }
        /// <summary>
        /// Ignores order and compares doubles exactly. Except works on distinct values, so with
        /// equal counts {1,1,2} equals {1,2,2}.
        /// </summary>
        public bool Equals(PiecewisePoints pp)
        {
            if (pp == (object)null)
            {
                return false;
            }

            if (pp.Count != m_points.Count)
            {
                return false;
            }

            if (pp.m_points.Except(m_points).Count() > 0)
            {
                return false;
            }

            return true;
        }
        public static bool operator ==(PiecewisePoints lhs, PiecewisePoints rhs)
        {
            if (Object.ReferenceEquals(lhs, null))
            {
                if (Object.ReferenceEquals(rhs, null))
                {
                    return true; //  null == null = true.
                }

                //Only the left side is null.
                return false;
            }
            //Equals handles case of null on right side.
            return lhs.Equals(rhs);
        }
        public static bool operator !=(PiecewisePoints lhs, PiecewisePoints rhs)
        {
            return !(lhs == rhs);
        }

        public override int GetHashCode()
        {
            int a = 13;
            for (int i = 0; i < m_points.Count; i++)
            {
                // Each point is truncated to int; for example, points 1.5 and 2.9 give 13*7+1=92,
                // then 92*7+2=646.
                a = a * 7 + (int)m_points[i];
            }

            return a;
       }

        public override string ToString()
        {
            // One decimal in invariant culture, so 1000 becomes "1000.0"; an empty list yields an
            // empty string.
            List<string> converted = m_points.ConvertAll(d =>
                                d.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
            return string.Join(",", converted);
        }
    }
}
