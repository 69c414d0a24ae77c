/*
 * Models one spectral acquisition: a data list, a background list of matching length, and
 * acquisition settings. The public fields map to XML through attributes and to a database row
 * through SpectrumDictionary. Each arithmetic and shift operator starts from ObjectCopier.Clone of
 * its left operand and returns that result. Element-wise operators need equal Count and throw
 * InvalidDataException otherwise. Insert and the explicit Select turn a spectrum into an INSERT
 * statement and rebuild one from the first row of a DataTable. SpectrumPoint writes a single wn,d
 * pair as element text.
 */
using WelnoRio.DataStructures;
using WelnoRio.Helpers;

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WelnoRio.Base
{
    [Serializable]
    public class Spectrum : IDatabaseSerialization<Spectrum>
    {
        [XmlAttribute("acquired")]
        public DateTime m_dtTimestamp;

        [XmlAttribute("exposure")]
        public int m_nIntegrationTime;

        [XmlAttribute("power")]
        public int m_nPower;

        /// <summary>
        /// XmlIgnore keeps this out of XML, so it survives only through SpectrumDictionary, where
        /// it is stored as "1" or "0".
        /// </summary>
        [XmlIgnore]
        public bool m_bIsBackground;

        /// <summary>
        /// XmlElement on a List writes each value as its own repeated element, with no wrapper. The
        /// ~ operator needs this list to be the same length as m_sData.
        /// </summary>
        [XmlElement("b")]
        public List<double> m_sBkg = new List<double>();

        [XmlElement("d")]
        public List<double> m_sData = new List<double>();
        [XmlAttribute("laser_t_set")]
        public float m_fLaserTSet;
        [XmlAttribute("laser_t")]
        public float m_fLaserT;

        private SpectrumMetadata m_metadata = new SpectrumMetadata();
        public SpectrumMetadata Metadata { get => m_metadata; set => m_metadata = value; }

        public Spectrum()
        {
        }

        public Spectrum DeepCopy()
        {
            return ObjectCopier.Clone(this);
        }

        /// <summary>
        /// Both bounds are inclusive, so 2..5 covers 4 points (5-2+1). A range past the end makes
        /// GetRange throw. An upper bound one below the lower bound gives an empty range, and then
        /// Min throws.
        /// </summary>
        public double MinimumValueByIndexRange(int nLowerIndex, int nUpperIndex)
        {
            return m_sData.GetRange(nLowerIndex, nUpperIndex - nLowerIndex + 1).Min();
        }

        /// <summary>
        /// Returns the absolute index of the first minimum in the inclusive range. For data
        /// [5,3,1,1,4] and range 1..4, the subset is [3,1,1,4], FindIndex gives 1, and the result
        /// is 1+1=2.
        /// </summary>
        public int MinimumIndexByIndexRange(int nLowerIndex, int nUpperIndex)
        {
            var subset = m_sData.GetRange(nLowerIndex, nUpperIndex - nLowerIndex + 1);
            var min = subset.Min();
            return nLowerIndex + subset.FindIndex(x => x == subset.Min());
        }

        /// <summary>
        /// Subtracts point by point. Everything else, including the background and metadata, comes
        /// from the clone of s1.
        /// </summary>
        public static Spectrum operator-(Spectrum s1, Spectrum s2)
        {
            var s3 = ObjectCopier.Clone(s1);
            if(s1.m_sData.Count == s2.m_sData.Count)
            {
                for (int i = 0; i < s3.m_sData.Count; i++)
                {
                    s3.m_sData[i] -= s2.m_sData[i];
                }
            }
            else
            {
                throw (new InvalidDataException("Arrays not of equal length"));
            }

            return s3;
        }

        public static Spectrum operator+(Spectrum s1, Spectrum s2)
        {
            var s3 = ObjectCopier.Clone(s1);
            if(s1.m_sData.Count == s2.m_sData.Count)
            {
                for (int i = 0; i < s3.m_sData.Count; i++)
                {
                    s3.m_sData[i] += s2.m_sData[i];
                }
            }
            else
            {
                throw (new InvalidDataException("Arrays not of equal length"));
            }

            return s3;
        }

        /// <summary>
        /// Returns a scalar dot product rather than a spectrum. For example, [1,2]*[3,4] = 1*3+2*4
        /// = 11, and two empty spectra give 0.
        /// </summary>
        public static double operator *(Spectrum s1, Spectrum s2)
        {
            double dbl = 0.0;
            if (s1.m_sData.Count == s2.m_sData.Count)
            {
                for (int i = 0; i < s1.m_sData.Count; i++)
                {
                    dbl+= (s1.m_sData[i] * s2.m_sData[i]);
                }
            }
            else
            {
                throw (new InvalidDataException("Arrays not of equal length"));
            }

            return dbl;
        }

        /// <summary>
        /// Has no length check, because every point is scaled by the same factor.
        /// </summary>
        public static Spectrum operator* (Spectrum s1, double scale)
        {
            var s3 = ObjectCopier.Clone(s1);
            for (int i = 0; i < s3.m_sData.Count; i++)
            {
                s3.m_sData[i]*= scale;
            }

            return s3;
        }

        public static Spectrum operator* (double scale, Spectrum s1)
        {
            return s1 * scale;
        }

        /// <summary>
        /// Zero divisors do not throw. Double division yields infinity, or NaN for 0/0, at those
        /// points.
        /// </summary>
        public static Spectrum operator /(Spectrum s1, Spectrum s2)
        {
            var s3 = ObjectCopier.Clone(s1);
            if (s1.m_sData.Count == s2.m_sData.Count)
            {
                for (int i = 0; i < s3.m_sData.Count; i++)
                {
                    s3.m_sData[i] /= s2.m_sData[i];
                }
            }
            else
            {
                throw (new InvalidDataException("Arrays not of equal length"));
            }

            return s3;
        }

        /// <summary>
        /// Multiplies by the reciprocal. A scale of 0 gives infinity as the factor, so zero points
        /// become NaN and all others become ±infinity.
        /// </summary>
        public static Spectrum operator /(Spectrum s1, double scale)
        {
            return s1 * (1.0 / scale);
        }

        /// <summary>
        /// Subtracts the spectrum's own background. The lengths must match, so a spectrum with data
        /// but an empty background throws. Two empty lists return the clone unchanged.
        /// </summary>
        public static Spectrum operator ~(Spectrum s1)
        {
            var s3 = ObjectCopier.Clone(s1);
            if (s1.m_sData.Count == s1.m_sBkg.Count)
            {
                for (int i = 0; i < s3.m_sData.Count; i++)
                {
                    s3.m_sData[i] -= s3.m_sBkg[i];
                }
            }
            else
            {
                throw (new InvalidDataException("Arrays not of equal length"));
            }

            return s3;
        }

        /// <summary>
        /// Shifts the returned spectrum and removes points that exceed the array bounds while filling in the spaces
        /// with zeroes
        /// </summary>
        /// <param name="s1">The spectrum to shift</param>
        /// <param name="shift">The number of points to shift by</param>
        /// <returns>A new shifted spectrum</returns>
        public static Spectrum operator>>(Spectrum s1, int shift)
        {
            var s3 = ObjectCopier.Clone(s1);
            if(shift == 0)
            {
                return s3;
            }

            // Content moves toward index 0 and zeros are appended. [a,b,c,d] >> 1 gives [b,c,d,0].
            if(shift > 0 && shift < s1.m_sData.Count)
            {
                s3.m_sData.RemoveRange(0, shift);
                s3.m_sData.AddRange(Enumerable.Repeat<double>(0.0, shift).ToList());
            }
            else if (shift < 0)
            {
                // Negating makes the count positive, so << takes its reversal branch and never
                // sends it back here.
                s3 = s3 << (-shift);
            }
            else
            {
                // A shift of at least Count leaves nothing to keep, so the result is all zeros at
                // the original length.
                s3.m_sData = Enumerable.Repeat<double>(0.0, s3.m_sData.Count).ToList();
            }

            return s3;
        }

        /// <summary>
        /// Shifts the returned spectrum and removes points that exceed the array bounds while filling in the spaces
        /// with zeroes. This method calls the right shift operation and configures the parameters to do a left shift
        /// </summary>
        /// <param name="s1">The spectrum to shift</param>
        /// <param name="shift">The number of points to shift by</param>
        /// <returns>A new shifted spectrum</returns>
        public static Spectrum operator <<(Spectrum s1, int shift)
        {
            var s3 = ObjectCopier.Clone(s1);
            if (shift == 0)
            {
                return s3;
            }

            // Reversing around >> mirrors the shift. For [a,b,c,d] << 1: reversed [d,c,b,a], >> 1
            // gives [c,b,a,0], reversed again [0,a,b,c].
            if (shift > 0)
            {
                s3.m_sData.Reverse();
                s3 >>= shift;
                s3.m_sData.Reverse();

            }
            else
            {
                s3 >>= (-shift);
            }

            return s3;
        }

        /// <summary>
        /// Keys are the column names used by Insert. The floats get one decimal with
        /// InvariantCulture, while the ints use the default ToString.
        /// </summary>
        public Dictionary<string, string> SpectrumDictionary()
        {
            Dictionary<string, string> mapNameToValue = new Dictionary<string, string>
            {
                { "power", m_nPower.ToString() },
                { "exposure", m_nIntegrationTime.ToString() },
                { "laser_t_set", m_fLaserTSet.ToString("0.0", CultureInfo.InvariantCulture) },
                { "laser_t", m_fLaserT.ToString("0.0", CultureInfo.InvariantCulture) },
                { "date", m_dtTimestamp.ToString("yyyy-MM-dd HH:mm:ss") },
                { "isbackground", m_bIsBackground ? "1" : "0" }
            };
            return mapNameToValue;
        }

        public string TableName => "results_spectrum";

        public string IDColumnName => "id";

        /// <summary>
        /// Adds seq_id to the column map, then wraps the helper's text as "INSERT INTO
        /// results_spectrum ...;". Add cannot collide, because SpectrumDictionary has no seq_id
        /// key.
        /// </summary>
        public string Insert(int nSequenceID)
        {
            var insertProps = SpectrumDictionary();
            insertProps.Add("seq_id", nSequenceID.ToString());

            return String.Format("INSERT INTO {0} {1};", this.TableName, MySQLHelpers.DictionaryToSQL(insertProps));
        }

        /// <summary>
        /// Being an explicit interface implementation, this can be called only through
        /// IDatabaseSerialization&lt;Spectrum&gt;.
        /// </summary>
        Spectrum IDatabaseSerialization<Spectrum>.Select(DataTable table)
        {
            var rows = table.Rows;
            Spectrum spectrum = new Spectrum();

            // An empty result gives null rather than a default spectrum, so callers must check for
            // null.
            if(rows == null || rows.Count == 0)
            {
                return null;
            }

            // Reads only the first row and only these columns. A field whose TryParse fails is set
            // to its default value (zero, false or DateTime.MinValue), and the data lists stay
            // empty.
            var row = table.Rows[0];
            float.TryParse(row["laser_t"].ToString(), out spectrum.m_fLaserT);
            int.TryParse(row["exposure"].ToString(), out spectrum.m_nIntegrationTime);
            int.TryParse(row["power"].ToString(), out spectrum.m_nPower);
            bool.TryParse(row["isbackground"].ToString(), out spectrum.m_bIsBackground);
            DateTime.TryParse(row["date"].ToString(), out spectrum.m_dtTimestamp);

            return spectrum;
        }
    }

    public static class SpectrumExtensions
    {
        /// <summary>
        /// Returns a new list of absolute values rather than a Spectrum.
        /// </summary>
        public static List<double> Abs(this Spectrum a)
        {
            return a.m_sData.Select(Math.Abs).ToList();
        }

        /// <summary>
        /// Uses LINQ Max, so an empty data list throws InvalidOperationException.
        /// </summary>
        public static double Max(this Spectrum a)
        {
            return a.m_sData.Max();
        }
    }


    /// <summary>
    /// Stores one point as a wn value and a d value. In XML the element text is "wn,d".
    /// </summary>
    [Serializable]
    public class SpectrumPoint : IXmlSerializable
    {
        public double wn;
        public double d;

        public SpectrumPoint()
        {
        }

        public SpectrumPoint(double wn1, double d1)
        {
            wn = wn1;
            d = d1;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Blank element text leaves both fields as they were. Any other text goes through Parse,
        /// which returns null unless the text splits into exactly two comma-separated parts.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            String strLine = reader.ReadElementContentAsString();

            if (String.IsNullOrWhiteSpace(strLine))
            {
                return;
            }

            SpectrumPoint sp = Parse(strLine);

            string[] strPoints = strLine.Split(',');
            wn = sp.wn;
            d = sp.d;
        }
         
        public void WriteXml(XmlWriter writer)   // WriteXml() method of IXmlSerializable interface
        {
            // Writes the pair as the element's text content, which is the same format ReadXml
            // reads back.
            writer.WriteString(this.ToString());
        }

        public override string ToString()
        {
            // InvariantCulture keeps '.' as the decimal separator, so the only comma is the one
            // between the two values, which Parse relies on.
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", wn, d);
        }

        /// <summary>
        /// Returns null unless there are exactly two parts. A part that fails to parse stays 0, so
        /// "1001.5,230" gives wn 1001.5 and d 230, while "1,2,3" gives null.
        /// </summary>
        public static SpectrumPoint Parse(string s)
        {
            SpectrumPoint sp = new SpectrumPoint();
            var strPoints = s.Split(',');
            if(strPoints.Length == 2)
            {
                double.TryParse(strPoints[0], NumberStyles.Float, CultureInfo.InvariantCulture, out sp.wn);
                double.TryParse(strPoints[1], NumberStyles.Float, CultureInfo.InvariantCulture, out sp.d);
            }
            else
            {
                sp = null;
            }

            return sp;
        }

    }
}
