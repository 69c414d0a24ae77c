/*
 * Defines the abstract analyte type that holds identifying metadata, spectrometer settings and
 * instructions, but no spectral data, and saves itself as XML, either plain or encrypted. Two
 * identifiers are derived lazily by hashing concatenated metadata strings and are then cached
 * until cleared. A set of per-property flags, read through ShouldSerialize methods, lets callers
 * or subclasses leave chosen properties out of the XML. Save uses the runtime type, so derived
 * classes write their own members through the same path.
 */
namespace WelnoRio.Analysis.Analytes
{
    using WelnoRio.Base;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// AnalyteBase is the basic type of analyte that contains no spectral data.
    /// This can be used to test instruments or as a base class for classes with
    /// spectra included.
    /// </summary>
    [Serializable]
    public abstract class AnalyteBase
    {
        /// <summary>
        /// Default shown until a name is assigned; it is also part of both hashed identifiers.
        /// </summary>
        protected string m_strName = "(none)";
        [Category("Defining Properties"), System.ComponentModel.Description("")]
        public string Name
        {
            get { return m_strName; }
            set
            {
                m_strName = value;
            }
        }

        protected string m_strCalibrationVersion = string.Empty;
        [Category("Defining Properties"), System.ComponentModel.Description("")]
        public string Version
        {
            get { return m_strCalibrationVersion; }
            set
            {
                m_strCalibrationVersion = value;
            }
        }

        protected string m_strPartNumber = string.Empty;
        [Category("Defining Properties"), System.ComponentModel.Description("")]
        public string PartNumber
        {
            get { return m_strPartNumber; }
            set
            {
                m_strPartNumber = value;
            }
        }

        /// <summary>
        /// Analyte source, where analyte was derived
        /// </summary>
        protected SourceType m_source;
        [Category("Defining Properties"), System.ComponentModel.Description("Analyte file source")]
        public SourceType Source
        {
            get { return m_source; }
            set { m_source = value; }
        }

        /// <summary>
        /// Units in which quantities are measured
        /// </summary>
        protected string m_strUnits = "ppm";
        [Category("Defining Properties"), System.ComponentModel.Description("")]
        public string Units
        {
            get { return m_strUnits; }
            set { m_strUnits = value; }
        }

        /// <summary>
        /// Date of latest file changes
        /// </summary>
        protected DateTime m_dtCreationDate = DateTime.Now;
        [Category("Defining Properties"), System.ComponentModel.Description("Date of last file update")]
        public string Date
        {
            get
            {
                // The stored DateTime is exposed only as a string in the resource date format, so
                // any precision that format omits is lost on a save and reload.
                return m_dtCreationDate.ToString(BaseResources.DateFormat);
            }
            set
            {
                // An unparseable or null string does not throw; the date silently becomes the
                // current time.
                if (!DateTime.TryParse(value, out m_dtCreationDate)) m_dtCreationDate = DateTime.Now;
            }
        }

        protected string m_strUniqueFileID = string.Empty;
        [Category("Unique IDs"), System.ComponentModel.Description("Unique ID for this analyte file")]
        public string UFID
        {
            get
            {
                // The hash is computed once and cached, so later changes to Name, Units,
                // PartNumber, Date or Version leave UFID unchanged until it is cleared, for
                // example by RegenerateIds.
                if (string.IsNullOrEmpty(m_strUniqueFileID))
                {
                    // Fields are joined with no separator, so a Name of "ab" with Units "c" hashes
                    // the same as a Name of "a" with Units "bc".
                    m_strUniqueFileID = Encryption.ComputeHash(Name + Units + PartNumber + Date + Version, "MD5");
                }
                return m_strUniqueFileID;
            }
            set
            {
                m_strUniqueFileID = value;
            }
        }

        protected string m_strUniquePartID = string.Empty;
        [Category("Unique IDs"), System.ComponentModel.Description("Unique ID for this analyte / part number (upgrade ID)")]
        public string UPID
        {
            get
            {
                // UPID omits Date and Version, so it stays the same across recalibrations of the
                // same name, units and part number, whereas UFID changes.
                if (string.IsNullOrEmpty(m_strUniquePartID))
                {
                    m_strUniquePartID = Encryption.ComputeHash(Name + Units + PartNumber, "MD5");
                }
                return m_strUniquePartID;
            }
            set
            {
                m_strUniquePartID = value;
            }
        }

        [Category("Unique IDs"), System.ComponentModel.Description("Access key")]
        public string AccessKey { get; set; }

        /// <summary>
        /// Courtesy method for regenerating new identifiers.
        /// </summary>
        public void RegenerateIds()
        {
            // Setting an empty string only clears the cache; the next read of UFID or UPID
            // rebuilds it from the current metadata.
            UFID = string.Empty;
            UPID = string.Empty;
        }

        protected DataStructures.SpectrometerParameters m_spectroFocus;
        /// <summary>
        /// Spectrometer settings used to focus laser prior to capturing spectrum
        /// </summary>
        [Category("Spectrometer Settings"), System.ComponentModel.Description("Settings for focus")]
        public DataStructures.SpectrometerParameters FocusSettings
        {
            get { return m_spectroFocus; }
            set { m_spectroFocus = value; }
        }

        protected DataStructures.SpectrometerParameters m_spectroParams;
        /// <summary>
        /// Spectrometer settings used to acquire the analyte spectrum
        /// </summary>
        [Category("Spectrometer Settings"), System.ComponentModel.Description("Settings for data collection")]
        public DataStructures.SpectrometerParameters SpectrometerSettings
        {
            get { return m_spectroParams; }
            set { m_spectroParams = value; }
        }

