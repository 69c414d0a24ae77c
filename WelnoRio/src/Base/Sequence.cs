/*
 * Holds one measurement sequence: an ascending wavenumber axis, a top-level background spectrum, a
 * list of spectra that each carry data and background values, and descriptive strings with four
 * calibration points. WavenumberToIndex maps a wavenumber to a position on the axis. The indexer,
 * GetRange and the CSV writer all assume each spectrum's lists line up with that axis. The
 * sequence is written and read as XML files and strings, as CSV, and through a binary formatter
 * whose reads are limited by a nested binder. It also builds an SQL insert from its header fields
 * and rebuilds those fields from the first row of a query result.
 */
using WelnoRio.DataStructures;
using WelnoRio.Helpers;

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml.Serialization;

namespace WelnoRio.Base
{
    /// <summary>
    /// Marked serializable so the binary formatter can write and read it; the XML attributes on the
    /// members set the names used in the XML form.
    /// </summary>
    [Serializable]
    public class Sequence : IDatabaseSerialization<Sequence>
    {
        [XmlAttribute("serial_number")]
        public string m_strSerialNumber;

        [XmlAttribute("test_type")]
        public string m_strTestType;

        [XmlAttribute("target")]
        public string m_strTarget;

        [XmlAttribute("known_conc")]
        public string m_strKnownConc;

        [XmlAttribute("fit_conc")]
        public string m_strFitConc;

        [XmlAttribute("orc_rev")]
        public string m_strOrcRev { get; set; }

        [XmlAttribute("sample_num")]
        public string m_strSampleNum;

        [XmlAttribute("cartridge_num")]
        public string m_strCartridgeNum;

        [XmlAttribute("pixel_start")]
        public int m_nPixelStart;

        [XmlAttribute("pixel_length")]
        public int m_nPixelLength;

        /// <summary>
        /// Mirrors Count; any value assigned to it is discarded, so a stored count never changes
        /// the spectra list.
        /// </summary>
        [XmlAttribute("data_count")]
        private int m_nCount { get => Count; set {} }

        /// <summary>
        /// Exposes the calibration points as one space-separated string, such as "1.2 3.0 0.0 0.0 "
        /// for points {1.2, 3, 0, 0}; each value gets one decimal place and a trailing space.
        /// </summary>
        [XmlAttribute("cal_peaks")]
        public string m_strCalPeaks
        {
            get
            {
                string strCalPeaks = "";
                foreach (var cal in m_dblCalibrationPoints)
                {
                    strCalPeaks += (cal.ToString("0.0", CultureInfo.InvariantCulture) + " ");
                }
                return strCalPeaks;
            }
            set
            {
                // Splitting on single spaces and dropping blank tokens lets doubled or trailing
                // spaces through, so the getter's output parses back; tokens fill the array from
                // index 0, and slots past the last token keep their old values.
                List<string> strPoints = value.Split(' ').ToList();
                strPoints.RemoveAll(str => string.IsNullOrWhiteSpace(str));
                for (int i = 0; i < strPoints.Count; i++)
                {
                    // A token that fails to parse leaves 0 in its slot, since TryParse writes 0 on
                    // failure.
                    double.TryParse(strPoints[i], NumberStyles.Float, CultureInfo.InvariantCulture, out m_dblCalibrationPoints[i]);
                }
            }
        }

        /// <summary>
        /// Four slots by default; the cal_peaks setter writes into this array rather than replacing
        /// it.
        /// </summary>
        [XmlAttribute("calibration_points")]
        public double[] m_dblCalibrationPoints = new double[4];

        /// <summary>
        /// Shared x axis for every spectrum; List.BinarySearch in WavenumberToIndex expects it
        /// sorted ascending.
        /// </summary>
        [XmlArray("wn"), XmlArrayItem("w")]
        public List<double> m_nWavenumbers { get; set; }

        [XmlElement("notes")]
        public string m_strNotes { get; set; }

