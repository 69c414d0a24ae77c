/*
 * Base class for spectrometers, holding the pixel window, the wavenumber calibration, the latest
 * data and background spectra, and the integration time and power settings. Most hardware members
 * here are empty or placeholder virtuals that derived types override. Typical use is Initialize
 * (which runs Calibrate to set the pixel window and wavenumber axis), then SetupDataCollection,
 * then RunSpectrometer or one of its Task wrappers, which take a background and a spectrum and
 * notify subscribed observers. Results are copied into Sequence objects, and
 * AutoscaleIntegrationTime repeats runs to tune the integration time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Xml.Serialization;
using WelnoRio.Base;
using WelnoRio.DataStructures;
using WelnoRio.Helpers;
using BaseSpectrum = WelnoRio.Base.Spectrum;



namespace WelnoRio.Spectrometers
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read the listed derived types through a Spectrometer
    /// reference; members marked XmlIgnore are left out of that XML.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(Spectrometer))]
    [XmlInclude(typeof(FileSpectrometer))]
    [XmlInclude(typeof(SerialSpectrometer))]
    [XmlInclude(typeof(Hamamatsu_C13560))]
    public class Spectrometer : IEquatable<Spectrometer>, IObservable<Spectrometer>
    {
        [field: NonSerialized]
        [XmlIgnore]
        public virtual Manufacturer Manufacturer { get; protected set; }

        [XmlIgnore]
        protected virtual UsbDeviceProperties DefinedUsbDeviceProperties { get; set; }

        /// <summary>
        /// One logger shared by every instance, named after the declaring type.
        /// </summary>
        static private readonly log4net.ILog log =
    log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [field: NonSerialized]
        [XmlIgnore] public virtual double TemperatureCoefficient  { get; private set; }
        [field: NonSerialized]
        [XmlIgnore] public virtual double ExcitationWavelength { get; private set;} = 785.0;
        [XmlIgnore] public virtual int HardwarePixelCount { get => 2048; }
        [XmlIgnore] public virtual int MaximumDetectorValue { get => 58000; }
        [field: NonSerialized]
        [XmlIgnore] public virtual int WavenumberStart { get; protected set; } = 300;
        [field: NonSerialized]
        [XmlIgnore] public virtual int WavenumberEnd { get; protected set; } = 2000;
        [field: NonSerialized]
        [XmlIgnore] public virtual int MaxIntegrationTime { get; protected set; } = 30000;
        [field: NonSerialized]
        [XmlIgnore] public virtual int MinIntegrationTime { get; protected set; } = 10;
        [XmlIgnore] public virtual double RelativePower { get => 1.0; }
        /// <summary>
        /// Left at the default DateTime until set, which makes CalibrationSuggested return true.
        /// </summary>
        private DateTime m_dtCalibrationTime = new DateTime();
        /// <summary>
        /// Hardware calibration whose points are exposed through the Calibration string property
        /// and which maps between pixels and wavenumbers.
        /// </summary>
        [XmlIgnore] public Analysis.Calibration.HardwareCalibration m_calibration = new Analysis.Calibration.HardwareCalibration(new Analysis.Calibration.PolystyreneFourPoint());

        /// <summary>
        /// Per-calibration-type arrays keyed by Type; m_dblCalibrationPixelSpacing reads the entry
        /// for the current CalibrationType.
        /// </summary>
        [XmlIgnore] public Dictionary<Type, double[]> CalibrationStorage = new Dictionary<Type, double[]>();

        // Spectrometer output information
        public Spectrometer()
        {
            // With AutoReset off, the inactivity timer fires only once, 30 minutes after
            // construction, and calls Sleep on a thread-pool thread.
            m_timerInactive.AutoReset = false;
            m_timerInactive.Elapsed += OnInactivity;
            m_timerInactive.Start();

            // Sizes the point array to the calibration's Points count, so DeepCopy and the
            // Calibration setter see an array of that length.
            if (m_calibration != null)
                m_calibration.m_dblCalibrationPoints = new double[m_calibration.Points];
            else
                m_calibration.m_dblCalibrationPoints = new double[4];
        }


        // Settable parameters
        public string Calibration
        {
            get
            {
                // Joins every point with one decimal in invariant culture, each followed by a
                // comma; for example, points 100, 200, 300 and 400 give "100.0,200.0,300.0,400.0,"
                // with a trailing comma.
                string calibration = "";
                foreach (var point in m_calibration.m_dblCalibrationPoints)
                    calibration += point.ToString("0.0", CultureInfo.InvariantCulture) + ",";
                return calibration;
            }
            set
            {
                // Splits on spaces and commas, so the getter's trailing comma only adds an empty
                // token at the end, which is never parsed.
                string[] points = value.Split(' ', ',');
                // With fewer tokens than calibration points, the whole assignment is ignored and
                // the old points stay.
                if (points.Length < m_calibration.m_dblCalibrationPoints.Count())
                    return;
                // Only the first Points tokens are read; a token that fails to parse sets its
                // point to 0, because TryParse writes the default on failure.
                for (int i = 0; i < m_calibration.m_dblCalibrationPoints.Count(); i++)
                    double.TryParse(points[i], NumberStyles.Float, CultureInfo.InvariantCulture, out m_calibration.m_dblCalibrationPoints[i]);
            }
        }
        /// <summary>
        /// Assigning null installs a new PolystyreneFourPoint standard instead of null.
        /// </summary>
        public Analysis.Calibration.CalibrationStandard CalibrationStandard { get => m_calibration.m_calStandard; set => m_calibration.m_calStandard = value ?? new Analysis.Calibration.PolystyreneFourPoint(); }
        public DateTime CalibrationTime { get => m_dtCalibrationTime; set => m_dtCalibrationTime = value; }

        /// <summary>
        /// Returns null when CalibrationStorage has no entry for the current calibration type.
        /// </summary>
        [XmlIgnore] public double[] m_dblCalibrationPixelSpacing { get => CalibrationStorage.ContainsKey(m_calibration.CalibrationType) ? CalibrationStorage[m_calibration.CalibrationType] : null; }
        protected string m_strSerialNumber;
        public int PowerLevel { get; set; } = 5;
        protected string m_strFirmware = string.Empty;        
        /// <summary>
        /// m_spectraData also carries the background in m_sBkg, which ProcessDataArray requires
        /// before it accepts shutter-open data.
        /// </summary>
        [XmlIgnore] public BaseSpectrum m_spectraData { get; set; } = new BaseSpectrum();
        [XmlIgnore] public BaseSpectrum m_spectraBackground { get; set; } = new BaseSpectrum();

        [XmlIgnore] public int m_nPixelStart = 0;
        [XmlIgnore] public int m_nPixelLength = 2048;
        /// <summary>
        /// Wavenumber axis rebuilt by UpdateWavenumberArray; it holds one value per pixel in the
        /// current window.
        /// </summary>
        [XmlIgnore] public List<double> m_dblXValues = new List<double>();

        [XmlIgnore]
        public virtual List<double> Wavenumbers
        {
            // Rebuilds the axis on every read, so it always matches the current pixel window and
            // calibration.
            get
            {
                UpdateWavenumberArray();
                return m_dblXValues;
            }
            set
            {
                // The axis can only be derived from the calibration; assigning it throws.
                throw new NotImplementedException();
            }
        }

        [XmlIgnore] public bool m_bCalibrated = false;

        // status information
        [XmlIgnore] public bool m_bIsRunning = false;

        // Utility
        /// <summary>
        /// True if the state is initialzed and readings are possible
        /// </summary>
        protected bool _bInitialized = false;

        /// <summary>
        /// Backing field for IntegrationTime; ProcessDataArray stamps each stored spectrum with it.
        /// </summary>
        protected int _nIntegrationTime = 100;

        [XmlIgnore]
        public System.Timers.Timer m_timerInactive = new System.Timers.Timer(30*60*1000);
        [XmlIgnore] public bool m_bIsSleeping = false;
        [XmlIgnore] public bool m_bCalibrationUpdated = false;

        /// <summary>
        /// Created lazily on the first Subscribe, so it stays null until someone subscribes.
        /// </summary>
        private List<IObserver<Spectrometer>> Observers;

        #region Update and unsubscribe
        /// <summary>
        /// Subscribe 
        /// </summary>
        public IDisposable Subscribe(IObserver<Spectrometer> observer)
        {
            // The same observer can be added more than once, and it is then notified once per
            // entry.
            if (Observers == null)
                Observers = new List<IObserver<Spectrometer>>();
            // Add the observer
            Observers.Add(observer);
            // Return an unsubscriber for the observer.
            return new SpectrometerObserverUnsubscriber(Observers, observer);
        }

        protected void UpdateObservers()
        {
            // With no subscribers yet, notification does nothing.
            if (Observers == null) return;
            foreach (var observer in Observers)
            {
                observer.OnNext(this);
            }
        }
        #endregion



        public virtual Spectrometer DeepCopy()
        {
            // Always builds a base Spectrometer, not the caller's derived type; use DeepCopy<T> to
            // keep the type.
            return DeepCopy<Spectrometer>();
        }

        public virtual Spectrometer DeepCopy<T>() where T : Spectrometer, new()
        {
            // In the initializer the right-hand PowerLevel is this instance's value, so power is
            // copied like the other settings.
            T obj = new T()
            {
                m_nPixelStart = this.m_nPixelStart,
                m_nPixelLength = this.m_nPixelLength,
                IntegrationTime = this.IntegrationTime,
                m_strSerialNumber = this.m_strSerialNumber,
                PowerLevel = PowerLevel
            };
            // Copies the calibration point values into the new object's own array, which its
            // constructor sized to Points, so the two do not share the array.
            m_calibration.m_dblCalibrationPoints.CopyTo(obj.m_calibration.m_dblCalibrationPoints, 0);

            return obj;
        }

        public override bool Equals(object other)
        {
            return Equals(other as Spectrometer);
        }

        public virtual bool Equals(Spectrometer other)
        {
            // Identity is the serial number alone, so two instances whose serials are both null
            // compare equal.
            if (other == null) return false;

            return other.SerialNumber == SerialNumber;
        }

        public override int GetHashCode()
        {
            int hashCode = 0;
            // A null or empty serial hashes to 0, matching Equals, which treats such serials
            // alike.
            if (string.IsNullOrEmpty(m_strSerialNumber))
                return 0;

            for (int i = 0; i < m_strSerialNumber.Length; i++)
                hashCode = hashCode + m_strSerialNumber[i] * (2 << i);
            return hashCode;
        }

        public static bool operator ==(Spectrometer obj1, Spectrometer obj2)
        {
            // Handles nulls before calling Equals, so comparing against null never dereferences
            // it.
            if (ReferenceEquals(obj1, null) && ReferenceEquals(obj2, null))
                return true;
            if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
                return false;
            return obj1.Equals(obj2);
        }

        public static bool operator !=(Spectrometer obj1, Spectrometer obj2)
        {
            return !(obj1 == obj2);
        }

        public override string ToString()
        {
            return m_strSerialNumber;
        }
        public string SerialNumber { get => m_strSerialNumber; set => m_strSerialNumber = value; }
        public string Firmware { get => m_strFirmware; set => m_strFirmware = value; }
        public int IntegrationTime { get => _nIntegrationTime; set => _nIntegrationTime = value; }        
        [XmlIgnore]
        public bool IsInitialized { get => _bInitialized; set => _bInitialized = value; }

        private void OnInactivity(object source, ElapsedEventArgs e)
        {
            Sleep();
        }

        protected static Type GetSpectrometerTypeFromName(string strType)
        {
            // Maps a type name to a class; "MISA", "Misa" and "Misa OEM" all give Misa, and any
            // unknown name gives SerialSpectrometer.
            switch (strType)
            {
                case "ReporteR":
                    return typeof(ReporteR);
                case "Sierra":
                    return typeof(Sierra);
                case "IM52":
                    return typeof(IM52);
                case "SierraV2":
                    return typeof(SierraV2);
                case "MISA":
                    return typeof(Misa);
                case "Misa":
                    return typeof(Misa);
                case "Misa OEM":
                    return typeof(Misa);
                case "Hamamatsu_C13560":
                    return typeof(Spectrometers.Hamamatsu_C13560);
                default:
                    return typeof(SerialSpectrometer);
            }
        }

        public static IEnumerable<Spectrometer> EnumerateSpectrometers(List<String> ignore)
        {
            List<Spectrometer> spectrometers = new List<Spectrometer>();

            // Copying the caller's list means the ports added below never change the caller's
            // list.
            List<String> ignoreDevices = new List<String>();
            // add ignore to the list if it is not null
            if (ignore != null)
                ignoreDevices.AddRange(ignore);
           
            // Serial devices are found first, and their ports join the ignore list so the
            // Hamamatsu scan skips them; entries that are not SerialSpectrometer add null.
            var SerialDevices = SerialSpectrometer.EnumerateSpectrometers(ignoreDevices);
            // add serial devices we found
            spectrometers.AddRange(SerialDevices);
            // Update device list with things we found with serial
            ignoreDevices.AddRange(SerialDevices.Select(sp => (sp as SerialSpectrometer)?.Port));

            var HammamatsuDevices = Hamamatsu_C13560.EnumerateSpectrometers(ignoreDevices);
            spectrometers.AddRange(HammamatsuDevices);

            return spectrometers;
        }

        public virtual bool Initialize()
        {
            // The flag is cleared first, so the result is true only if something during Calibrate
            // sets it; the Calibrate shown here does not.
            _bInitialized = false;
            Calibrate();
            return _bInitialized;
        }        

        protected virtual bool InitializeSpectrometer()
        {
            return false;
        }
        protected virtual string ParseSerialNumber()
        {
            throw new NotImplementedException();
        }

        protected virtual List<string> ParseStatusString()
        {
            throw new NotImplementedException();
        }
        public virtual void Disconnect()
        {
        }

        public virtual void SetLaserTemperature(float nTemp) { }
        public virtual float GetLaserTemperature(string type = "ACTUAL") { return 0.0f; }
        public virtual string GetFirmwareVersion() { return String.Empty; }

        public virtual async Task<int> AutoscaleIntegrationTime(int nIntTime)
        {
            // At most three passes; the background is taken only on the first, when the remaining
            // count still equals the maximum.
            int nMaxAutoscaleIterations = 3;
            int nRemainingIterations = nMaxAutoscaleIterations;
            double dblNewIntTime = 0;

            Sequence seqAutoscale = new Sequence();

         
            // This source is never cancelled, so the runs are never cancelled through it.
            CancellationTokenSource m_cts = new CancellationTokenSource();      

            while ((dblNewIntTime != 1) && (nRemainingIterations > 0))
            {
                // An out-of-range time is not applied here; the previous IntegrationTime stays for
                // that run.
                SetupDataCollection(nIntTime);

                await RunSpectrometerTask(ReportProgress, m_cts, nRemainingIterations == nMaxAutoscaleIterations);
                        
                nRemainingIterations--;
                ResetSequence(ref seqAutoscale);
                AddDataToSequence(seqAutoscale);
                // The peak is searched between the pixels for 500 and 1500 wavenumbers, with a
                // target of 5000 to 50000 counts.
                int[] nPeakSearchIndices = { seqAutoscale.WavenumberToIndex(500), seqAutoscale.WavenumberToIndex(1500) };
                dblNewIntTime = OptimalRange(nPeakSearchIndices[0], nPeakSearchIndices[1], 5000, 50000);
                // The int cast truncates; for example, 100 ms times a factor of 1.8 gives 180 ms.
                nIntTime = (int)(nIntTime * dblNewIntTime);

                // A factor within 0.25 of 1, such as 1.2, is treated as close enough and ends the
                // loop.
                if (Math.Abs(dblNewIntTime - 1) < .25)
                    nRemainingIterations = 0;

                // Results past either limit are clamped to that limit, and the loop stops.
                if (nIntTime >= MaxIntegrationTime)
                {
                    nIntTime = MaxIntegrationTime;
                    nRemainingIterations = 0;
                }
                if (nIntTime <= MinIntegrationTime)
                {
                    nIntTime = MinIntegrationTime;
                    nRemainingIterations = 0;
                }
            }

            return nIntTime;
            
        }
        
        /// <summary>
        /// Progress callback for RunSpectrometerTask; it does nothing.
        /// </summary>
        private void ReportProgress(int obj)
        {
        }

        public virtual void Sleep()
        {

        }

        public virtual void Wake()
        {
            
        }

        protected bool IsIntegrationTimeValid(int time)
        {
            // Both limits are inclusive.
            return (time >= MinIntegrationTime) && (time <= MaxIntegrationTime);
        }

        protected virtual bool IsPowerLevelValid(int level)
        {
            // The base class accepts power levels 0 through 5 inclusive; derived types may
            // override this.
            return (level >= 0) && (level <= 5);
        }
        /// <summary>
        /// Sets the integration time if it is within the valid range
        /// </summary>
        /// <param name="nIntTime">the integration time to apply</param>
        public virtual bool SetupDataCollection(int nIntTime)
        {
            // An out-of-range time leaves IntegrationTime unchanged and returns false.
            bool intTimeValid = IsIntegrationTimeValid(nIntTime);
            if(intTimeValid)
            {
                IntegrationTime = nIntTime;
            }
            return intTimeValid;
        }

        public virtual bool SetupDataCollection(int nIntTime, int nPowerLevel)
        {
            // Power is applied even when the integration time turns out invalid, and the return
            // value reports only the time.
            SetPowerLevel(nPowerLevel);
            return SetupDataCollection(nIntTime);
        }

        public virtual bool SetupDataCollection(SpectrometerParameters sp)
        {
            // Power is truncated to int before validation.
            return SetupDataCollection(sp.IntegrationTime, (int)sp.Power);
        }
                
        public virtual int SetPowerLevel(int nPowerLevel)
        {
            // An invalid level leaves the power unchanged and returns the current level; otherwise
            // it returns the old level.
            if (!IsPowerLevelValid(nPowerLevel))
                return PowerLevel;
            int oldPower = PowerLevel;
            PowerLevel = nPowerLevel;
            return oldPower;
        }

        public virtual void OpenShutter()
        {

        }
        public virtual void CloseShutter()
        {

        }

        public virtual void LaserPower(Boolean on)
        {

        }

        public virtual void Abort()
        {
            
        }
        public virtual void SendReadDataCommand()
        {
            throw new NotImplementedException();
        }
        public bool TakeBackground()
        {
            // A background is a read with the shutter closed.
            return TakeData(false);
        }
        /// <summary>
        /// Takes a spectra from the spectrometer using the provided TakeData function
        /// </summary>
        /// <returns>true if success, false for failure</returns>
        public virtual bool TakeData(bool bShutterOpen = true)
        {
            // The base class only reports whether the device is initialized; derived types do the
            // reading.
            if (!IsInitialized)
                return false;

            return true;
        }

        protected virtual void ProcessDataArray(bool bShutterOpen, ushort[] data)
        {
            // The conversion is lazy and runs each time the sequence is enumerated, once per
            // AddRange.
            IEnumerable<double> array = data.Select(Convert.ToDouble);

            if (bShutterOpen)
            {
                // New shutter-open data replaces the previous spectrum and takes the current
                // integration time.
                m_spectraData.m_sData = new List<double>(data.Length);
                m_spectraData.m_sData.AddRange(array);
                m_spectraData.m_dtTimestamp = DateTime.Now;
                m_spectraData.m_nIntegrationTime = _nIntegrationTime;
          
                // The data is stored before this check, so a missing background throws after
                // m_spectraData has already changed.
                if (m_spectraData.m_sBkg.Count == 0)
                    throw new InvalidOperationException("ERROR: no background data");
            }
            else
            {
                // The background goes to two places: the background spectrum and the data
                // spectrum's m_sBkg, which the shutter-open branch checks.
                m_spectraBackground.m_sData.Clear();
                m_spectraData.m_sBkg.Clear();
                m_spectraBackground.m_sData.AddRange(array);
                m_spectraData.m_sBkg.AddRange(array);
                m_spectraBackground.m_dtTimestamp = DateTime.Now;
                m_spectraBackground.m_nIntegrationTime = _nIntegrationTime;
 
            }
        }

        protected virtual ushort[] ReadDataArray()
        {
            // The base class returns a zero-filled array with one entry per pixel in the current
            // window.
            return new ushort[m_nPixelLength];
        }

        protected void CheckForSaturation(ushort[] array)
        {
            // The maximum is computed before the check so pixels equal to it can be counted; for
            // example, three pixels at 65535 report "saturated at 3 pixels".
            ushort maxvalue = array.Max();

            if (array.Max() > MaximumDetectorValue)
            {
                var saturatedpixels = array.Where(a => (a == maxvalue));
                throw new SpectrometerSaturationException(string.Format("Spectrometer saturated at {0} pixels", saturatedpixels.Count()));
            }
        }

        #region Integration Time Autoscaling
        /// <summary>
        /// Function to adjust the integration time to collect more signal without saturating
        /// </summary>
        /// <param name="nStart"></param>
        /// <param name="nEnd"></param>
        /// <param name="nMin"></param>
        /// <param name="nMax"></param>
        public virtual double OptimalRange(int nStart = 0, int nEnd = 0, int nMin = 3000, int nMax = 0)
        {
            // if our end pixel is set to zero set it to the maximum amount
            if (nEnd == 0)
                nEnd = HardwarePixelCount;

            // If we don't have a maximum value set to the maximum value for this spectrometer
            if (nMax == 0)
                nMax = MaximumDetectorValue;

            // Get the Max value in our spectra from nStart to nEnd
            var dblMaxValue = m_spectraData.m_sData.GetRange(nStart, nEnd - nStart).Max();
            // Get the average value of our background in our spectra from nStart to nEnd
            var dblBackgroundValue = m_spectraBackground.m_sData.GetRange(nStart, nEnd - nStart).Average();
            // the whole point of taking the spectrum background is so that we can correct our spectra with the background

            dblMaxValue = dblMaxValue - dblBackgroundValue;


            // (nMax - nMin)/2 is integer division before dividing by the background-corrected
            // peak; for example, with 5000 and 50000, 22500 / 15000 * 1.2 = 1.8, so integration
            // time would grow by 80%.
            return 1.2 * ((nMax - nMin) / 2 / dblMaxValue);
        }
        #endregion  


        protected virtual void UpdateWavenumberArray()
        {
            // With m_nPixelStart 100 and m_nPixelLength 3, pixels 100, 101 and 102 are converted.
            m_dblXValues = new List<double>(m_nPixelLength);

            for (int i = m_nPixelStart; i < (m_nPixelLength + m_nPixelStart); i++)
            {
                double dblWavenumber = m_calibration.PixelToWavenumber(i);
                m_dblXValues.Add(dblWavenumber);
            }
        }

        public void Calibrate()
        {
            // This should never happen legitimately
            if (m_calibration.m_dblCalibrationPoints == null)
            {
                m_bCalibrated = false;
                return;
            }

            // The hardware calibration is recomputed first so the wavenumber-to-pixel conversions
            // below use the current points.
            m_calibration.Calibrate();
           
            // A start below pixel 0 is clamped to 0.
            m_nPixelStart = m_calibration.WavenumberToPixel(WavenumberStart);
            if (m_nPixelStart < 0) m_nPixelStart = 0;
            // The length is the end pixel minus the start pixel; for example, 1900 - 120 = 1780,
            // clamped to between 0 and HardwarePixelCount.
            m_nPixelLength = m_calibration.WavenumberToPixel(WavenumberEnd) - m_nPixelStart;

            if (m_nPixelLength >= HardwarePixelCount) m_nPixelLength = HardwarePixelCount;
            if (m_nPixelLength < 0) m_nPixelLength = 0;

            // Calculate the wavenumbers
            UpdateWavenumberArray();        

            // Calibration is good.
            m_bCalibrated = true;
        }


        /// <summary>
        /// Returns true if the device recommends calibration
        /// </summary>
        public virtual bool CalibrationSuggested(int nDays = 60)
        {
            // Uses local time; an unset calibration time counts as far older than any nDays, so it
            // returns true.
            if ((DateTime.Now - m_dtCalibrationTime).TotalDays > nDays)
                return true;
            return false;
        }

        public virtual Sequence TakeCalibrationSpectrum(int nIntTime, int nPowerLevel = 5, int nAverages = 1)
        {
            // Saves the window, time and power so they can be restored after the full-detector
            // capture.
            int nOldTime = IntegrationTime;
            int nOldStart = m_nPixelStart;
            int nOldLength = m_nPixelLength;
            int nOldPower = PowerLevel;

            // The calibration capture always spans the whole detector, ignoring the calibrated
            // window.
            m_nPixelStart = 0;
            m_nPixelLength = HardwarePixelCount;

            SetupDataCollection(nIntTime, nPowerLevel);

            log.Info("Taking a calibration spectrum");
            Sequence cal = new Sequence();

            // 1 shutter closed (before)
            TakeData(false);

            // Each read is deep-copied because m_spectraData is overwritten by the next read;
            // nAverages of 0 or less adds no spectra.
            for (int i = 0; i < nAverages; i++)
            {                
                TakeData(true);
                cal.m_spectraData.Add(m_spectraData.DeepCopy());
            }

            // The start is 0 here, so the list holds pixel indices 0 to HardwarePixelCount-1, not
            // wavenumbers.
            for (int i = m_nPixelStart; i < m_nPixelLength; i++)
                cal.m_nWavenumbers.Add(i);

            // Restore Memebers
            m_nPixelStart = nOldStart;
            // The window and power are restored before SetupDataCollection reapplies the old time
            // and power.
            m_nPixelLength = nOldLength;
            PowerLevel = nOldPower;

            //reset spectrometer to previeous settings
            SetupDataCollection(nOldTime, nOldPower);
            // The background taken by this capture remains in m_spectraBackground and m_sBkg.
            return cal;
        }

      

        public virtual void WriteCalibration()
        {

        }
        public virtual void ReadCalibration()
        {

        }
        public virtual bool IsCalibrationValid()
        {
            // Make sure the four points are there
            bool bCalPointsPresent = (m_calibration.m_dblCalibrationPoints.Count() < m_calibration.Points) || (m_calibration.m_dblCalibrationPoints[0] == 0);
            bool bCalPointsIncrementing = true;
            // For example, {100, 200, 300, 400} passes, while {100, 300, 200, 400} or any repeated
            // value fails.
            for (int i = 0; i < m_calibration.m_dblCalibrationPoints.Count() - 1; i++)
                if (m_calibration.m_dblCalibrationPoints[i] >= m_calibration.m_dblCalibrationPoints[i + 1])
                    bCalPointsIncrementing = false;

            return !bCalPointsPresent && bCalPointsIncrementing;
        }

        public virtual Sequence GetSpectrometerPerformanceSequence()
        {
            Sequence seqSeq = new Sequence();
            ResetSequence(ref seqSeq);

            // The old initialization state decides whether Disconnect is called at the end.
            bool wasinitialized = IsInitialized;
            int nOldIntTime = IntegrationTime;
            int nOldPower = PowerLevel;
            if (!IsInitialized)
                Initialize();

            // Returns null if initialization failed or another run is under way.
            if (!IsInitialized || m_bIsRunning)
                return null;

            // Create a spectrometer log.
            SequenceMetadata sml = new SequenceMetadata();
            // The base versions of ParseSerialNumber and ParseStatusString throw, so derived types
            // must override them for this to work.
            sml.Add("SerialNumber", ParseSerialNumber());
            sml.Add("Firmware", GetFirmwareVersion());
            sml.Add("Status", String.Join(",", ParseStatusString()));
            seqSeq.Metadata += sml;

            // Indicate that we are taking a spectrometer log.
            m_bIsRunning = true;
            // Every performance spectrum uses 1000 ms at the current power level.
            int nIntTime = 1000;


            // Five spectra at 1000 ms, all taken at the current PowerLevel. m_nPower is set to that
            // PowerLevel.
            for (int i = 0; i < 5; i++)
            {
                // Each capture also takes a fresh background and keeps only its first spectrum.
                var sequence = TakeCalibrationSpectrum(nIntTime, PowerLevel);
                seqSeq.m_spectraData.Add(sequence.m_spectraData[0].DeepCopy());
                seqSeq.m_spectraData.Last().m_fLaserT = GetLaserTemperature();
                seqSeq.m_spectraData.Last().m_fLaserTSet = GetLaserTemperature("SET");
                // Laser temperatures and power are read right after each capture, so each spectrum
                // records its own conditions.
                seqSeq.m_spectraData.Last().m_nPower = PowerLevel;
            }

            // Indicate that we are no longer taking a spectra.
            m_bIsRunning = false;

            // A device that this method had to initialize is disconnected again afterwards.
            if (!wasinitialized)
                // I suppose that there may be spectrometer specific commands sent to the spectrometer that
                // need to be sent even when not connected, so provide and empty overriable function 
                Disconnect();

            // TakeCalibrationSpectrum already restored these; setting them again returns the time
            // and power to the values from before the log.
            IntegrationTime = nOldIntTime;
            PowerLevel = nOldPower;

            return seqSeq;
        }
        // Base Spectrometer Functionality

        public void RunSpectrometer(bool bTakeBackground)
        {
            // m_bIsRunning marks a run in progress; GetSpectrometerPerformanceSequence checks it
            // before starting.
            m_bIsRunning = true;
      
            if(bTakeBackground)
                TakeBackground();

            TakeData();
            // Observers are notified on the calling thread, which is a thread-pool thread when
            // this runs through the Task wrappers.
            UpdateObservers();

            m_bIsRunning = false;
        }
        
        public void RunSpectrometer(IProgress<int> progress, bool bBackground)
        {
            // The progress argument is not used.
            RunSpectrometer(bBackground);
        }

        public Task RunSpectrometerTask(Action<int> pr, CancellationTokenSource cts, bool bBackground)
        {
            // The token is checked only before the task starts; a run that has begun is not
            // stopped.
            return Task.Run(() => RunSpectrometer(new Progress<int>(pr), bBackground), cts.Token);
        }

        public Task FocusSpectrometerTask(CancellationTokenSource cts)
        {
            return Task.Run(() => FocusSpectrometer(), cts.Token);
        }


        public Task RunSpectrometerTask(bool bBackground)
        {
            return Task.Run(() => RunSpectrometer( bBackground));
        }

        public Task RunSpectrometerTask(CancellationTokenSource cts, bool bBackground)
        {
            return Task.Run(() => RunSpectrometer(bBackground), cts.Token);
        }


        public void FocusSpectrometer()
        {
            m_bIsRunning = true;
            
            // The base FocusTakeData does nothing and returns true.
            FocusTakeData();      
                 
            m_bIsRunning = false;
        }

        public virtual bool InitializeFocus()
        {
            return true;
        }

        public virtual bool FinalizeFocus()
        {
            return true;
        }

        public virtual bool FocusTakeData()
        {
            return true;
        }

        public virtual void AddDataToSequence(Sequence seq)
        {
            // The background replaces any earlier one, and the data spectrum is appended, both as
            // clones so later reads do not change them.
            seq.m_spectraBackground = ObjectCopier.Clone(m_spectraBackground);
            seq.m_spectraData.Add(ObjectCopier.Clone(m_spectraData));

            // Laser temperatures and power are recorded on the appended spectrum.
            seq.m_spectraData.Last().m_fLaserT = GetLaserTemperature("ACTUAL");
            seq.m_spectraData.Last().m_fLaserTSet = GetLaserTemperature("SET");
            seq.m_spectraData.Last().m_nPower = PowerLevel;
        }

        public virtual void ResetSequence(ref Sequence seq)
        {
            // Clears the spectra and metadata in place, then stamps the current axis, window,
            // serial and calibration.
            seq.m_spectraData.Clear();
            seq.m_nWavenumbers = Wavenumbers;
            seq.m_strSerialNumber = SerialNumber;
            seq.m_nPixelStart = m_nPixelStart;
            seq.m_nPixelLength = m_nPixelLength;
            // This is an array reference, so the sequence shares the live calibration points.
            seq.m_dblCalibrationPoints = m_calibration.m_dblCalibrationPoints;
            seq.Metadata.Items.Clear();
        }

        public Sequence GetCleanSequence(Sequence seq)
        {
            // Works on a deep copy, or a new Sequence when seq is null, so the caller's sequence
            // stays unchanged.
            Sequence output = seq?.DeepCopy() ?? new Sequence();

            output.m_spectraData.Clear();
            output.m_nWavenumbers = Wavenumbers;
            output.m_strSerialNumber = SerialNumber;
            output.m_nPixelStart = m_nPixelStart;
            output.m_nPixelLength = m_nPixelLength;
            // As in ResetSequence, the calibration points array is shared with this instance.
            output.m_dblCalibrationPoints = m_calibration.m_dblCalibrationPoints;
            output.Metadata.Items.Clear();

            return output;
        }

     
        
        public virtual bool CompatibleAnalyte(Analysis.Analytes.Analyte an)
        {
            return true;
        }

        public ParameterSet GetTemperatureCompensationParameterSet()
        {
            ParameterSet retval = new ParameterSet();
            // Values are formatted with the current culture, unlike the invariant-culture
            // Calibration string.
            retval.Add(new Parameter("ExcitationWavelength", ExcitationWavelength.ToString()));
            retval.Add(new Parameter("SpectrometerTemperatureCoefficient", TemperatureCoefficient.ToString()));
            return retval;
        }
    }
}
