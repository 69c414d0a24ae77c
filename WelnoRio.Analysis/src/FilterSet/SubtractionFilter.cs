/*
 * Abstract base for subtraction filters, with no members of its own. Its XmlInclude list lets
 * XmlSerializer write and read the derived types where a SubtractionFilter is declared.
 */
using WelnoRio.Base;
using System;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.FilterSet
{
	/// <summary>
	/// Abstract parent class that defines a generic SubtractionFilter.
	/// </summary>
    [Serializable]
    [XmlInclude(typeof(SpectrumSubtractionFilter))]
    [XmlInclude(typeof(BackgroundSubtractionFilter))]
    [XmlInclude(typeof(MinimizedSpectrumSubtractionSpectralFilter))]
    [XmlInclude(typeof(PiecewiseLinearBackgroundSubtractionFilter))]
    [XmlInclude(typeof(InterpolatedCurveBackgroundSubtractionFilter))]
	public abstract class SubtractionFilter : SpectralFilter
	{
        #region Constructors

        /// <summary>
        /// Protected, so only derived types can create instances.
        /// </summary>
        protected SubtractionFilter()
        {
        }

        #endregion

    }
}