        /// <summary>
        /// Sequence-wide background, separate from the m_sBkg list that each spectrum in
        /// m_spectraData carries.
        /// </summary>
        [XmlElement("bkg")]
        public Spectrum m_spectraBackground;

        [XmlElement("data")]
        public List<Spectrum> m_spectraData = new List<Spectrum>();

        [XmlElement("db_notes")]
        public string m_strDbNotes { get; set; }

        private SequenceMetadata m_seqMetadata = new SequenceMetadata();
        public SequenceMetadata Metadata { get => m_seqMetadata; set => m_seqMetadata = value; }

        public Sequence()
        {
            m_nWavenumbers = new List<double>();
        }

        /// <summary>
        /// Creates a new deep copy of the sequence
        /// </summary>
        /// <returns>A new Sequence equal to this one</returns>
        public Sequence DeepCopy()
        {
            return ObjectCopier.Clone(this);
        }

        [XmlIgnore]
        public int Count
        {
            get
            {
                // A null spectra list counts as zero spectra rather than throwing.
                return m_spectraData?.Count ?? 0;
            }
        }

        [XmlIgnore]
        public int DataLength
        {
            get
            {
                if (Count == 0)
                {
                    return 0;
                }
                // Only the first spectrum is measured, so this reports a common length only while
                // all spectra match it.
                return m_spectraData[0].m_sData?.Count ?? 0;
            }
        }

        private void Reset()
        {
            m_spectraData.Clear();
        }

        /// <summary>
        /// Returns the index of an exact match, or else the first wavenumber above the value,
        /// clamped to the last index; for axis [100, 200, 300], 200 gives 1, 250 gives 2, 50 gives
        /// 0 and 400 gives 2.
        /// </summary>
        public int WavenumberToIndex(double dblWavenumber)
        {
            int nLocation = 0;

            if (m_nWavenumbers.Count == 0)
            {
                // An empty axis returns int.MinValue, so callers must check for it before
                // indexing.
                return int.MinValue;
            }

            try
            {
                nLocation = m_nWavenumbers.BinarySearch(dblWavenumber);
                if (nLocation < 0)
                {
                    // A miss returns the bitwise complement of the insertion point, for example -3
                    // for 250 on [100, 200, 300]; complementing gives 2.
                    nLocation = ~nLocation;
                }

                // A value above the whole axis has insertion point Count, which is pulled back to
                // the last valid index.
                if (nLocation >= m_nWavenumbers.Count())
                {
                    nLocation = m_nWavenumbers.Count() - 1;
                }
            }
            catch 
            {
                nLocation = 0;
            }

            return nLocation;
        }

        /// <summary>
        /// Interpolates the data for a given spectrum index to determine the value of data for a given
        /// wavenumber. If no index is provided then the last spectrum in the sequence is used.
        /// </summary>
        /// <param name="dWn">The wavenumber to interpolate the data for</param>
        /// <param name="nSpectrumNumber">The spectrum number to interpolate for</param>
        /// <param name="bkg">Whether to interpolate the background data instead of the spectrum data</param>
        /// <returns>The interpolated value</returns>
        public double this[double dWn, int nSpectrumNumber = -1, bool bkg = false]
        {
            get
            {
                if (m_spectraData.Count == 0)
                {
                    return 0.0;
                }

                if (m_nWavenumbers.Count == 0)
                {
                    return 0.0;
                }

                // -1 selects the last spectrum; any other number is used as a list index directly.
                var spectrum = nSpectrumNumber == -1 ? m_spectraData.Last() : m_spectraData[nSpectrumNumber];

                // When background is asked for and the chosen spectrum has none, the result is 0
                // instead of an index error.
                if (bkg)
                {
                    if (spectrum.m_sBkg.Count == 0)
                    {
                        return 0.0;
                    }
                }

                // Only the data list is checked against the axis length; the background list is
                // read with the same indexes.
                if (m_nWavenumbers.Count != spectrum.m_sData.Count)
                {
                    throw new ArgumentOutOfRangeException("Wavenumber count does not equal the data count");
                }

                // Uses the axis point at or above dWn and the one before it; for axis [100, 200]
                // and data [10, 30], 150 gives index 1 and prior 0.
                var nLocation = WavenumberToIndex(dWn);
                var nPrior = nLocation - 1;

                if (nLocation > m_nWavenumbers.Count)
                {
                    return 0.0;
                }
                else if (nPrior < 0)
                {
                    return bkg ? spectrum.m_sBkg[nLocation] : spectrum.m_sData[nLocation];
                }

                double priorY = 0.0, currY = 0.0;
                if (!bkg)
                {
                    priorY = spectrum.m_sData[nPrior];
                    currY = spectrum.m_sData[nLocation];
                }
                else
                {
                    priorY = spectrum.m_sBkg[nPrior];
                    currY = spectrum.m_sBkg[nLocation];
                }
                double priorX = m_nWavenumbers[nPrior];
                double currX = m_nWavenumbers[nLocation];

                // Straight line through the two neighbours: in the example, m = (30 - 10) / (200 -
                // 100) = 0.2 and b = 10 - 0.2 * 100 = -10, so 150 gives 20. Above the axis, the
                // index is clamped to the last point, so the value extends the line through the
                // last two points.
                double m = (currY - priorY) / (currX - priorX);
                double b = priorY - m * priorX;
                return m * dWn + b;
            }
        }

