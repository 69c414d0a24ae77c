using System;
using System.Linq;
using System.Xml.Serialization;
using WelnoRio.DataStructures;

namespace WelnoRio.Analysis.Fitting
{
    /// <summary>
    /// One term of a fit model: a function of x with parameters, of which those flagged in
    /// ParameterFitFlags (all when unset) are adjusted by NonlinearFits.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(Gaussian))]
    [XmlInclude(typeof(Voigt))]
    [XmlInclude(typeof(Linear))]
    public abstract class PeakFitType
    {
        protected double[] m_dblParameters;

        protected PeakFitType(int nParameters)
        {
            m_dblParameters = new double[nParameters];
        }

        /// <summary>
        /// Names the term's entries in GetParameters; the type name when unset.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Whether the term takes part in a PeakReplaceSpectralFilter's replacement.
        /// </summary>
        [XmlAttribute]
        public bool Replace { get; set; }

        [XmlAttribute("Parameters")]
        public double[] Values
        {
            get { return m_dblParameters; }
            set { m_dblParameters = value; }
        }

        [XmlIgnore]
        public bool[] ParameterFitFlags { get; set; }

        [XmlIgnore]
        public int ParameterCount
        {
            get { return m_dblParameters.Length; }
        }

        protected abstract string[] ParameterNames { get; }

        /// <summary>
        /// Index of the center among the parameters; -1 for a term without one.
        /// </summary>
        protected virtual int CenterIndex
        {
            get { return -1; }
        }

        [XmlIgnore]
        public double _Center
        {
            get { return CenterIndex < 0 ? double.NaN : m_dblParameters[CenterIndex]; }
            set { if (CenterIndex >= 0) m_dblParameters[CenterIndex] = value; }
        }

        /// <summary>
        /// The term's value at x.
        /// </summary>
        [XmlIgnore]
        public double this[double x]
        {
            get { return Evaluate(x, m_dblParameters); }
        }

        public abstract double Evaluate(double x, double[] a);

        /// <summary>
        /// The integral over x; zero for a term that is not a peak.
        /// </summary>
        public virtual double Area()
        {
            return 0.0;
        }

        public bool IsFitted(int n)
        {
            return ParameterFitFlags == null || n >= ParameterFitFlags.Length || ParameterFitFlags[n];
        }

        public void CopyTo(ref double[] a)
        {
            Array.Copy(m_dblParameters, a, Math.Min(a.Length, m_dblParameters.Length));
        }

        public ParameterSet GetParameters()
        {
            var ps = new ParameterSet();
            string strName = Name ?? GetType().Name;
            for (int i = 0; i < m_dblParameters.Length; i++)
            {
                ps.Add(new Parameter(strName + "." + ParameterNames[i], m_dblParameters[i].ToString("0.00000", System.Globalization.CultureInfo.InvariantCulture)));
            }
            return ps;
        }
    }

    /// <summary>
    /// Height * exp(-(x - Center)^2 / (2 Width^2)): Width is the standard deviation.
    /// </summary>
    [Serializable]
    public class Gaussian : PeakFitType
    {
        public Gaussian() : base(3)
        {
        }

        public Gaussian(double dblHeight, double dblWidth, double dblCenter) : this()
        {
            _Height = dblHeight;
            _Width = dblWidth;
            _Center = dblCenter;
        }

        protected override string[] ParameterNames
        {
            get { return new[] { "Height", "Width", "Center" }; }
        }

        protected override int CenterIndex
        {
            get { return 2; }
        }

        [XmlIgnore]
        public double _Height
        {
            get { return m_dblParameters[0]; }
            set { m_dblParameters[0] = value; }
        }

        [XmlIgnore]
        public double _Width
        {
            get { return m_dblParameters[1]; }
            set { m_dblParameters[1] = value; }
        }

        public override double Evaluate(double x, double[] a)
        {
            double dx = (x - a[2]) / a[1];
            return a[0] * Math.Exp(-0.5 * dx * dx);
        }

        public override double Area()
        {
            return _Height * Math.Abs(_Width) * Math.Sqrt(2.0 * Math.PI);
        }
    }

    /// <summary>
    /// Pseudo-Voigt: Height * (Eta * Lorentzian + (1 - Eta) * Gaussian), both of full width at
    /// half maximum Width.
    /// </summary>
    [Serializable]
    public class Voigt : PeakFitType
    {
        public Voigt() : base(4)
        {
        }

        public Voigt(double dblHeight, double dblCenter, double dblWidth) : this()
        {
            m_dblParameters[0] = dblHeight;
            m_dblParameters[1] = dblCenter;
            m_dblParameters[2] = dblWidth;
            m_dblParameters[3] = 0.5;
        }

        protected override string[] ParameterNames
        {
            get { return new[] { "Height", "Center", "Width", "Eta" }; }
        }

        protected override int CenterIndex
        {
            get { return 1; }
        }

        public override double Evaluate(double x, double[] a)
        {
            double dx = 2.0 * (x - a[1]) / a[2];
            return a[0] * (a[3] / (1.0 + dx * dx) + (1.0 - a[3]) * Math.Exp(-Math.Log(2.0) * dx * dx));
        }

        public override double Area()
        {
            double dblHalfWidth = Math.Abs(m_dblParameters[2]) / 2.0;
            double dblEta = m_dblParameters[3];
            return m_dblParameters[0] * dblHalfWidth * (dblEta * Math.PI + (1.0 - dblEta) * Math.Sqrt(Math.PI / Math.Log(2.0)));
        }
    }

    /// <summary>
    /// Slope * x + Intercept.
    /// </summary>
    [Serializable]
    public class Linear : PeakFitType
    {
        public Linear() : base(2)
        {
        }

        public Linear(double dblSlope, double dblIntercept) : this()
        {
            m_dblParameters[0] = dblSlope;
            m_dblParameters[1] = dblIntercept;
        }

        /// <summary>
        /// The line through (x1, y1) and (x2, y2).
        /// </summary>
        public Linear(double x1, double y1, double x2, double y2)
            : this((y2 - y1) / (x2 - x1), y1 - x1 * (y2 - y1) / (x2 - x1))
        {
        }

        protected override string[] ParameterNames
        {
            get { return new[] { "Slope", "Intercept" }; }
        }

        public override double Evaluate(double x, double[] a)
        {
            return a[0] * x + a[1];
        }
    }
}
