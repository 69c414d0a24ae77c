/*
 * Holds the program's user settings and persists them as XML with XmlSerializer. Serialize writes
 * the current object to ApplicationSettingsFile and Deserialize reads it back. Every file or parse
 * failure is printed to the console and replaced by defaults rather than thrown. PrepareFileSystem
 * builds the folder tree and writes a default settings file when none exists. The ShouldSerialize
 * methods decide, property by property, what reaches the XML, and Allowed tests the Permissions
 * byte against the mask constants inherited from BaseApplicationSettings.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using WelnoRio.Spectrometers;
using WelnoRio.Analysis.Analytes;
using WelnoRio.DataStructures;

namespace WelnoRio.Serialization.Application
{
    [Serializable]
    public class ApplicationSettings : BaseApplicationSettings
    {
        /// <summary>
        /// Protected so CombinedApplicationSettings can override Spectrometer over the same backing
        /// field.
        /// </summary>
        protected Spectrometer m_spectrometer;
        private string strLastSpectrometer = "";

        private string m_strLastAnalyte;

        private bool m_bEnableDatabase;

        private bool m_bEnableDataSyncService;

        private bool m_bGenerateReport = true;

        private string m_strLogoPath;

        private bool m_bDisplayFocusResults;

        private string _strUserDataFolder;

        public string LastSpectrometer { get => strLastSpectrometer; set => strLastSpectrometer = value; }

        public virtual Spectrometer Spectrometer { get => m_spectrometer; set => m_spectrometer = value; }

        public string LastAnalyte { get => m_strLastAnalyte; set => m_strLastAnalyte = value; }

        public bool UseSpectrometersFile { get; set; }
        public bool AutoscaleIntegrationTime { get; set; }

        public int FocusIntegrationTime { get; set; } = 100;

        public int FocusPowerLevel { get; set; } = 5;

        /// <summary>
        /// Public but marked XmlIgnore, so it is never written and comes back as true after every
        /// load.
        /// </summary>
        [XmlIgnore]
        public bool m_bFailNotifications = true;    

        public bool EnableDatabase { get => m_bEnableDatabase; set => m_bEnableDatabase = value; }

        public bool DataSyncService { get => m_bEnableDataSyncService; set => m_bEnableDataSyncService = value; }

        public bool GenerateReport { get => m_bGenerateReport; set => m_bGenerateReport = value; }

        public string Logo { get => m_strLogoPath; set => m_strLogoPath = value; }

        public bool WriteCsv { get; set; }
        public bool WriteOds { get; set; }

        public bool EnableFocus { get; set; } = true;
        public int SignificantDigits { get; set; } = 2;        
        
        public bool DisplayResultsDuringFocus { get => m_bDisplayFocusResults; set => m_bDisplayFocusResults = value; }
        public bool OverrideAnalyteFocusSettings { get; set; }
        public bool OverlaySpectrumDuringFocus { get; set; }


        /// <summary>
        /// A public field, so XmlSerializer writes it. A fresh instance carries only the
        /// MaskMiniORC bit (value 1).
        /// </summary>
        public byte Permissions = MaskMiniORC;

        /// <summary>
        /// The getter never returns null or empty: an unset or empty value yields
        /// DefaultUserDataPath. Setting an empty value stores that default path, which is then
        /// written out as a concrete folder.
        /// </summary>
        public string UserDataFolder
        {
            get
            {
                if (!String.IsNullOrEmpty(_strUserDataFolder))
                {
                    return _strUserDataFolder;
                }
                else
                {
                    return DefaultUserDataPath;
                }
            }

            set
            {
                _strUserDataFolder = String.IsNullOrEmpty(value) ? DefaultUserDataPath : value;
            }
        }

        public ApplicationSettings()
        {

        }

        /// <summary>
        /// Create/Set directory structure that this software will need to operate
        /// </summary>
        public virtual void PrepareFileSystem()
        {

            try
            {
                // The settings folder comes first because Serialize below writes into it. All
                // steps share one try, so the first failure skips every later folder and is only
                // logged.
                if (!Directory.Exists(ApplicationSettingsPath))
                {
                    Directory.CreateDirectory(ApplicationSettingsPath);
                }

                if (!File.Exists(ApplicationSettingsFile))
                {
                    // On a fresh install this writes whatever values the object holds now, usually
                    // the constructor defaults.
                    this.Serialize();
                }

                if (!Directory.Exists(AnalytesPath))
                {
                    Directory.CreateDirectory(AnalytesPath);
                }

                if (!Directory.Exists(UserDataFolder))
                {
                    Directory.CreateDirectory(UserDataFolder);
                }

                // UserLibraryPath is built from DefaultUserDataPath, not UserDataFolder, so a
                // custom data folder leaves the library under the default location.
                if (!Directory.Exists(UserLibraryPath))
                {
                    Directory.CreateDirectory(UserLibraryPath);
                }

            }
            catch
            {
                Console.WriteLine(
                    Helpers.Messages.Error(
                        "unable to create program folders on filesystem"));
            }
        }


        public virtual void Serialize()
        {
            // GetType() makes a derived instance write its own extra members under its own root
            // element name.
            XmlSerializer serializer = new XmlSerializer(this.GetType());

            // Prepare program directories 
            try
            {
                if (!Directory.Exists(BaseApplicationSettings.ApplicationSettingsPath))
                {
                    Directory.CreateDirectory(BaseApplicationSettings.ApplicationSettingsPath);
                }
            }
            catch
            {
                Console.WriteLine(
                    Helpers.Messages.Error(
                        "unable to create application settings directory"));
            }

            // Write setting file
            try
            {
                // Checked again because the creation attempt above may have failed. With no
                // folder, nothing is written and this step prints no message of its own.
                if (Directory.Exists(BaseApplicationSettings.ApplicationSettingsPath))
                {
                    TextWriter writer = new StreamWriter(BaseApplicationSettings.ApplicationSettingsFile);
                    serializer.Serialize(writer, this);
                    writer.Close();
                }
            }
            catch (Exception)
            {
                Console.WriteLine(
                    Helpers.Messages.Error(
                        "failed writing program settings to file"));
            }
        }

        /// <summary>
        /// Writes to any given path without creating its folder. A missing folder or a write
        /// failure is logged, not thrown.
        /// </summary>
        public void Serialize(string strFilename)
        {
            XmlSerializer serializer = new XmlSerializer(this.GetType());

            try
            {
                TextWriter writer = new StreamWriter(strFilename);
                serializer.Serialize(writer, this);
                writer.Close();
            }
            catch (Exception)
            {
                Console.WriteLine(
                    Helpers.Messages.Error(
                        "failed writing program settings to file"));
            }
        }


        /// <summary>
        /// Only the folder is checked up front, and it is not created here. A missing settings file
        /// makes StreamReader throw, which lands in the catch and returns defaults just as a
        /// malformed file does.
        /// </summary>
        public static ApplicationSettings Deserialize()
        {
            //Directory must exist
            if (!Directory.Exists(ApplicationSettingsPath))
            {
                Console.WriteLine(
                    Helpers.Messages.Error(
                        "program settings not found"));

                return new ApplicationSettings();
            }

            XmlSerializer serializer = new XmlSerializer(typeof(ApplicationSettings));
            ApplicationSettings settings;

            try
            {
                TextReader reader = new StreamReader(ApplicationSettingsFile);
                settings = (ApplicationSettings)serializer.Deserialize(reader);
                reader.Close();
            }
            catch (Exception)
            {
                Console.WriteLine(
                    Helpers.Messages.Error(
                        "unable to load program settings"));

                settings = new ApplicationSettings();
            }
            
            return settings;
        }

        /// <summary>
        /// True only when every bit set in settings is also set in Permissions. Example:
        /// Permissions 1 (MiniORC) tested against MiniORC|AdvancedORC (3) gives 1 &amp; 3 = 1,
        /// which is not 3, so false. Asking for 0 is always true.
        /// </summary>
        public bool Allowed(byte settings)
        {
            return ((byte)(this.Permissions & settings) == settings);
        }

        /// <summary>
        /// Copies a file into AnalytesPath under its own file name. True means the file was copied,
        /// or Load returned null and nothing was copied. False means a file of that name is already
        /// there and overwrite was not set. Exceptions from Load or File.Copy are not caught.
        /// </summary>
        public static bool InstallAnalyteFile(string strOldFilename, bool overwrite = false)
        {
            string strFilename = Path.GetFileName(strOldFilename);
            string strNewFilename = Path.Combine(AnalytesPath, strFilename);

            //Make sure it exists and it's a valid Analyte
            Analyte analyte = Analyte.Load(strOldFilename);
            if(analyte == null) { return true; } //silently fail if it's not an analyte. 

            if (!File.Exists(strNewFilename))
            {
                File.Copy(strOldFilename, strNewFilename);
                return true;
            }

            if(overwrite == true)
            {
                File.Copy(strOldFilename, strNewFilename, true);
                return true;
            }

            return false;            
        }

        public SpectrometerParameters GetProgramFocusParameters()
        {
            SpectrometerParameters parameters = SpectrometerParameters.GetDefaultFocusParameters();
            parameters.IntegrationTime = FocusIntegrationTime;
            // The int is cast straight to the enum with no range check, so whatever number is
            // stored becomes the power value.
            parameters.Power = (SpectrometerParameters.PowerLevelEnum)FocusPowerLevel;
            return parameters;
        }

        /// <summary>
        /// XmlSerializer calls ShouldSerializeX before writing property X and omits the property
        /// when it returns false. These methods are virtual so a derived settings type can drop
        /// members from its file.
        /// </summary>
        public virtual bool ShouldSerializeLastSpectrometer() { return true; }
        public virtual bool ShouldSerializeOverrideAnalyteFocusSettings() { return true; }
        public virtual bool ShouldSerializeDisplayResultsDuringFocus() { return true; }

        /// <summary>
        /// Returning false keeps MotorControllerCommand out of the XML.
        /// </summary>
        public virtual bool ShouldSerializeMotorControllerCommand() { return false; }
        public virtual bool ShouldSerializeUseExternalController() { return true; }
        public virtual bool ShouldSerializeFocusIntegrationTime() { return true; }
        public virtual bool ShouldSerializeFocusPowerLevel() { return true; }

        public virtual bool ShouldSerializeEnableDatabase() { return true; }
        public virtual bool ShouldSerializeDataSyncService() { return true; }

        public virtual bool ShouldSerializeCamera() { return true; }
        public virtual bool ShouldSerializeCenter() { return true; }
        public virtual bool ShouldSerializeEnableFocus() { return true; }
        public virtual bool ShouldSerializeSignificantDigits() { return true; }
        public virtual bool ShouldSerializeOverlaySpectrumDuringFocus() { return true; }
        public virtual bool ShouldSerializeUseSpectrometersFile() { return true; }
        public virtual bool ShouldSerializeAutoscaleIntegrationTime() { return true; }

        public virtual bool ShouldSerializePermissions() { return true; }

        public virtual bool ShouldSerializeLogo() { return true; }

        public virtual bool ShouldSerializeGenerateReport() { return true; }
    }

    public static class ApplicationSettingsExtensions
    {
        /// <summary>
        /// Builds "calibration.&lt;serial&gt;.xml" in the settings folder, e.g. serial ABC123 gives
        /// "calibration.ABC123.xml". A null spectrometer or serial still yields a path instead of
        /// throwing.
        /// </summary>
        public static string SpectrometerCalibrationFile(this Spectrometer Spectrometer)
        {
            return System.IO.Path.Combine(
                    ApplicationSettings.ApplicationSettingsPath,
                    "calibration." + (Spectrometer?.SerialNumber ?? string.Empty) + ".xml");
        }
    }

}