        /// <summary>
        /// Takes the spectrum at index n and returns it as a new sequence
        /// </summary>
        /// <param name="n">The index of the spectrum to return from the sequence</param>
        /// <returns>A new sequence copy containing only the spectrum at index n of this one</returns>
        public Sequence Take(int n)
        {
            // When there are no spectra, or n is at or past the end, the same instance is returned
            // rather than a copy.
            if (m_spectraData.Count == 0)
            {
                return this;
            }

            if (m_spectraData.Count <= n)
            {
                return this;
            }

            // Clones the whole sequence, then swaps its spectra for a separately cloned copy of
            // spectrum n, so the result has one spectrum and keeps all header fields.
            var seqSequence = ObjectCopier.Clone(this);
            var spectra = ObjectCopier.Clone(m_spectraData[n]);

            seqSequence.m_spectraData.Clear();
            seqSequence.m_spectraData.Add(spectra);
            return seqSequence;
        }

        /// <summary>
        /// Takes the last item in a sequence and returns it as a new sequence
        /// </summary>
        /// <returns>A new sequence copy of the last item in this sequence</returns>
        public Sequence Last()
        {
            // On an empty sequence the index is -1, but Take's empty check returns this sequence
            // before the index is used.
            return Take(m_spectraData.Count - 1);
        }

        /// <summary>
        /// Gets a new sequence copy containing wavenumbers and data in the specified range
        /// </summary>
        /// <param name="nStartWavenumber">The wavenumber to start the copy at</param>
        /// <param name="nEndWavenumber">The wavenumber to end the copy at</param>
        /// <returns>A new sequence with wavenumbers and spectrum data starting in the range [nStartWavenumber : nEndWavenumber]</returns>
        public Sequence GetRange(int nStartWavenumber, int nEndWavenumber)
        {
            // Both ends go through WavenumberToIndex, and the range stops before the end index;
            // for axis [100, 200, 300, 400], 150 to 350 maps to indexes 1 and 3 and keeps [200,
            // 300]. An exact end of 400 also maps to 3, so the end point is never included.
            var seqResult = DeepCopy();
            var nStart = WavenumberToIndex(nStartWavenumber);
            var nStop = WavenumberToIndex(nEndWavenumber);
            seqResult.m_nWavenumbers = m_nWavenumbers.GetRange(nStart, nStop - nStart);
            // The top-level background is cut to the same window so it stays aligned with the new
            // axis.
            seqResult.m_spectraBackground.m_sData = m_spectraBackground.m_sData.GetRange(nStart, nStop - nStart);
            for (int i = 0; i < seqResult.m_spectraData.Count; i++)
            {
                // Spectra with empty data or background lists keep the copies made by DeepCopy for
                // those lists.
                if (m_spectraData[i].m_sData.Count > 0)
                {
                    seqResult.m_spectraData[i].m_sData = m_spectraData[i].m_sData.GetRange(nStart, nStop - nStart);
                }
                if (m_spectraData[i].m_sBkg.Count > 0)
                {
                    seqResult.m_spectraData[i].m_sBkg = m_spectraData[i].m_sBkg.GetRange(nStart, nStop - nStart);
                }
            }
            return seqResult;
        }