        protected InstructionSet m_setInstructions = null;
        /// <summary>
        /// Set of instructions associated with analyte measurement
        /// </summary>
        [Browsable(false)]
        public InstructionSet Instructions
        {
            get { return m_setInstructions; }
            set { m_setInstructions = value; }
        }

        /// <summary>
        /// Spectrometer identifier
        /// </summary>
        [Category("Spectrometer Settings"), System.ComponentModel.Description("Allowed spectrometer types")]
        [Browsable(true)]
        public List<string> AllowedInstruments { get; set; }

        /// <summary>
        /// Flag reporting whether analyte is initialized and usable
        /// </summary>
        protected bool m_bValid = false;

        /// <summary>
        /// Return validity of analyte file
        /// </summary>
        [Browsable(false)]
        public virtual bool IsValid()
        {
            // Stays false unless a derived class sets m_bValid, since nothing in this class
            // assigns it.
            return m_bValid;
        }

        [Browsable(false), XmlIgnore]
        public virtual int Count
        {
            get
            {
                // The base type holds no spectra, so it reports zero; XmlIgnore keeps this
                // computed value out of the file.
                return 0;
            }
        }

        /// <summary>
        /// These flags are excluded from both binary and XML serialization, so a deserialized
        /// object starts with all of them true and every property visible again.
        /// </summary>
        [NonSerialized, XmlIgnore] private bool SerializeUFID = true;
        [NonSerialized, XmlIgnore] private bool SerializeUPID = true;
        [NonSerialized, XmlIgnore] private bool SerializeFocusSettings = true;
        [NonSerialized, XmlIgnore] private bool SerializeSpectrometerSettings = true;
        [NonSerialized, XmlIgnore] private bool SerializeInstructions = true;
        [NonSerialized, XmlIgnore] private bool SerializeAllowedInstruments = true;
        [NonSerialized, XmlIgnore] private bool SerializeDate = true;
        /// <summary>
        /// Protected, unlike the other flags, so derived classes can turn Units output back on
        /// themselves.
        /// </summary>
        [NonSerialized, XmlIgnore] protected bool SerializeUnits = true;
        [NonSerialized, XmlIgnore] private bool SerializePartNumber = true;
        [NonSerialized, XmlIgnore] private bool SerializeVersion = true;
        [NonSerialized, XmlIgnore] private bool SerializeSource = true;

        /// <summary>
        /// XmlSerializer looks for a public ShouldSerialize method named after each property and
        /// leaves the property out when it returns false; the names must keep matching the property
        /// names exactly.
        /// </summary>
        public virtual bool ShouldSerializeUFID()
        {
            return SerializeUFID;
        }

        public virtual bool ShouldSerializeUPID()
        {
            return SerializeUPID;
        }

        public virtual bool ShouldSerializeFocusSettings()
        {
            return SerializeFocusSettings;
        }

        public virtual bool ShouldSerializeSpectrometerSettings()
        {
            return SerializeSpectrometerSettings;
        }

        public virtual bool ShouldSerializeInstructions()
        {
            return SerializeInstructions;
        }

        public virtual bool ShouldSerializeAllowedInstruments()
        {
            return SerializeAllowedInstruments;
        }

        public virtual bool ShouldSerializeDate()
        {
            return SerializeDate;
        }

        public virtual bool ShouldSerializeUnits()
        {
            return SerializeUnits;
        }

        public virtual bool ShouldSerializePartNumber()
        {
            return SerializePartNumber;
        }

        public virtual bool ShouldSerializeVersion()
        {
            return SerializeVersion;
        }

        public virtual bool ShouldSerializeSource()
        {
            return SerializeSource;
        }

        /// <summary>
        /// Toggles all eleven flags together; Name and AccessKey have no flag here and are always
        /// written.
        /// </summary>
        public virtual void HideSerializable(bool hide = true)
        {
            SerializePartNumber = !hide;
            SerializeUnits = !hide;
            SerializeDate = !hide;
            SerializeSpectrometerSettings = !hide;
            SerializeFocusSettings = !hide;
            SerializeUPID = !hide;
            SerializeUFID = !hide;
            SerializeSource = !hide;
            SerializeVersion = !hide;
            SerializeAllowedInstruments = !hide;
            SerializeInstructions = !hide;
        }

        /// <summary>
        /// Re-enables only Units after HideSerializable, so that a compact list entry still carries
        /// its units.
        /// </summary>
        public virtual void ShowMultiAnalyteList()
        {
            SerializeUnits = true;
        }

        public virtual void Save(string strFilename, bool encrypt = false)
        {
            // Uses the runtime type rather than AnalyteBase, so derived members are serialized.
            var serializer = new XmlSerializer(this.GetType());
            var strDirectory = Path.GetDirectoryName(strFilename);
            // An empty directory part means a bare file name in the current directory. If the
            // directory does not exist, the method returns without writing anything and without
            // reporting it.
            if (strDirectory == string.Empty || Directory.Exists(strDirectory))
            {
                if (!encrypt)
                {
                    // The writer is closed only after Serialize completes; an exception thrown
                    // during serialization leaves it open.
                    TextWriter textWriter = new StreamWriter(strFilename);
                    serializer.Serialize(textWriter, this);
                    textWriter.Close();
                }
                else
                {
                    // The encrypted branch serializes into memory first, and the encryption helper
                    // is responsible for writing the file.
                    var memStream = new MemoryStream();
                    serializer.Serialize(memStream, this);
                    Encryption.EncryptFile(ref memStream, strFilename, "<encryption-password>");
                }
            }
        }

        /// <summary>
        /// Protected and parameterless so that derived types can be instantiated; XmlSerializer
        /// needs a parameterless constructor on the concrete type it creates.
        /// </summary>
        protected AnalyteBase() { }
    }
}
