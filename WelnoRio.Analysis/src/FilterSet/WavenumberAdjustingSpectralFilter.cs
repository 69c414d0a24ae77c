/*
 * Base class for filters that change wavenumbers. Its own Execute does nothing and returns true,
 * so a plain instance outputs the deep copy of input that Process makes.
 */
using System;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.FilterSet
{
	/// <summary>
	/// Summary description for WavenumberAdjustingSpectralFilter.
	/// </summary>
    [Serializable]
    [XmlInclude(typeof(NormalizeWavenumbersSpectralFilter))]
    [XmlInclude(typeof(TemperatureCorrectionSpectralFilter))]
    [XmlInclude(typeof(ShiftSpectrumSpectralFilter))]
    [XmlInclude(typeof(CalibrationAdjustingSpectralFilter))]
    public class WavenumberAdjustingSpectralFilter: SpectralFilter
    {
        protected override bool Execute()
        {
            return true;
        }
    }
}
