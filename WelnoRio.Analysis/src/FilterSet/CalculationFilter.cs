/*
 * Abstract base for filters that add computed values to the parameter set. Its default Execute
 * passes a deep copy of the input through unchanged. The XmlInclude list lets XML serialization
 * recognise the listed subclasses wherever a CalculationFilter is read or written.
 */
using System;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// Base class of the filters that add computed values to the parameter set.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(NanoparticlePropertiesCalculationFilter))]
    [XmlInclude(typeof(MaximumIntensityWavenumberCalculationFilter))]
    [XmlInclude(typeof(ArithmeticCalculationFilter))]
    [XmlInclude(typeof(ConstantCalculationFilter))]
    [XmlInclude(typeof(PushWavenumberCalculationFilter))]
    [XmlInclude(typeof(StoreSequenceCalculationFilter))]
    [XmlInclude(typeof(RestoreSequenceCalculationFilter))]
    [XmlInclude(typeof(PolynomialCalibrationCurveCalculationFilter))]
    [XmlInclude(typeof(MarsCalibrationCurveCalculationFilter))]
    public abstract class CalculationFilter : SpectralFilter
    {
        /// <summary>
        /// Under the XmlSerializer ShouldSerialize naming pattern, returning false keeps the
        /// Display member out of serialized calculation filters; subclasses may override this.
        /// </summary>
        public virtual bool ShouldSerializeDisplay()
        {
            return false;
        }

        protected override bool Execute()
        {
            output = input.DeepCopy();
            return true;
        }

        protected CalculationFilter() { }
    }
}
