/*
 * Plays back a saved sequence of spectra as if they came from an instrument. SetupDataCollection
 * takes a file from a dialog or a path, deserializes it into m_seq and takes its wavenumbers as
 * the x values. TakeData then serves the sequence's spectra one by one through ProcessDataArray,
 * looping back to the first after the last, or the stored background when the shutter flag is
 * false. m_nCurrentSpectrum is the shared cursor, and only shutter-open reads advance it.
 * Calibration checks always pass and autoscaling always yields 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using WelnoRio.Base;
using WelnoRio.Helpers;

namespace WelnoRio.Spectrometers
{
    [Serializable]
    public class FileSpectrometer : Spectrometer, IFileSpectrometer
    {
        /// <summary>
        /// Loaded sequence; null until SetupDataCollection runs, and an empty Sequence after a
        /// cancelled dialog or a failed load.
        /// </summary>
        private Sequence m_seq;
        /// <summary>
        /// Index of the next spectrum in m_seq to serve; TakeData resets it to 0 once it passes the
        /// last index.
        /// </summary>
        private int m_nCurrentSpectrum = 0;

        [XmlIgnore]
        public override List<double> Wavenumbers
        {
            // Returns the base x values, which SetupDataCollection and ProcessDataArray refresh
            // from the loaded sequence.
            get { return m_dblXValues; }
            set { throw new NotImplementedException(); }
        }

        public FileSpectrometer()
        {
            // Fixed points used only until a read; ProcessDataArray replaces them with the
            // sequence's own points on every read.
            m_calibration.m_dblCalibrationPoints = new double[] { 881, 989, 1131, 1188 };

            Calibrate();

            // Marked initialized at construction, since no device has to be opened.
            _bInitialized = true;
        }

        public override bool Initialize()
        {
            _bInitialized = true;
            return _bInitialized;
        }

        protected override string ParseSerialNumber()
        {
            return "FILE";
        }

        public override bool SetupDataCollection(int nIntTime)
        {
            bool bRet = false;
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = BaseResources.WelnoRioXMLFileFilter;

                // Stored before the dialog is shown, so it is kept even when the user cancels.
                this.IntegrationTime = nIntTime;

                // On a cancelled dialog an empty sequence is set and false is returned; TakeData
                // will then return false.
                if (dlg.ShowDialog() == DialogResult.OK)
                    bRet = SetupDataCollection(dlg.FileName);
                else
                    m_seq = new Sequence();
            }
            return bRet;
        }

        public bool SetupDataCollection(String strFilename)
        {
            // A null result leaves an empty sequence in place, so TakeData returns false instead
            // of failing on null.
            m_seq = Sequence.Deserialize(strFilename);
            if (m_seq == null)
            {
                m_seq = new Sequence();
                return false;
            }

            m_dblXValues = m_seq.m_nWavenumbers.Clone();
            // Pixel length follows the file, e.g. a file with 1000 wavenumbers gives
            // m_nPixelLength 1000.
            m_nPixelLength = Wavenumbers.Count;
            return true;
        }

        public override bool TakeData(bool bShutterOpen = true)
        {
            // A background read (bShutterOpen false) needs only wavenumbers, not any stored
            // spectra.
            if (m_seq == null || (bShutterOpen && m_seq.m_spectraData.Count == 0) || !m_seq.m_nWavenumbers.Any())
                return false;

            // Wraps the cursor: with 3 spectra, after indexes 0, 1, 2 the cursor is 3 and resets
            // to 0.
            if (m_nCurrentSpectrum > m_seq.m_spectraData.Count - 1)
                m_nCurrentSpectrum = 0;

            // The empty array is never read, because ProcessDataArray takes its values from m_seq.
            ProcessDataArray(bShutterOpen, new UInt16[] { });

            if (bShutterOpen)
                m_nCurrentSpectrum++;

            return true;
        }

        protected override void ProcessDataArray(bool bShutterOpen, ushort[] data)
        {
            if (bShutterOpen)
                m_spectraData = m_seq.m_spectraData[m_nCurrentSpectrum].DeepCopy();
            else
                m_spectraBackground = m_seq.m_spectraBackground.DeepCopy();

            // Every read reapplies the sequence's calibration points, its first and last
            // wavenumbers (truncated to int) and its x values.
            m_calibration.m_dblCalibrationPoints = m_seq.m_dblCalibrationPoints;
            this.WavenumberStart = (int)m_seq.m_nWavenumbers.First();
            this.WavenumberEnd = (int)m_seq.m_nWavenumbers.Last();
            m_dblXValues = m_seq.m_nWavenumbers.Clone();
        }

        public override bool CalibrationSuggested(int nDays = 60)
        {
            return false;
        }

        public override bool IsCalibrationValid()
        {
            return true;
        }

        public override Task<int> AutoscaleIntegrationTime(int nIntTime)
        {
            return Task.Factory.StartNew<int>(() =>
            {
                return 100;
            });
        }
    }
}
