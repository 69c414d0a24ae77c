using System;
using System.Linq;
using System.Xml.Serialization;
using WelnoRio.Base;
using WelnoRio.DataStructures;
using WelnoRio.Analysis.LibraryAnalysis;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// Compares input with ComparisonSpectrum by hit quality index; a lower HQI means a closer
    /// match.
    /// </summary>
    [Serializable]
    public class HitQualityIndexQualityFilter : SpectralQualityFilter 
    {
        #region Parameter Additions
        public CompressedSpectrum ComparisonSpectrum
        { get; set; }

        public double CutLevel
        { get; set; }

        //! Flag whether we want to interpolate the spectra to compute the HQI, or allow wide jumps in wavenumbers
        [XmlAttribute] //for parameter storage
        public bool Interpolate
        { get; set; }

        public string Parameter_In_SpectrumName
        { get; set; }

        public string Parameter_In_CutLevel
        { get; set; } = "HQICutLevel";

        public string Parameter_Out_HQIResult
        { get; set; } = "HQI";
        #endregion

        public HitQualityIndexQualityFilter()
        {
            m_strErrorString = "Unknown spectrum";
        }

        public HitQualityIndexQualityFilter(CompressedSpectrum comparison)
        {
            m_strErrorString = "Unknown spectrum";

            ComparisonSpectrum = comparison;
        }

        public HitQualityIndexQualityFilter(Sequence seq, Sequence comparison)
        {
            m_strErrorString = "Unknown spectrum";

            input = seq.DeepCopy();
            ComparisonSpectrum = new CompressedSpectrum(comparison);
        }
        
        protected override bool Execute()
        {
            m_bValid = true;

            // A spectrum held in Parameters under Parameter_In_SpectrumName overrides the one set
            // in the constructor.
            if (!string.IsNullOrEmpty(Parameter_In_SpectrumName) && Parameters[Parameter_In_SpectrumName] != null)  //! Get the comparison spectrum from Parameters
                ComparisonSpectrum = CompressedSpectrum.FromXml(Parameters[Parameter_In_SpectrumName]);
            if (ComparisonSpectrum == null) //! needs the comparison spectrum
                return false;

            //! sets HQI cut value based on static or dynamic parameters

            double nCutLevel;
            // A cut level in Parameters replaces CutLevel. It is parsed with the current culture,
            // unlike the invariant parsing used elsewhere.
            if (!string.IsNullOrEmpty(Parameter_In_CutLevel) && Parameters[Parameter_In_CutLevel] != null && double.TryParse(Parameters[Parameter_In_CutLevel], out nCutLevel))
                CutLevel = nCutLevel;

            // Takes the wavenumber range for the non-interpolated HQI from the first and last
            // points of the comparison spectrum; the values are cut to int.
            double nWavenumberStart = ComparisonSpectrum.Data.First().wn; //! Getting range from the comparison
            double nWavenumberEnd = ComparisonSpectrum.Data.Last().wn;

            double nHQI = Interpolate ? HitQualityIndex.HQI(ComparisonSpectrum.GetSequence(), input) : HitQualityIndex.HQI(ComparisonSpectrum.GetSequence(), input, (int)nWavenumberStart, (int)nWavenumberEnd, null, false);
            // Written before the pass/fail test so callers such as the cartridge filter can read
            // the raw HQI.
            Parameters.Add(new Parameter(Parameter_Out_HQIResult, nHQI.ToString("0.00000")));

            UpdateQuality(nHQI);

            // Passes when HQI is at or below CutLevel; CutLevel defaults to 0 unless set.
            m_bValid = (nHQI <= CutLevel);

            return m_bValid;    // outputs t/f, not quality
        }

        public override string ToPrintableString()
        {
            return "HitQualityIndexQualityFilter => " + Parameter_Out_HQIResult; //! this returns the parameter holding the hqi valuea vs the cutlevel for easier reporting
        }
    }
}