        public void SerializeCsv(string strFilename)
        {
            TextWriter textWriter = new StreamWriter(strFilename);

            int nWnLength = m_nWavenumbers.Count;
            var spectra = m_spectraData;

            StringBuilder sb = new StringBuilder();
            // Header row: a Wavenumber column, then a background column and a data column for each
            // spectrum; each row, including the header, ends with a trailing comma.
            sb.Append("Wavenumber,");
            for (int i = 0; i < spectra.Count; i++)
            {
                // Timestamps in the headers are formatted in the current culture, while the
                // numbers in the rows use the invariant culture.
                sb.Append(string.Format("{0} bkg ({1}ms),", spectra[i].m_dtTimestamp, spectra[i].m_nIntegrationTime));
                sb.Append(string.Format("{0} data ({1}ms),", spectra[i].m_dtTimestamp, spectra[i].m_nIntegrationTime));
            }
            textWriter.WriteLine(sb);

            StringBuilder sbLine = new StringBuilder();;
            for (int i = 0; i < nWnLength; i++)
            {
                sbLine.Clear();
                sbLine.Append(m_nWavenumbers[i].ToString("0.0", CultureInfo.InvariantCulture) + ",");
                for (int j = 0; j < spectra.Count; j++)
                {
                    // A background or data list whose length differs from the axis is written as 0
                    // in every row, which keeps the columns aligned.
                    sbLine.Append(spectra[j].m_sBkg.Count == nWnLength ? string.Format(CultureInfo.InvariantCulture, "{0}," , spectra[j].m_sBkg[i]) : "0,");
                    sbLine.Append(spectra[j].m_sData.Count == nWnLength ? string.Format(CultureInfo.InvariantCulture, "{0}," , spectra[j].m_sData[i]) : "0,");
                }
                textWriter.WriteLine(sbLine);
            }
            textWriter.Close();
        }

        private void BinarySerialize(string strFilename, string strPath)
        {
            // Writes to strFilename plus ".ond" under strPath; FileMode.Create replaces an
            // existing file.
            FileStream fileStream = new FileStream(Path.Combine(strPath, strFilename + ".ond"), FileMode.Create);
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(fileStream, this);
            fileStream.Close();
        }

        public void SerializeXml(string filename)
        {
            try
            {
                TextWriter textWriter = new StreamWriter(filename);
                XmlSerializer serializer = new XmlSerializer(typeof(Sequence));
                serializer.Serialize(textWriter, this);
                textWriter.Close();
            }
            catch
            {
                throw;
            }
        }

        public static string GetFilenameWithoutExtension(string strCartridgeNumber, DateTime date)
        {
            // Builds "(cartridge) date -- time" from the resource date and time formats;
            // SerializeAll uses it both as the folder name and as the XML file name.
            return "(" + strCartridgeNumber + ") " + date.ToString(BaseResources.DateFormat) + " -- " + date.ToString(BaseResources.TimeFormat);
        }

        public string SerializeAll(string strDataPath, List<string> strNotes = null, string CartridgeNumber = "")
        {
            DateTime dt = DateTime.Now;
            // The current time makes the name, so each call normally gets its own folder.
            string strSubFilename = GetFilenameWithoutExtension(CartridgeNumber, dt);
            try
            {
                if (!Directory.Exists(strDataPath))
                {
                    Directory.CreateDirectory(strDataPath);
                }

                string strFullPath = Path.Combine(strDataPath, strSubFilename);
                if (!Directory.Exists(strFullPath))
                {
                    Directory.CreateDirectory(strFullPath);
                }

                // Notes replace m_strNotes, one per line, only when a non-empty list is given;
                // otherwise the existing notes are saved as they are.
                if (strNotes?.Count() > 0)
                {
                    StringBuilder sbNotes = new StringBuilder();
                    foreach (var note in strNotes)
                    {
                        sbNotes.AppendLine(note);
                    }
                    m_strNotes = sbNotes.ToString();
                }

                this.SerializeXml(Path.Combine(strFullPath, strSubFilename + ".xml"));
            }
            catch (Exception ex)
            {
                // Failures are only printed, and the name is still returned even when no file was
                // written.
                Console.WriteLine("Error creating data directory: " + ex.Message);
            }

            return strSubFilename;
        }

