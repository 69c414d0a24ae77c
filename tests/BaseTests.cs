/*
 * Unit tests for the base library: sequences written to and read back from XML, CSV and binary
 * files, analyte file encryption, a chi-squared sum, significant-figure formatting, and compressed
 * spectrum and dictionary serialization. MakeSequence builds the synthetic sequence most tests
 * start from. NewScratchFolder gives each test its own empty folder, so files never collide
 * between tests. Each test writes through the library, reads back with the matching reader, and
 * compares points and metadata with the original.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using WelnoRio.Base;
using WelnoRio.DataStructures;
using WelnoRio.Helpers;
using Xunit;

namespace WelnoRio.Tests
{
    /// <summary>
    /// WelnoRio: sequences, their files, the analyte file encryption and the serializable types.
    /// </summary>
    public class BaseTests
    {
        /// <summary>
        /// Each call makes a new folder under the temp path, named by a fresh GUID, so no two tests
        /// or two calls share files; ChartTests and SettingsDialogTests use it as well.
        /// </summary>
        internal static string NewScratchFolder()
        {
            string strPath = Path.Combine(Path.GetTempPath(), "welnorio-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strPath);
            return strPath;
        }

        /// <summary>
        /// Builds a sequence with its serial number, target and cartridge set, a flat background of
        /// 10, and nSpectra spectra that each sit on that same background.
        /// </summary>
        internal static Sequence MakeSequence(int nSpectra = 2, int nPoints = 50)
        {
            var seq = new Sequence { m_strSerialNumber = "SN-1", m_strTarget = "target", m_strCartridgeNum = "C1" };
            // Wavenumbers start at 400 and step by 10: 400, 410 … 890 for 50 points, or 400, 410,
            // 420 for 3 points.
            seq.m_nWavenumbers = Enumerable.Range(0, nPoints).Select(i => 400.0 + 10 * i).ToList();
            seq.m_spectraBackground = new Spectrum { m_sData = Enumerable.Repeat(10.0, nPoints).ToList() };
            for (int n = 0; n < nSpectra; n++)
            {
                // Spectrum n is 10 plus a Gaussian of height (n + 1) * 100 centred on point 25, so
                // with the defaults spectrum 0 tops out at 110 and spectrum 1 at 210. With only 3
                // points just the far tail is present, and every value is close to 10.
                seq.m_spectraData.Add(new Spectrum
                {
                    m_dtTimestamp = new DateTime(2026, 1, 2, 3, 4, 5 + n),
                    m_nIntegrationTime = 100,
                    m_sBkg = Enumerable.Repeat(10.0, nPoints).ToList(),
                    m_sData = Enumerable.Range(0, nPoints).Select(i => 10.0 + (n + 1) * 100 * Math.Exp(-Math.Pow(i - 25, 2) / 8)).ToList()
                });
            }
            return seq;
        }

        [Fact]
        public void SerializeAll_ThenDeserialize_GivesSamePointsAndMetadata()
        {
            var seq = MakeSequence();
            seq.Metadata.Add("operator", "tester");
            // Metadata added in two ways, by Add and by += with another metadata set, is expected
            // back in that order: operator, then site.
            seq.Metadata += new SequenceMetadata { Items = { new Metadata("site", "lab") } };
            // AddNonEmpty is given one empty value, and the read-back spectrum must hold only the
            // laser entry, so the empty one is not stored.
            seq.m_spectraData[1].Metadata.AddNonEmpty("laser", "on");
            seq.m_spectraData[1].Metadata.AddNonEmpty("skipped", "");
            string strFolder = NewScratchFolder();

            // The returned name is both the sub-folder and the XML file name inside it, hence the
            // path used below; the cartridge argument shows up as its "(C1) " prefix.
            string strName = seq.SerializeAll(strFolder, new List<string> { "a note" }, "C1");
            var read = Sequence.Deserialize(Path.Combine(strFolder, strName, strName + ".xml"));

            Assert.StartsWith("(C1) ", strName);
            Assert.Equal(seq.m_nWavenumbers, read.m_nWavenumbers);
            Assert.Equal(seq.m_spectraData[1].m_sData, read.m_spectraData[1].m_sData);
            Assert.Equal(seq.m_spectraBackground.m_sData, read.m_spectraBackground.m_sData);
            Assert.Equal(new[] { "operator:tester", "site:lab" }, read.Metadata.Items.Select(m => m.Key + ":" + m.Value));
            Assert.Equal("laser", read.m_spectraData[1].Metadata.Items.Single().Key);
            Assert.Contains("a note", read.m_strNotes);
        }

        [Fact]
        public void SerializeCsv_WritesBackgroundAndDataColumnsPerSpectrum()
        {
            // Three points and two spectra: the test expects a header plus one row per point (4
            // lines), and 5 columns: the wavenumber, then a background and a data column for each
            // spectrum.
            var seq = MakeSequence(nPoints: 3);
            string strFile = Path.Combine(NewScratchFolder(), "data.csv");

            seq.SerializeCsv(strFile);

            var lines = File.ReadAllLines(strFile);
            Assert.Equal(4, lines.Length);
            Assert.Equal(5, lines[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length);
            // The first data row must begin with wavenumber 400 written with one decimal, followed
            // by the background value 10.
            Assert.StartsWith("400.0,10,", lines[1]);
        }

        [Fact]
        public void SerializeCsv_OnAMachineWritingDecimalCommas_KeepsOneColumnPerValue()
        {
            string strCsv = Path.Combine(NewScratchFolder(), "data.csv");
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE the decimal separator is a comma, so culture-sensitive formatting would
            // split each number across two CSV fields; the column count below catches that.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            string strArray;
            try
            {
                MakeSequence().SerializeCsv(strCsv);
                strArray = new[] { 1.5, 2.25 }.ToCsvArray("0.00");
            }
            finally
            {
                // Restoring in finally means an exception from the serializer cannot leave later
                // tests running under de-DE.
                CultureInfo.CurrentCulture = culture;
            }

            // With the header skipped, every data row of the default two-spectrum sequence must
            // still split into exactly 5 fields.
            Assert.All(File.ReadAllLines(strCsv).Skip(1), l => Assert.Equal(5, l.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length));
            Assert.Equal("1.50,2.25", strArray);
        }

        /// <summary>
        /// A type that is no part of a sequence; it records being built from a file.
        /// </summary>
        [Serializable]
        private sealed class ForeignObject
        {
            /// <summary>
            /// The flag is static so it outlives the object; the OnDeserialized callback sets it
            /// only if some deserialization in this process actually builds a ForeignObject.
            /// </summary>
            internal static bool s_bBuilt;

            [OnDeserialized]
            private void Built(StreamingContext context) => s_bBuilt = true;
        }

        [Fact]
        public void BinaryDeserialize_ReadsASavedSequence_AndBuildsNoOtherType()
        {
            var seq = MakeSequence();
            seq.Metadata.Add("operator", "tester");
            string strFolder = NewScratchFolder();
            string strSequence = Path.Combine(strFolder, "seq.ond"), strForeign = Path.Combine(strFolder, "foreign.ond");
            // Both files are written with BinaryFormatter directly: one holds a real sequence, the
            // other an object of an unrelated type with the same extension.
            using (var stream = File.Create(strSequence))
                new BinaryFormatter().Serialize(stream, seq);
            using (var stream = File.Create(strForeign))
                new BinaryFormatter().Serialize(stream, new ForeignObject());

            var read = new Sequence();
            read.BinaryDeserialize(strSequence);
            var untouched = new Sequence();
            // Reading the foreign file must neither build a ForeignObject (s_bBuilt stays false)
            // nor fill the sequence, whose spectra stay empty.
            untouched.BinaryDeserialize(strForeign);

            Assert.Equal(seq.m_spectraData[1].m_sData, read.m_spectraData[1].m_sData);
            Assert.Equal("tester", read.Metadata.Items.Single().Value);
            Assert.False(ForeignObject.s_bBuilt);
            Assert.Empty(untouched.m_spectraData);
        }

        [Fact]
        public void ChiSquared_DividesEachSquaredResidualBySigmaSquared()
        {
            // Worked example: the residuals 0 - 2 and 0 - 0, squared, give 4 and 0; each is
            // divided by sigma squared (4), and the sum is 1.
            Assert.Equal(1.0, DataAnalysis.ChiSquared(new List<double> { 0, 0 }, new List<double> { 2, 0 }, 2.0));
        }

        [Fact]
        public void SignificantFigures_OfAnInfiniteResult_ComesBackInsteadOfLooping()
        {
            // The formatter runs on a worker task, so one that loops forever fails after the
            // 10-second wait instead of hanging the whole run.
            var formatting = Task.Run(() => Formatters.ToStringWithSignificantFigures(double.PositiveInfinity, 3));

            Assert.True(formatting.Wait(10000));
            // Infinity is expected back exactly as the current culture writes it.
            Assert.Equal(double.PositiveInfinity.ToString(), formatting.Result);
        }

        [Fact]
        public void Encryption_RecognisesEncryptedPlainAndJunkFiles()
        {
            string strFolder = NewScratchFolder();
            string strEncrypted = Path.Combine(strFolder, "a.xml");
            string strPlain = Path.Combine(strFolder, "b.xml");
            string strJunk = Path.Combine(strFolder, "c.bin");
            const string strXml = "<?xml version=\"1.0\"?><Analyte Name=\"x\" />";
            File.WriteAllText(strPlain, strXml);
            File.WriteAllBytes(strJunk, new byte[] { 1, 2, 3, 4 });
            // The XML reaches EncryptFile as a stream passed by ref; the plain and junk files are
            // written directly for GetFileType to classify.
            var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(strXml));

            Encryption.EncryptFile(ref stream, strEncrypted, "keyword");

            Assert.Equal(Encryption.FileType.FT_ENCRYPTED, Encryption.GetFileType(strEncrypted));
            Assert.Equal(Encryption.FileType.FT_UNENCRYPTED, Encryption.GetFileType(strPlain));
            Assert.Equal(Encryption.FileType.FT_NOT_RECOGNIZED, Encryption.GetFileType(strJunk));
            // A path that does not exist is classified as not recognised rather than throwing.
            Assert.Equal(Encryption.FileType.FT_NOT_RECOGNIZED, Encryption.GetFileType(Path.Combine(strFolder, "missing.xml")));
            // The encrypted bytes must not show the plaintext element name.
            Assert.DoesNotContain("Analyte", File.ReadAllText(strEncrypted));
            Assert.Equal(strXml, new StreamReader(Encryption.DecryptFile(strEncrypted, "keyword")).ReadToEnd());
            // Decrypting with a wrong keyword must raise a CryptographicException, or a subclass
            // of it, by the time the text is read.
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => new StreamReader(Encryption.DecryptFile(strEncrypted, "other")).ReadToEnd());
        }

        [Fact]
        public void CompressedSpectrum_ThroughXml_KeepsPointsAndAttributes()
        {
            var seq = MakeSequence(nPoints: 5);
            // Compresses spectrum 1 of the five-point sequence; the sequence's target becomes the
            // Name checked below.
            var cs = new CompressedSpectrum(seq, 1);
            // Range is stored as comma-separated text, and GetRange is expected to parse it into
            // 410 and 440.
            cs.Attributes["Range"] = "410,440";

            var read = CompressedSpectrum.FromXml(cs.ToXml(false));

            Assert.Equal("target", read.Name);
            Assert.Equal(new List<double> { 410, 440 }, read.GetRange());
            // The rebuilt sequence holds just the chosen spectrum, now at index 0, together with
            // the original wavenumbers.
            Assert.Equal(seq.m_spectraData[1].m_sData, read.GetSequence().m_spectraData[0].m_sData);
            Assert.Equal(seq.m_nWavenumbers, read.GetSequence().m_nWavenumbers);
            // Text that is not XML gives null rather than an exception.
            Assert.Null(CompressedSpectrum.FromXml("not xml"));
        }

        [Fact]
        public void SerializableDictionary_ThroughXmlAndBinary_KeepsEntries()
        {
            // Five values in give five dictionary entries, and ToArray must return them in the
            // same order after the XML round trip.
            var properties = NanoparticleProperties.FromArray(new[] { 1.5, 2e-3, 520.0, 0.25, 30.0 });

            var read = XmlStringSerialization.Deserialize<NanoparticleProperties>(properties.ToXml());
            // A plain string-to-double dictionary copied through ObjectCopier must keep its entry.
            var copy = ObjectCopier.Clone(new SerializableDictionary<string, double> { ["a"] = 1.0 });

            Assert.Equal(5, read.Count);
            Assert.Equal(properties.ToArray(), read.ToArray());
            Assert.Equal(1.0, copy["a"]);
        }
    }
}
