using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Globalization;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// Base for quality filters. XmlInclude lists every derived type that can appear in a saved
    /// filter set; a new quality filter must be added here or the XML will not load.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [XmlInclude(typeof(MinimumSignalQualityFilter))]
    [XmlInclude(typeof(MaximumSignalQualityFilter))]
    [XmlInclude(typeof(HitQualityIndexQualityFilter))]
    [XmlInclude(typeof(HdpeCartridgeDetectionQualityFilter))]
    [XmlInclude(typeof(PolycarbonateCartridgeDetectionQualityFilter))]
    [XmlInclude(typeof(ErrorMessageQualityFilter))]
    [XmlInclude(typeof(ReferencePeaksDetectionFilter))]
    public class SpectralQualityFilter : SpectralFilter
    {
        //! Marker for checking the overall quality of sample
        [XmlIgnore]
        public bool m_bValid = true;

        #region Output Parameter Names
        //! Parameters are generally used to output thier own data as needed by the deriving filter. The following parameter is used by
        //  quality filters to store weightings of sample-measurement quality
        [XmlIgnore]
        public string Parameter_Out_Quality = "Quality";
        #endregion

        /// <summary>
        /// Filled in by each derived constructor and saved as ErrorMessage.
        /// </summary>
        protected string m_strErrorString = "";

        //! In general all quality filters are simply marking the overall sample, and are not important to create "deeper copies"
        [XmlIgnore]
        public override bool Display { get; set; }

        //! Serializers
        public virtual bool ShouldSerializeErrorMessage()
        {
            return true;
        }

        public string ErrorMessage
        {
            get { return m_strErrorString; }
            set { m_strErrorString = value; }
        }

        //! Utility Functions
        public double UpdateQuality(double d)
        {
            // Stays 1.0 when there is no earlier quality, so the return value is just d.
            double val = 1.0;   //! holder for existing quality, defaulted to max
            string sExistingQuality = Parameters[Parameter_Out_Quality];    //! check for existing
            string sUpdatedQuality = d.ToString("0.00000", CultureInfo.InvariantCulture);   //! Set to new value (if no existing)
            // Qualities from filters run earlier multiply together, for example an existing 0.80
            // times 0.75 gives 0.60000.
            if (sExistingQuality != null && double.TryParse(sExistingQuality, NumberStyles.Float, CultureInfo.InvariantCulture, out val))   //! If there is an existing quality, multiply them together
                sUpdatedQuality = (val * d).ToString("0.00000", CultureInfo.InvariantCulture);
            // Stored with five decimals in invariant culture so the next filter can parse it on
            // any locale.
            Parameters[Parameter_Out_Quality] = sUpdatedQuality;

            return (val * d);   //! return computed quality 
        }

        protected override bool Execute()
        {
            return m_bValid;
        }

        #region Constructors
        public SpectralQualityFilter()
        { }
        #endregion
    }
}
