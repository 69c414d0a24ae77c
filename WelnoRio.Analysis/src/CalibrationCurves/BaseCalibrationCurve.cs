/*
 * Provides the XML-serializable family of calibration curves that turn a scalar, a spectrum
 * sequence, a named parameter or a data list into one result. The variants are a straight line, a
 * polynomial, a parameter pass-through, a weighted sum and a delegation to a loaded MARS
 * structure. Each subclass constructor sets the shared m_strType tag, which the base exposes as
 * CurveType. The XmlInclude list lets the serializer read and write these subclasses through a
 * base reference. Several Calculate methods clamp negative results to zero.
 */
using System.Xml.Serialization;
using System;
using System.Linq;

using WelnoRio.Base;
using WelnoRio.DataStructures;
using WelnoRio.Helpers;


namespace WelnoRio.Analysis.CalibrationCurves
{
    [Serializable]
    [XmlInclude(typeof(MARSCalibrationCurve))]
    [XmlInclude(typeof(LinearCalibrationCurve))]
    [XmlInclude(typeof(PartialLeastSquaresCalibrationCurve))]
    [XmlInclude(typeof(PolynomialCalibrationCurve))]
    [XmlInclude(typeof(ParameterCalibrationCurve))]
    public abstract class BaseCalibrationCurve
    {
        /// <summary>
        /// ShouldSerializeCurveType returns false, so the tag is never written; after loading it is
        /// whatever the concrete constructor set.
        /// </summary>
        public string CurveType => m_strType;
        public bool ShouldSerializeCurveType() => false;
        protected string m_strType { get; set; } = "base";

        [XmlAttribute("Version")]
        public string Version { get; set; } = "0.0.0";

        public BaseCalibrationCurve() { }
        /// <summary>
        /// Throws unless overridden. MARSCalibrationCurve's LimitOfDetection(Sequence) is a
        /// separate overload, so calling this one on a MARS curve still throws.
        /// </summary>
        public virtual double LimitOfDetection(double stdevs) => throw new NotImplementedException();
    }




    [Serializable]
    public class LinearCalibrationCurve : BaseCalibrationCurve, ISequenceCalibrationCurve, IScalarCalibrationCurve
    {
        public double Slope
        {
            get => m_dSlope;
            set => m_dSlope = value;
        }

        public double Intercept
        {
            get => m_dIntercept;
            set => m_dIntercept = value;
        }

        public double Wavenumber
        {
            get => m_dWavenumber;
            set => m_dWavenumber = value;
        }

        protected double m_dSlope = 1.0;
        protected double m_dIntercept = 0.0;
        /// <summary>
        /// A NaN wavenumber makes the spectrum overload skip sampling.
        /// </summary>
        protected double m_dWavenumber = 1000.0;

        public LinearCalibrationCurve() 
            : base()
        {
            m_strType = "linear";
            m_dSlope = 1.0;
            m_dIntercept = 0.0;
        }

        /// <summary>
        /// Applies y = slope * x + intercept and clamps at zero: slope 2, intercept -5 and x = 1
        /// give -3, returned as 0.
        /// </summary>
        public virtual double Calculate(double dValue)
        {
            double y = dValue * m_dSlope + m_dIntercept;
            return y >= 0 ? y : 0;
        }

        /// <summary>
        /// Reads seq at seven wavenumbers from m_dWavenumber - 3 to + 3 (997 to 1003 for the
        /// default), maps each through the line and keeps the largest. With a NaN wavenumber y
        /// stays NaN, and NaN &gt;= 0 is false, so 0 is returned.
        /// </summary>
        public virtual double Calculate(Sequence seq)
        {
            double y = double.NaN;
            if (!double.IsNaN(m_dWavenumber))
            {
                System.Collections.Generic.List<double> nValue = new System.Collections.Generic.List<double>();
                for (int i = -3; i <= 3; i++)
                    nValue.Add(Calculate(seq[m_dWavenumber + i]));
                y = nValue.Max();
            }
            return y >= 0 ? y : 0;
        }