        public void BinaryDeserialize(string strFilename)
        {
            try
            {
                // Open fileStream passed
                FileStream fileStream = new FileStream(strFilename, FileMode.Open);

                // Create binaryFormatter and deserialize the sequence; only a sequence's own types
                // are built from the file
                BinaryFormatter binaryFormatter = new BinaryFormatter { Binder = new SequenceBinder() };
                // The binder rejects any type outside the sequence's own set by throwing, which
                // lands in the empty catch and leaves this instance unchanged.
                Sequence objBinary = (Sequence)binaryFormatter.Deserialize(fileStream);

                // close fileStream
                CopyFrom(objBinary);
                // CopyFrom runs before Close, so a successful read fills this instance even if
                // closing later fails.
                fileStream.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Binds only the types a saved sequence holds: the sequence, its spectra and metadata, and
        /// lists and arrays of these or of numbers; any other type in the file stops the read.
        /// </summary>
        private sealed class SequenceBinder : SerializationBinder
        {
            /// <summary>
            /// Element types that a sequence file may contain; arrays and List&lt;&gt; of these are
            /// accepted through IsAllowed.
            /// </summary>
            private static readonly Type[] s_types = { typeof(Sequence), typeof(Spectrum), typeof(SequenceMetadata), typeof(SpectrumMetadata), typeof(Metadata), typeof(double), typeof(string) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Resolves the name with its assembly; a name that resolves to no type is rejected
                // in the same way as a type outside the set.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Type not allowed in a sequence file: " + typeName);
                }
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Unwraps arrays and List<> recursively, so double[] and List<Spectrum> pass while
                // a Dictionary or any other generic type fails.
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return IsAllowed(type.GetGenericArguments()[0]);
                }
                return s_types.Contains(type);
            }
        }

        /// <summary>
        /// Copies references rather than contents, so this instance takes over the lists and
        /// spectra of the read object; the calibration string needs no copy because it is derived
        /// from m_dblCalibrationPoints.
        /// </summary>
        private void CopyFrom(Sequence data)
        {
            m_nWavenumbers = data.m_nWavenumbers;
            m_strNotes = data.m_strNotes;
            m_dblCalibrationPoints = data.m_dblCalibrationPoints;
            m_nPixelStart = data.m_nPixelStart;
            m_nPixelLength = data.m_nPixelLength;
            m_strKnownConc = data.m_strKnownConc;
            m_strFitConc = data.m_strFitConc;
            m_strOrcRev = data.m_strOrcRev;
            m_strSerialNumber = data.m_strSerialNumber;
            m_strTestType = data.m_strTestType;
            m_strTarget = data.m_strTarget;
            m_strSampleNum = data.m_strSampleNum;
            m_strCartridgeNum = data.m_strCartridgeNum;
            m_spectraData = data.m_spectraData;
            m_spectraBackground = data.m_spectraBackground;
            m_strDbNotes = data.m_strDbNotes;
            m_seqMetadata = data.m_seqMetadata;
        }

