/*
 * Holds one analyte's analysis setup (range limits, correction and scaling factors, calibration
 * curve, spectral filter set, reference spectra and manuals) and turns a measured Sequence into
 * one concentration. Analyze or AnalyzeAsync runs the filter set on the sequence and stores its
 * output and validity, and Concentration, GetQuality, GetErrorString, ToString(format) and
 * GetMetadata all read that stored state. Until an analysis has run, the processed sequence is
 * null, so the concentration is NaN and the quality is FAIL. The class also loads and saves itself
 * as plain or encrypted XML, builds database insert text, reads a row back, and collects format
 * problems into one AggregateException.
 */
using WelnoRio.Analysis.CalibrationCurves;
using WelnoRio.Analysis.FilterSet;
using WelnoRio.Base;
using WelnoRio.Base.Manuals;
using WelnoRio.DataStructures;
using WelnoRio.Helpers;
using WelnoRio.Spectra;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.Analytes
{
    [XmlInclude(typeof(MultiAnalyte))]
    [XmlInclude(typeof(UvVisPeakAnalyte))]
    [Serializable]
	public class Analyte : AnalyteBase, IAnalyteArithmetic, IDatabaseSerialization<Analyte>, WelnoRio.Base.ICheckFormat
    {
        /// <summary>
        /// Key passed to Encryption when decrypting in Load and encrypting in Save, so both must
        /// use the same value.
        /// </summary>
        private const String FileKeyword = "FILE_KEYWORD_PLACEHOLDER";

        /// <summary>
        /// Read by ShouldSerializeManuals; HideSerializable(true) clears it, so Manuals is left out
        /// of later XML output.
        /// </summary>
        [XmlIgnore]
        [NonSerialized]
        private bool SerializeManuals = true;

        /// <summary>
        /// Either an IParameterCalibrationCurve or an ISequenceCalibrationCurve; Concentration
        /// gives NaN for null or any other kind.
        /// </summary>
        protected BaseCalibrationCurve m_calCurve;
        /// <summary>
        /// Also reached through the FilterSet property, which hands out this same instance.
        /// </summary>
        protected SpectralFilterSet    m_sfSet;

        [Category("Analysis range")]
        [Description("Minimum")]
        [Browsable(true)]
        public virtual double Min { get; set; }

        /// <summary>
        /// The default of double.MaxValue is what CheckFormat treats as "not set".
        /// </summary>
        [Category("Analysis range")]
        [Description("Maximum")]
        [Browsable(true)]
        public virtual double Max { get; set; } = double.MaxValue;

        [Category("Correction and scaling")]
        [Description("Correction")]
        [Browsable(true)]
        public virtual double CorrectionFactor { get; set; } = 1.0;

        [Category("Correction and scaling")]
        [Description("Scale")]
        [Browsable(true)]
        public virtual double ScalingFactor { get; set; } = 1.0;

        [Category("Correction and scaling")]
        [Description("Deviation")]
        [Browsable(true)]
        public virtual float AllowedDeviation { get; set; } = 100.0f;

		public virtual BaseCalibrationCurve CalibrationCurve
		{
			get { return m_calCurve; }
			set { m_calCurve = value; }
		}
		public SpectralFilterSet FilterSet
		{
			get { return m_sfSet; }
			set { m_sfSet = value; }
		}

        [Category("User information")]
        [Description("Overlay spectra")]
        public List<CompressedSpectrum> Spectra { get; set; }

		[Category("User information")]
		[Description("Interfering spectra")]
		public List<CompressedSpectrum> Interferences { get; set; }

		[Category("User information")]
		[Description("Manuals")]
		public List<Manual> Manuals { get; set; }

        /// <summary>
        /// Output of the last Analyze or AnalyzeAsync call; null until one has run.
        /// </summary>
        [Browsable(false)]
        protected Sequence m_seq; 
        public Sequence GetProcessedSequence()
        {
            return m_seq;
        }

        /// <summary>
        /// IAnalyteArithmetic.Count
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public override int Count
        {
            // A single analyte reports one result, matching the one-element arrays from Analyze
            // and GetNameArray.
            get
            {
                return 1;
            }
        }

		public virtual Boolean ShouldSerializeFilterSet()
		{
			return true;
		}

		public virtual Boolean ShouldSerializeSpectra()
		{
			return true;
		}

		public virtual Boolean ShouldSerializeMax()
		{
			return true;
		}
		public virtual Boolean ShouldSerializeMin()
		{
			return true;
		}
		public virtual Boolean ShouldSerializeAllowedDeviation()
		{
			return true;
		}
		public virtual Boolean ShouldSerializeScalingFactor()
		{
			return true;
		}
		public virtual Boolean ShouldSerializeCorrectionFactor()
		{
			return true;
		}

		/// <summary>
		/// Unlike the other ShouldSerialize methods, this one can be switched off through
		/// HideSerializable.
		/// </summary>
		public virtual Boolean ShouldSerializeManuals()
		{
			return SerializeManuals;
		}
		public override void HideSerializable(Boolean hide = true)
		{
			SerializeManuals = !hide;
            base.HideSerializable(hide);
        }

        /// <summary>
        /// Starts valid with an empty filter set and spectra list, so ToString, Analyze and
        /// CheckFormat do not meet null members on a fresh object.
        /// </summary>
        public Analyte()
		{
            SpectrometerSettings = new SpectrometerParameters(1000, 1, true, false, SpectrometerParameters.PowerLevelEnum.HIGH, false);

			m_bValid = true;

			m_sfSet = new SpectralFilterSet();
            Spectra = new List<CompressedSpectrum>();
        }
        public Analyte DeepCopy()
        {
            return ObjectCopier.Clone(this);
        }

		/// <summary>
		/// Mechanism by which the analyte should be scaled so that it is expressed
		///    in units in which 
		/// </summary>
		/// <returns></returns>
		public double Scale()
		{
            return Units.Scale();
		}

		public override String ToString()
		{
			return Name ?? "";
		}
		/// <summary>
		/// The checks run in order: a cancelled filter set returns the fatal error text for every
		/// format, then "ONR" returns only the error text when quality fails and bFailFlags is set.
		/// Other formats print the concentration times Scale(). "O-" prints only the rounded
		/// number, "O" and "OS" print the name followed by the number and any error, "R" prints the
		/// number and the units without the name, and any other format gives just "Name: ".
		/// </summary>
		public virtual String ToString(String format, Boolean bFailFlags = true)
		{
			String strConcentration;

            // If the analysis failed, print a warning nevertheless
            if (m_sfSet.Cancel)
            {
                // Cancel is expected to come with a FatalErrorMessage entry in the filter set
                // parameters.
                String strError = m_sfSet.Parameters["FatalErrorMessage"];
                return " * Analysis failed: " + strError;
            }
            // Uses the non-short-circuit &, so the FAIL comparison and bFailFlags are both
            // evaluated.
            if (format == "ONR" && GetQuality() == Quality.FAIL & bFailFlags)
            {
                return " * " + GetErrorString();
            }

            //analyie concnetration
            Double dConcentration = Concentration();

            //scale concentration
            double scaledConcentration = dConcentration * Scale();


            if (format == "O-")
			{
				return scaledConcentration.ToString("0");
            }

            strConcentration = m_strName + ": ";

            if (format == "O")
			{ 
				// The "0" format rounds to a whole number, so 12.6 prints as "Name: 13".
				strConcentration += scaledConcentration.ToString("0");

				if (GetQuality() == Quality.FAIL & bFailFlags)
					strConcentration += " * " + GetErrorString();
            }
			else if (format == "OS")
			{
				strConcentration += scaledConcentration.ToStringWithSignificantFigures(2);
				if (GetQuality() == Quality.FAIL & bFailFlags)
					strConcentration += " * " + GetErrorString();
			}
			else if (format == "R")
			{
				strConcentration = scaledConcentration.ToStringWithSignificantFigures(2) + " " + Units;
			}
            return strConcentration;
		}
		/// <summary>
		/// Returns null for an empty name or an unrecognised file type; the type check also decides
		/// whether the file is read as is or decrypted with FileKeyword first.
		/// </summary>
		public static Analyte Load(String strFilename)
		{
            if (string.IsNullOrEmpty(strFilename))
            {
                return null;
            }

			Analyte an = null;

			Encryption.FileType ft = Encryption.GetFileType(strFilename);
			if (ft == Encryption.FileType.FT_NOT_RECOGNIZED)
				return null;
			
			TextReader sr=null;
			Type[] extraTypes = null;
			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(Analyte), extraTypes);
                sr = (ft == Encryption.FileType.FT_UNENCRYPTED) ?
					new StreamReader(strFilename) :
					new StreamReader(WelnoRio.Base.Encryption.DecryptFile(strFilename, FileKeyword));
				an = (Analyte)xs.Deserialize(sr);
			}
			catch (Exception e)
			{
				// Only failures that carry an inner exception are raised again, as
				// InvalidDataException with the inner message; any other failure leaves the method
				// returning null.
				if (e.InnerException != null)
				{
					an = new Analyte();
					throw new InvalidDataException(WelnoRio.Helpers.Messages.Error(string.Format(CommonResources.InvalidAnalyteFileFormat, e.InnerException.Message ?? "")));
				}
			}
			finally
			{
                // The reader is closed whether or not deserialization succeeded.
                if (sr != null)
                {
                    sr.Close();
                }

			}
			return an;
		}

		/// <summary>
		/// With encrypt set, the XML is first written to a memory stream and Encryption.EncryptFile
		/// writes the file; otherwise the XML is written straight to the file as text.
		/// </summary>
		public override
		void Save(String strFilename, Boolean encrypt = false)
		{
            // A filename whose directory does not exist is ignored silently; serialization and
            // write errors are written to the console and thrown on to the caller.
            string strDirectory = Path.GetDirectoryName(strFilename);
            // A bare filename has an empty directory part and is written to the current directory.
            if (!string.IsNullOrEmpty(strDirectory) && Directory.Exists(strDirectory) == false)
            {
                return;
            }

            try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(Analyte));
				if (encrypt == false)
				{
					// Encryption not enabled
					TextWriter writer = new StreamWriter(strFilename);
					serializer.Serialize(writer, this);
					writer.Close();
				}
				else
				{
					MemoryStream fs = new MemoryStream();
					serializer.Serialize(fs, this);

					Encryption.EncryptFile(ref fs, strFilename, FileKeyword);
				}
			}
			catch (Exception e)
			{
                Console.WriteLine(Messages.Error(e.Message));
                throw;
			}
		}

		/// <summary>
		/// Feeds the sequence through the filter set, keeps its output for later calls, and sets
		/// validity from the quality filters. The one-element array holds the raw concentration,
		/// before the Units scale used for display.
		/// </summary>
		public virtual Double[] Analyze(Sequence seq)
		{
			m_sfSet.input = seq;
            m_sfSet.Process(null);

            // Output by SpectralFilterSet contains (i) a short sequence that ended where the invalid starts after the analysis was aborted,
            // or (ii)the complete input sequence if the anlaysis was performed from start to end.
            m_seq = m_sfSet.output;

            // The property SpectralFilterSet.Cancel defines if the result of Process is valid.

            m_bValid = CheckValidSpectralFilterSet(m_sfSet);

			return new Double[1] { Concentration() };
		}

        public virtual async Task<Double[]> AnalyzeAsync(Sequence seq)
        {
            m_sfSet.input = seq;
            await m_sfSet.ProcessAsync();

            // Output by SpectralFilterSet contains (i) a short sequence that ended where the invalid starts after the analysis was aborted,
            // or (ii)the complete input sequence if the anlaysis was performed from start to end.
            m_seq = m_sfSet.output;

            // The property SpectralFilterSet.Cancel defines if the result of Process is valid.

            m_bValid = CheckValidSpectralFilterSet(m_sfSet);

            return new Double[1] { Concentration() };
        }

        /// <summary>
        /// True when no SpectralQualityFilter reports m_bValid false, including when the list has
        /// no quality filters at all.
        /// </summary>
        protected Boolean CheckValidSpectralFilterSet(SpectralFilterSet sfs)
        {
            return !sfs.SpectralFilterSetList.OfType<SpectralQualityFilter>().Select(filter => filter.m_bValid).Any(b => !b);
        }


        /// <summary>
        /// Note that this method will accept the name for which the spectral filter set is requested, but
        /// because it is in analyte rather than a collection of analytes, the name is ignored.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual SpectralFilterSet GetFilterSetByName(String name)
        {
            return ObjectCopier.Clone(FilterSet);
        }

        /// <summary>
        /// Note that this method will accept the name fo which the spectral filter set is given, but
        /// because it is an analyte rather than a collection of analytes, the name is ignored. This set
        /// will therefore always be the generic "(none)" case.
        /// </summary>
        /// <param name="name"></param>
        public virtual void SetFilterSet(SpectralFilterSet sfs, String name = null)
        {
            m_sfSet = ObjectCopier.Clone(sfs);
        }
        public virtual String[] GetNameArray()
        {
            return new String[1] { Name };
        }

        /// <summary>
        /// From the calibration curve and the sequence, calculate the analyte concentration.
        /// </summary>
        /// <returns></returns>
        private Double Concentration()
        {
            if (m_calCurve == null || m_seq == null)
            {
                return Double.NaN;
            }
            if (m_calCurve is IParameterCalibrationCurve)
            {
                return (m_calCurve as IParameterCalibrationCurve).Calculate(m_sfSet.Parameters) * 1.0e-6 * CorrectionFactor * ScalingFactor;
            }
            else if (m_calCurve is ISequenceCalibrationCurve)
            {
                return (m_calCurve as ISequenceCalibrationCurve).Calculate(m_seq) * 1.0e-6 * CorrectionFactor * ScalingFactor;
            }
            return Double.NaN;
        }

        /// <summary>
        /// A missing processed sequence fails first, then any failed quality filter, and only then
        /// is the stored validity flag checked.
        /// </summary>
        public virtual Quality GetQuality()
		{
			if (m_seq == null)
			{
				return Quality.FAIL;
            }
            if (!string.IsNullOrEmpty(GetErrorString()))
            {
                return Quality.FAIL;
            }
            if (m_bValid == true)
            {
                return Quality.PASS;
            }
            return Quality.FAIL;
        }

        /// <summary>
        /// Analyte invalidation might not happen explicitly, but be due to an error
        /// state, so need to check for that.
        /// </summary>
        /// <returns></returns>
        public virtual String GetErrorString(String Name = "")
        {
            String[] strErrors = (from sf in m_sfSet.SpectralFilterSetList
                                 where sf is SpectralQualityFilter
                                 where (sf as SpectralQualityFilter).m_bValid == false
                                 select (sf as SpectralQualityFilter).ErrorMessage).ToArray();

            return String.Join("; ", strErrors);
        }

        public static Analyte FromXml(String xml)
        {
            return XmlStringSerialization.Deserialize<Analyte>(xml);
		}

		public virtual String ToXmlString()
		{
			return XmlStringSerialization.Serialize(this, true);
		}

		/// <summary>
		/// XmlSerializer writes to a stream in UTF-8 by default, which is the encoding Select uses
		/// to read the xml column back.
		/// </summary>
		public Byte[] ToXmlUTF8ByteArray()
		{
            XmlSerializer xs = new XmlSerializer(typeof(Analyte));
            MemoryStream ms = new MemoryStream();
            xs.Serialize(ms, this); 
            return ms.ToArray();
        }

        #region IDatabaseSerialization
        [Browsable(false)]
        public string IDColumnName { get { return "id"; } }

        [Browsable(false)]
        public string TableName { get { return "analysis_analytes"; } }

        /// <summary>
        /// The whole analyte goes into the xml column, next to separate identifying columns, and
        /// DictionaryToSQL builds the column and value text.
        /// </summary>
        public string Insert(int n = -1)
        {
            String strXml = ToXmlString();

            Dictionary<String, String> dictionary = new Dictionary<string, string>
            {
                {"ufid", this.UFID },
                {"upid", this.UPID },
                {"version", this.Version },
                {"part_number", this.PartNumber },
                {"date", this.Date },
                {"name", this.Name },
                {"units", this.Units },
                {"xml", strXml }
            };
            return "INSERT INTO analysis_analytes " + dictionary.DictionaryToSQL() + ";";
        }


        /// <summary>
        /// Reads only the first row, so an empty table makes the row lookup throw. With an xml
        /// column the bytes are decoded as UTF-8 and fully deserialized; without it only the
        /// identifying fields are filled in.
        /// </summary>
        public Analyte Select(DataTable table)
        {
            if (table.Columns.Contains("xml"))
            {
                return Analyte.FromXml(Encoding.UTF8.GetString(table.Rows[0]["xml"] as byte[]));
            }
            else
            {
                return new Analyte
                {
                    Name = table.Rows[0]["name"].ToString(),
                    Units = table.Rows[0]["units"].ToString(),
                    Version = table.Rows[0]["version"].ToString(),
                    Date = table.Rows[0]["date"].ToString(),
                    PartNumber = table.Rows[0]["part_number"].ToString(),
                    UFID = table.Rows[0]["ufid"].ToString(),
                    UPID = table.Rows[0]["upid"].ToString()
                };
            }
        }
        #endregion

        #region ICheckFormat
        /// <summary>
        /// Every check runs and each problem is collected, so a single AggregateException reports
        /// all of them at once instead of stopping at the first. The checks of nested settings and
        /// of the filter set are wrapped so that their exceptions are added to the list.
        /// </summary>
        public void CheckFormat()
        {
            List<Exception> exceptions = new List<Exception>();

            // analyte items
            if (string.IsNullOrEmpty(PartNumber))
            {
                exceptions.Add(new CheckFormatException("Part number required"));
            }
            // Min defaults to 0, so an analyte whose minimum was never set fails this check.
            if (Min <= 0.0)
            {
                exceptions.Add(new CheckFormatException("Minimum value too low. Is it set?"));
            }
            if (Max == double.MaxValue)
            {
                exceptions.Add(new CheckFormatException("Maximum value too high. Is it set?"));
            }
            if (string.IsNullOrEmpty(Version))
            {
                exceptions.Add(new CheckFormatException("Version number required"));
            }
            if (string.IsNullOrEmpty(Units))
            {
                exceptions.Add(new CheckFormatException("Units required"));
            }
            if (string.IsNullOrEmpty(Name) || Name == "(none)")
            {
                exceptions.Add(new CheckFormatException("Name required"));
            }
            // Part numbers containing "CP" are exempt from the manuals requirement.
            if ((Manuals == null || Manuals.Count == 0) && PartNumber?.Contains("CP") != true)
            {
                exceptions.Add(new CheckFormatException("No manuals embedded"));
            }
            if (Spectra.Count == 0)
            {
                exceptions.Add(new CheckFormatException("No overlay spectra included"));
            }

            if (FocusSettings != null)
            {
                try
                {
                    FocusSettings.CheckFormat();
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                }
            }

            if (SpectrometerSettings != null)
            {
                try
                {
                    SpectrometerSettings.CheckFormat();
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                }
            }
            else
            {
                exceptions.Add(new CheckFormatException("Spectrometer Settings not defined"));
            }

            if (FilterSet != null)
            {
                try
                {
                    FilterSet.CheckFormat();
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                }

                try
                {
                    RequiredFilterCheck.CheckFormat(FilterSet);
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                }
            }
            else
            {
                exceptions.Add(new CheckFormatException("FilterSet not defined"));
            }

            if (exceptions.Count > 0)
            {
                throw new AggregateException("Analyte.FormatCheck", exceptions);
            }
        }

        public void FixFormat()
        {

        }
        
        /// <summary>
        /// Returns 0 when CheckFormat passes. Otherwise it counts the flattened inner exceptions,
        /// since nested CheckFormat calls may themselves throw aggregates, and with an output name
        /// such as "data/x.ana" it writes the numbered list to "data/Errors.x.ana.txt". Exceptions
        /// other than AggregateException pass to the caller.
        /// </summary>
        public virtual int GetErrorCount(string outputFileName = null, bool silent = false, string name = "")
        {
            int errorCount = 0;
            try
            {
                CheckFormat();
            }
            catch (AggregateException aex)
            {
                AggregateException ae = aex.Flatten();
                int k = 1;
                errorCount = ae.InnerExceptions.Count();

                StringBuilder sb = new StringBuilder();
                sb.AppendLine($"There are {errorCount} errors in this analyte file:");
                foreach (var e in ae.InnerExceptions)
                {
                    sb.AppendLine($"Error {k++}: {e.Message} {Environment.NewLine}");
                }

                if (outputFileName != null)
                {
                    string path = Path.GetDirectoryName(outputFileName);
                    string fn = Path.GetFileName(outputFileName);
                    string ofn = "Errors." + fn + ".txt";
                    File.WriteAllText(Path.Combine(path, ofn), sb.ToString());
                }
            }

            return errorCount;
        }
        #endregion

        public virtual SequenceMetadata GetVersionMetadata()
        {
            SequenceMetadata metadata = new SequenceMetadata();
            metadata.Add("analyte_version", this.Version);
            metadata.Add("analyte_UFID", this.UFID);
            metadata.Add("analyte_UPID", this.UPID);

            return metadata;
        }


        /// <summary>
        /// fit_conc is the Units-scaled concentration rounded to a whole number, and the filter set
        /// parameters' metadata is appended through the + operator.
        /// </summary>
        public virtual SequenceMetadata GetMetadata()
        {
            SequenceMetadata metadata = new SequenceMetadata();
            metadata.Add("analyte_name", this.Name);
            metadata.Add("fit_conc", (Concentration() * Scale()).ToString("0"));

            return metadata + this.FilterSet.Parameters.GetMetadata();
        }
    }
}
