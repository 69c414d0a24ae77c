using System.Linq;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.Calibration
{
    /// <summary>
    /// A calibration standard as created by the spectrometer calibrator.
    /// </summary>
    [XmlInclude(typeof(PolystyreneFourPoint))]
    [XmlInclude(typeof(TolueneAcetonitrile))]
    [XmlInclude(typeof(PhenylboronicAcid))]
    [XmlInclude(typeof(PolystyreneEightPoint))]
    [XmlInclude(typeof(Cyclohexane))]
    [System.Serializable]
    public abstract class CalibrationStandard
    {
        /// <summary>
        /// Name of the calibrator suitable for dispaly
        /// </summary>
        [XmlIgnore]
        public string Name { get; set; }
        /// <summary>
        /// Fudge factor to allow matching between a measured spectrum and a calibration standard
        /// </summary>
        [XmlIgnore]
        public double RequiredMinimumHitQualityIndex { get; set; }
        /// <summary>
        /// Number of points in the calibration standard
        /// </summary>
        [XmlIgnore]
        public int NumberOfPoints
        {
            get
            {
                // A null peak array counts as zero points.
                return m_dblCalibrationPeakLocations?.Count() ?? 0;
            }
        }
        /// <summary>
        /// ALlowed calibration fudge factor.  If the calibration results in a position error larger than the specified
        /// fudge factor, the unit should not be shipped.
        /// </summary>
        [XmlIgnore]
        public double MaximumAllowedCalibrationError { get; set; }
        /// <summary>
        /// The list of calibrator peak locations in wavenumbers
        /// </summary>
        [XmlIgnore]
        public double[] m_dblCalibrationPeakLocations;
        /// <summary>
        /// Computed peak widths for the individual peaks in the calibration standard.
        /// </summary>
        [XmlIgnore]
        public int[] m_nPeakWidths;
        /// <summary>
        /// The spectrometer XML for the acquired reference file.
        /// </summary>
        [XmlIgnore]
        public string m_xmlReferenceSpectrum;
        /// <summary>
        /// Suggested rolling baseline measurement time
        /// </summary>
        [XmlIgnore]
        public int SuggestedIntegrationTime { get; set; } = 1000;

        /// <summary>
        /// Return the name when listing out calibration standards in the calibrator.
        /// </summary>
        /// <returns>Name of the standard</returns>
        public override string ToString()
        {
            // May return null if Name was never set.
            return this.Name;
        }
    }
}