        public static Sequence Deserialize(string strFilename)
        {
            Sequence seqData = null;
            XmlSerializer xser = new XmlSerializer(typeof(Sequence));

            string strExtension = Path.GetExtension(strFilename);
            try
            {
                TextReader textReader = new StreamReader(strFilename);
                // If reading or parsing throws, seqData stays null and null is returned after the
                // message is printed.
                seqData = (Sequence)xser.Deserialize(textReader);
                textReader.Close();

                foreach (var spectrum in seqData.m_spectraData)
                {
                    // A spectrum whose background length differs from its data length gets a zero
                    // background of the data length, so background reads by index stay within
                    // range.
                    if (spectrum.m_sBkg.Count != spectrum.m_sData.Count)
                    {
                        spectrum.m_sBkg = Enumerable.Repeat(0.0, spectrum.m_sData.Count).ToList();
                    }
                }

                // A file with no top-level background gets one filled with zeros, sized to the
                // first spectrum's data length, or empty when there are no spectra.
                if(seqData.m_spectraBackground == null)
                {
                    int nDataLength = 0;
                    seqData.m_spectraBackground = new Spectrum();
                    if(seqData.m_spectraData.Count > 0)
                    {
                        nDataLength = seqData.m_spectraData[0].m_sData.Count;
                    }

                    seqData.m_spectraBackground.m_sData = Enumerable.Repeat(0.0, nDataLength).ToList();
                }
            }
            catch
            {
                Console.WriteLine(Messages.Error("Invalid sequence data format in " + Path.GetFileName(strFilename)));
            }
            return seqData;
        }

        /// <summary>
        /// Deserializes an xml string into a Sequence object
        /// </summary>
        /// <param name="xml">The xml string to deserialize</param>
        /// <returns>The deserialized Sequence, or null if the xml is invalid</returns>
        public static Sequence FromXml(string xml)
        {
            Sequence seq = null;
            try
            {
                // Any failure in parsing yields null instead of an exception.
                seq = XmlStringSerialization.Deserialize<Sequence>(xml);
            }
            catch
            {
                seq = null;
            }

            return seq;
        }

        /// <summary>
        /// Serializes the Sequence object to an Xml string representation
        /// </summary>
        /// <returns>The Xml string representation of this Sequence</returns>
        public string ToXml()
        {
            return XmlStringSerialization.Serialize(this, true);
        }

        public string TableName => "results_sequence";

        public string IDColumnName => "id";

        public string Insert(int nID = -1)
        {
            Dictionary<string, string> mapNameToValue = new Dictionary<string, string>
            {
                { "test_type", m_strTestType },
                { "target", m_strTarget },
                { "known_conc", m_strKnownConc },
                { "fit_conc", m_strFitConc },
                { "cartridge_num", m_strCartridgeNum },
                { "date", m_spectraData[0].m_dtTimestamp.ToString("yyyy-MM-dd HH:mm:ss") },
                { "instrument_num", m_strSerialNumber },
                { "orc_rev", m_strOrcRev },
                { "notes", m_strDbNotes },
                { "cal_peaks", m_strCalPeaks }
            };
            // Only header fields are stored; wavenumbers, spectra and pixel values are not part of
            // the row.
            return String.Format("INSERT INTO results_sequence {0};", MySQLHelpers.DictionaryToSQL(mapNameToValue));
        }

        /// <summary>
        /// Reads only the first row of the table and callable only through the interface; the
        /// result has header fields but an empty axis and no spectra.
        /// </summary>
        Sequence IDatabaseSerialization<Sequence>.Select(DataTable table)
        {
            var row = table.Rows[0];
            var strCalPeaks = row["cal_peaks"].ToString();

            // cal_peaks goes through the m_strCalPeaks setter, which parses it into the
            // calibration array; a database null converts to an empty string and leaves all four
            // points at 0.
            return new Sequence
            {
                m_strSerialNumber = row["instrument_num"].ToString(),
                m_strTestType = row["test_type"].ToString(),
                m_strTarget = row["target"].ToString(),
                m_strKnownConc = row["known_conc"].ToString(),
                m_strFitConc = row["fit_conc"].ToString(),
                m_strCartridgeNum = row["cartridge_num"].ToString(),
                m_strDbNotes = row["notes"].ToString(),
                m_strCalPeaks = row["cal_peaks"].ToString(),
                m_strOrcRev = row["orc_rev"].ToString()
            };
        }
    }
}
