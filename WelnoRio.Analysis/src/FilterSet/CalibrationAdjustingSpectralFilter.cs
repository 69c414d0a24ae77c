/*
 * Converts each axis value of a copy of the input sequence through a mapping that a subclass
 * supplies. First it makes sure a hardware calibration exists and has been calibrated. Execute
 * copies input to output and builds a polystyrene four-point calibration only when none is set. It
 * feeds that calibration from the named run parameter, or from the sequence's calibration peaks,
 * then calls Calibrate. Each entry of output.m_nWavenumbers then goes through Calculate, and
 * spectral values are left untouched.
 */
using System;
using System.Xml.Serialization;

using WelnoRio.Base;
using WelnoRio.Analysis.Calibration;

namespace WelnoRio.Analysis.FilterSet
{
    [XmlInclude(typeof(PixelsToWavenumberSpectralFilter))]
    [XmlInclude(typeof(WavenumberToPixelsSpectralFilter))]
    [Serializable]
    public abstract class CalibrationAdjustingSpectralFilter : WavenumberAdjustingSpectralFilter
    {
        public HardwareCalibration Calibration { get; set; }

        [XmlAttribute]
        public string Parameter_In_Calibration { get; set; } = "SpectrometerCalibration";

        public CalibrationAdjustingSpectralFilter()
        {
        }

        public CalibrationAdjustingSpectralFilter(Sequence seq)
        {
            input = seq.DeepCopy();
        }
        /// <summary>
        /// Maps one axis value. It is called once per axis entry after Calibrate has run, so
        /// implementations can rely on Calibration being set and calibrated.
        /// </summary>
        protected abstract double Calculate(double d);

        protected override bool Execute()
        {
            if (input == null)
            {
                return false;
            }
            output = input.DeepCopy();

            // The calibration is built only when Calibration is null. Later runs reuse it, so
            // changes to the parameter or to m_strCalPeaks are ignored until Calibration is set
            // back to null.
            if (Calibration == null)
            {
                Calibration = new HardwareCalibration(new PolystyreneFourPoint());
                if (!string.IsNullOrEmpty(Parameter_In_Calibration) && !string.IsNullOrEmpty(Parameters[Parameter_In_Calibration]))
                {
                    // Try Parameter_In_Calibration otherwise use the sequence m_strCalPeaks
                    Calibration.Calibration = Parameters[Parameter_In_Calibration];
                }
                else
                {
                    Calibration.Calibration = input.m_strCalPeaks;
                }
            }
            // Calibrate runs on every Execute, also for a Calibration that was assigned from
            // outside.
            Calibration.Calibrate();

            for (int i = 0; i < output.m_nWavenumbers.Count; i++)
            {
                output.m_nWavenumbers[i] = Calculate(output.m_nWavenumbers[i]);
            }
            return true;
        }
    }
}