        /// <summary>
        /// The standard deviation goes through the same line, so the intercept and the zero clamp
        /// both apply.
        /// </summary>
        public override double LimitOfDetection(double stdev)
        {
            return Calculate(stdev);
        }
    }



    [Serializable]
    public class ParameterCalibrationCurve : BaseCalibrationCurve, IParameterCalibrationCurve
    {
        /// <summary>
        /// Name of the ParameterSet entry that Calculate reads.
        /// </summary>
        public string Parameter_In_Value = "CalibrationCurveResult";

        /// <summary>
        /// The only constructor is parameterless and sets no tag, so CurveType stays "base" for
        /// this class.
        /// </summary>
        ParameterCalibrationCurve() { }

        public double Calculate(ParameterSet ps)
        {
            // A null or empty entry gives NaN before any parsing.
            string value = ps[Parameter_In_Value];
            if (string.IsNullOrEmpty(value)) return double.NaN;

            double dValue = 0;
            // Parsed with the invariant culture's number format. Missing or unparsable input gives
            // NaN, and values are not clamped.
            if (!double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dValue)) return double.NaN;
            return dValue;
        }    
    }



    [Serializable]
    public class PartialLeastSquaresCalibrationCurve : BaseCalibrationCurve
    {
        public WelnoRio.DataStructures.PartialLeastSquaresVector m_pVector;
        private PartialLeastSquaresCalibrationCurve() { }

        public PartialLeastSquaresCalibrationCurve(string strFilename)
            : base()
        {
            m_strType = "PLS";
            m_pVector = new WelnoRio.DataStructures.PartialLeastSquaresVector();
            m_pVector.Load(strFilename);
        }

        /// <summary>
        /// A length mismatch returns -1.0, which a clamped result can never equal. For example,
        /// data [1, 2] and weights [0.5, -1] sum to -1.5, which is returned as 0.
        /// </summary>
        public double Calculate(System.Collections.Generic.List<double> nData)
        {
            double dY = 0.0;
            if (nData.Count() != m_pVector.m_data.Count())
                return -1.0;
            for (int i = 0; i < nData.Count(); i++)
            {
                dY += nData[i] * m_pVector.m_data[i];
            }
            return dY >= 0 ? dY : 0;
        }
    }



    [Serializable]
    public class PolynomialCalibrationCurve : BaseCalibrationCurve, IScalarCalibrationCurve, IParameterCalibrationCurve
    {
        public string Parameter_In_Input {
            get => m_strParameterName;
            set => m_strParameterName = value;
        }

        /// <summary>
        /// Each set allocates a fresh zeroed array of value + 1 coefficients and drops the old
        /// ones. The order is not serialized; it is rebuilt from the Coefficients string.
        /// </summary>
        public int Order
        {
            get => m_nOrder;
            set
            {
                m_nOrder = value;
                m_dCoefficients = new double[value + 1];
            }
        }
        public bool ShouldSerializeOrder() { return false; }

        /// <summary>
        /// Entry i multiplies val to the power i, lowest power first.
        /// </summary>
        protected double[] m_dCoefficients;
        protected int m_nOrder;

        protected string m_strParameterName = "CalibrationCurveInput";

        public PolynomialCalibrationCurve()
            : base()
        {
            m_strType = "polynomial";
        }

        /// <summary>
        /// For coefficients "1,0,-2", val 0.5 gives 1 - 0.5 = 0.5, and val 2 gives 1 - 8 = -7,
        /// which is clamped to 0.
        /// </summary>
        public virtual double Calculate(double val)
        {
            double dValue = m_dCoefficients[0];
            for (int i = 1; i <= Order; i++)
                dValue += m_dCoefficients[i] * Math.Pow(val, i);
            return dValue >= 0 ? dValue : 0;
        }

        /// <summary>
        /// Reads the entry named by Parameter_In_Input and parses it with the invariant culture. A
        /// missing or unparsable input gives NaN rather than a clamped value.
        /// </summary>
        public virtual double Calculate(ParameterSet ps)
        {
            string input = ps[m_strParameterName];

            if (string.IsNullOrEmpty(input)) return double.NaN;
            double dValue;
            if (!double.TryParse(input, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dValue)) return double.NaN;

            return Calculate(dValue);
        }

        /// <summary>
        /// Uses invariant-culture, comma-separated text. The getter trims the trailing comma. The
        /// setter goes through Order so the array is resized first; "1.5,0,2" gives order 2, and
        /// any word TryParse rejects leaves that coefficient 0.
        /// </summary>
        public string Coefficients
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (double dValue in m_dCoefficients)
                {
                    string word = dValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    sb.Append(word + ",");
                }

                sb.Remove(sb.Length - 1, 1);
                return sb.ToString();
            }
            set
            {
                string[] words = value.Split(',');
                Order = words.Length - 1;
                for (int i = 0; i <= Order; i++)
                    double.TryParse(words[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out m_dCoefficients[i]);
            }
        }
    }



    [Serializable]
    public class MARSCalibrationCurve : BaseCalibrationCurve, ISequenceCalibrationCurve
    {
        /// <summary>
        /// Serialized under the element name CalibrationCurveData.
        /// </summary>
        [XmlElement("CalibrationCurveData")]
        public MARSDataStructure m_marsData;

        public MARSCalibrationCurve() : base()
        {
            m_strType = "MARS";
        }

        public MARSCalibrationCurve(string strFilename) : base()
        {
            m_strType = "MARS";
            m_marsData = new MARSDataStructure(strFilename);
        }

        public override string ToString()
        {
            return "MARSCalibrationCurve " + this.Version;
        }
        /// <summary>
        /// Like GetWavenumberList and GetIndividualValues, it throws if no MARS structure was
        /// loaded and otherwise delegates to it.
        /// </summary>
        public virtual double Calculate(Sequence seq)
        {
            if (m_marsData == null)
                throw new ArgumentNullException("No data structure for multivariate analysis");

            return m_marsData.Calculate(seq);
        }

        public System.Collections.Generic.List<double> GetWavenumberList()
        {
            if (m_marsData == null)
                throw new ArgumentNullException("No data structure for multivariate analysis");

            return m_marsData.GetWavenumberList();
        }

        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<double, double>> GetIndividualValues(Sequence seq)
        {
            if (m_marsData == null)
                throw new ArgumentNullException("No data structure for multivariate analysis");

            return m_marsData.GetIndividualValues(seq);
        }

        public double LimitOfDetection(Sequence seq)
        {
            // The result is discarded; the call only triggers the missing-structure exception
            // before m_marsData is used.
            GetWavenumberList();
            double dValue = 0;
            // Only elements with exactly one entry count; each adds (coefficient * deviation)².
            // Coefficients 2 and 3 with deviations 0.1 and 0.2 give 0.04 + 0.36, and the square
            // root is about 0.632.
            foreach (MarsElementArray element in m_marsData.m_arrayElementArray)
            {
                if (element.m_arrayElements.Count == 1)
                {//Hockey Sticks only present one value
                    double wn = element.m_arrayElements[0].Wavenumber;
                    double dev = Deviation(seq, wn);

                    dValue += element.m_nCoefficient * dev * element.m_nCoefficient * dev;
                }
            }


            return Math.Sqrt(dValue);
        }

        /// <summary>
        /// Collects the value at wn from each of the seq.Count entries and returns their Stdev.
        /// </summary>
        public double Deviation(Sequence seq, double wn)
        {
            System.Collections.Generic.List<double> values = new System.Collections.Generic.List<double>();
            for (int i = 0; i < seq.Count; i++)
                values.Add(seq[wn, i]);

            return values.Stdev();
        }


    }






}
