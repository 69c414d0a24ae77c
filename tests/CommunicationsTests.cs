/*
 * Checks the Communications layer against a live MariaDB server: sequences and analytes written
 * and read back, writes that fail, the offline upload service and its folder, the cache file, and
 * batch re-analysis from files or from the database. Db loads the server settings, and each
 * database test builds its MySqlSerialization from them. AbsentServer copies those settings onto
 * an unreachable host, so a failing case differs from a working one only by where it connects.
 * NewCartridge gives each stored sequence a unique cartridge number. A test can then find its own
 * rows by cartridge_num in a database that other runs also fill.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using WelnoRio.Analysis.Analytes;
using WelnoRio.Analysis.CalibrationCurves;
using WelnoRio.Analysis.FilterSet;
using WelnoRio.Base;
using WelnoRio.Communications;
using WelnoRio.Communications.Database;
using WelnoRio.Helpers;
using MySql.Data.MySqlClient;
using Xunit;

namespace WelnoRio.Tests
{
    /// <summary>
    /// WelnoRio.Communications: the database (against the MariaDB server that
    /// WelnoRio.Communications/sql/start-mariadb.sh starts), the offline upload service and its
    /// cache, and the batch re-analysis.
    /// </summary>
    public class CommunicationsTests
    {
        /// <summary>
        /// The settings the script wrote: the file named by WELNORIO_DATABASE_XML, else database.xml
        /// in the program's settings folder.
        /// </summary>
        private static DatabaseServer Db()
        {
            // The environment variable takes precedence, so a run can point at settings written
            // anywhere.
            string strFile = Environment.GetEnvironmentVariable("WELNORIO_DATABASE_XML");
            if (string.IsNullOrEmpty(strFile))
            {
                // With no variable set, the path is the ApplicationData folder, then WelnoRio,
                // then database.xml.
                strFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WelnoRio", "database.xml");
            }
            // A null result becomes an exception that names the file it looked for and the script
            // that writes it. The test then fails with that message instead of a null reference
            // further on.
            return XmlFileSerialization.Deserialize<DatabaseServer>(strFile)
                ?? throw new InvalidOperationException("No " + strFile + ": run WelnoRio.Communications/sql/start-mariadb.sh");
        }

        /// <summary>
        /// A server that isn't there. DatabaseServer has no port (MySql.Data takes a bare host), so
        /// this is a loopback address nothing listens on: the script binds 127.0.0.1 only.
        /// </summary>
        private static DatabaseServer AbsentServer()
        {
            var db = Db();
            // Database name, user and password are the real ones, so the unreachable host is the
            // only reason a connection can fail.
            return new DatabaseServer("absent", "127.0.0.2", db.Database, db.Username, db.Password);
        }

        private static string NewCartridge()
        {
            // The "N" format writes the Guid as 32 hex digits with no hyphens. The name holds only
            // "T-", letters and digits, so it can also go inside a quoted SQL literal (see the
            // Query in the last test).
            return "T-" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Water in ppm: background subtraction, the intensity at 1000 cm-1, concentration = 2 *
        /// intensity.
        /// </summary>
        private static Analyte MakeAnalyte(string strName = "Water")
        {
            // "0,2" sets a constant term of 0 and a linear term of 2: an intensity of 300 gives
            // 600 ppm.
            var analyte = new Analyte
            {
                Name = strName, Version = "1.0.0", PartNumber = "P-1", Units = "ppm", Min = 1, Max = 100000,
                CalibrationCurve = new PolynomialCalibrationCurve { Coefficients = "0,2" }
            };
            // Background subtraction comes first, so the intensity pushed next is measured above
            // the background.
            analyte.FilterSet.Add(new BackgroundSubtractionFilter());
            // The filter is named "CalibrationCurveInput", and the value it pushes at 1000 cm-1 is
            // what the curve above turns into a concentration.
            analyte.FilterSet.Add(new PushWavenumberCalculationFilter { Name = "CalibrationCurveInput", Wavenumber = "1000" });
            return analyte;
        }

        /// <summary>
        /// The points are stored as whole counts, so the test sequence has whole counts.
        /// </summary>
        private static Sequence MakeWholeCountSequence(string strCartridge)
        {
            var seq = BaseTests.MakeSequence();
            seq.m_strCartridgeNum = strCartridge;
            // Rounding keeps the comparison exact after a round trip: a point of 12.6 becomes 13
            // before it is stored, and 13 is what comes back.
            seq.m_spectraData.ForEach(s => s.m_sData = s.m_sData.Select(d => Math.Round(d)).ToList());
            return seq;
        }

        /// <summary>
        /// The spectrum metadata rows of a stored sequence (nothing in the program reads them back).
        /// </summary>
        private static List<string> SpectrumMetadataOf(int nSeqId)
        {
            // Each row becomes "key=value", in the order the server returns them.
            var list = new List<string>();
            // The connection string comes from MySqlSerialization, so this query reaches the same
            // database the code under test wrote to.
            using (var connection = new MySqlConnection(new MySqlSerialization(Db()).GetConnectionString()))
            using (var command = new MySqlCommand("SELECT m.meta_key, m.meta_value FROM results_spectrummetadata m "
                + "JOIN results_spectrum s ON s.id = m.spectrum_id WHERE s.seq_id = @seq", connection))
            {
                connection.Open();
                // nSeqId is the id Serialize returned. The JOIN limits the rows to spectra of that
                // one sequence.
                command.Parameters.AddWithValue("@seq", nSeqId);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(reader.GetString(0) + "=" + reader.GetString(1));
                    }
                }
            }
            return list;
        }

        [Fact]
        public void Serialize_ThenSequenceSqlDeserialize_GivesSameSequence()
        {
            var mysql = new MySqlSerialization(Db());
            var seq = MakeWholeCountSequence(NewCartridge());
            string strMarker = Guid.NewGuid().ToString("N");
            // The apostrophe and backslash must survive the SQL write and read unchanged.
            seq.Metadata.Add("operator", "O'Neil \\ lab");
            seq.Metadata.Add("site", "bench");
            // Only the second spectrum gets metadata. The random marker ties the single row
            // expected below to this run.
            seq.m_spectraData[1].Metadata.Add("laser", strMarker);

            // The id of the new sequence row. The same id is used to read it back and to query its
            // spectrum metadata.
            int nId = mysql.Serialize(seq);
            var read = mysql.SequenceSqlDeserialize(nId, true);

            Assert.True(nId > 0);
            Assert.Equal(seq.m_strCartridgeNum, read.m_strCartridgeNum);
            Assert.Equal(seq.m_strSerialNumber, read.m_strSerialNumber);
            Assert.Equal(seq.m_nWavenumbers, read.m_nWavenumbers);
            Assert.Equal(2, read.m_spectraData.Count);
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(seq.m_spectraData[i].m_sData, read.m_spectraData[i].m_sData);
                Assert.Equal(seq.m_spectraData[i].m_dtTimestamp, read.m_spectraData[i].m_dtTimestamp);
                // Each spectrum read back carries the sequence's background as its own m_sBkg.
                Assert.Equal(seq.m_spectraBackground.m_sData, read.m_spectraData[i].m_sBkg);
            }
            Assert.True(read.m_spectraBackground.m_bIsBackground);
            Assert.Equal(seq.m_spectraBackground.m_sData, read.m_spectraBackground.m_sData);
            // Sequence metadata comes back in the order it was added, with the special characters
            // intact.
            Assert.Equal(new[] { "operator=O'Neil \\ lab", "site=bench" }, read.Metadata.Items.Select(m => m.Key + "=" + m.Value));
            // Exactly one row, because only one spectrum was given metadata.
            Assert.Equal(new[] { "laser=" + strMarker }, SpectrumMetadataOf(nId));

            // Written on a machine whose culture writes decimal commas, the points are the same.
            seq.m_nWavenumbers = seq.m_nWavenumbers.Select(wn => wn + 0.5).ToList();
            // The culture is restored in finally, so later code on this thread runs in the
            // original culture even if Serialize throws.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                nId = mysql.Serialize(seq);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // Read back with the one-argument overload; only the wavenumbers are compared.
            Assert.Equal(seq.m_nWavenumbers, mysql.SequenceSqlDeserialize(nId).m_nWavenumbers);
        }

        [Fact]
        public void Serialize_FailedWrite_IsNegative()
        {
            string strCartridge = NewCartridge();
            var seq = MakeWholeCountSequence(strCartridge);
            // A negative id means the write did not happen. Here the cause is that no server
            // answers.
            Assert.True(new MySqlSerialization(AbsentServer()).Serialize(seq) < 0);

            // Reachable server, the write fails part way: a key longer than meta_key holds. The
            // rows written before the failure are rolled back.
            seq.m_spectraData[1].Metadata.Add(new string('k', 300), "v");
            var mysql = new MySqlSerialization(Db());
            Assert.True(mysql.Serialize(seq) < 0);
            // -1 means no sequence row has this cartridge number, so nothing from the failed write
            // remains.
            Assert.Equal(-1, mysql.GetFieldValueId<Sequence>("cartridge_num", strCartridge));
        }

        [Fact]
        public void ConnectionAvailable_OnlyForAServerThatIsThere()
        {
            Assert.False(new MySqlSerialization(AbsentServer()).ConnectionAvailable());
            Assert.True(new MySqlSerialization(Db()).ConnectionAvailable());
        }

        [Fact]
        public void Analyte_StoredAndReadBack()
        {
            var mysql = new MySqlSerialization(Db());
            // The random suffix makes the name unique, so the lookup by name below can only find
            // this analyte.
            string strName = "Water " + Guid.NewGuid().ToString("N");

            int nId = mysql.Serialize(MakeAnalyte(strName));
            var read = mysql.Deserialize<Analyte>(nId);

            Assert.True(nId > 0);
            // Looking the analyte up by name gives the same id Serialize returned.
            Assert.Equal(nId, mysql.GetFieldValueId<Analyte>("name", strName));
            Assert.Equal(strName, read.Name);
            Assert.Equal(2, read.FilterSet.SpectralFilterSetList.Count);
            // One peak of height 300 at 1000 cm-1. The first value Analyze returns must equal 2 *
            // 300 * 1e-6 within 1e-6, so the filters and curve survived storage.
            Assert.Equal(2 * 300 * 1e-6, read.Analyze(AnalysisTests.PeakSequence((1000, 300)))[0], 1e-6);
        }

        [Fact]
        public void DataSynchronizationService_UploadsWaitingFileThenRemovesIt()
        {
            // DataSyncDirectory is static, so this scratch folder applies to every DataSync user
            // in the process until it is set again.
            DataSync.DataSyncDirectory = BaseTests.NewScratchFolder();
            string strCartridge = NewCartridge();
            string strFile = Path.Combine(DataSync.DataSyncDirectory, "waiting.xml");
            // A sequence saved as XML into the sync folder, waiting to be uploaded.
            MakeWholeCountSequence(strCartridge).SerializeXml(strFile);
            var service = new DataSynchronizationService(Db());

            // Starting the service lets it pick up the waiting file. The loop below polls every
            // 100 ms, for at most 300 rounds (30 seconds), until the file is gone.
            service.StartDataSyncService(true);
            for (int i = 0; i < 300 && File.Exists(strFile); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            // Stopped before the asserts, so the service does not keep running into later tests.
            service.StartDataSyncService(false);

            Assert.False(File.Exists(strFile));
            Assert.True(new MySqlSerialization(Db()).GetFieldValueId<Sequence>("cartridge_num", strCartridge) > 0);

            // Written while the server is there: stored at once, with no file left to upload again.
            string strDirect = NewCartridge();
            // The two strings are date and time formats.
            service.WriteDataSyncService(MakeWholeCountSequence(strDirect), "yyyy-MM-dd", "HH.mm.ss");
            // The folder must be empty afterwards: the sequence went straight to the server and no
            // file was left for a later upload.
            Assert.Empty(Directory.GetFiles(DataSync.DataSyncDirectory));
            Assert.True(new MySqlSerialization(Db()).GetFieldValueId<Sequence>("cartridge_num", strDirect) > 0);
        }

        [Fact]
        public void DataSync_WriteAll_KeepsTheFileWhenTheWriteFails()
        {
            DataSync.DataSyncDirectory = BaseTests.NewScratchFolder();
            string strFile = Path.Combine(DataSync.DataSyncDirectory, "waiting.xml");
            MakeWholeCountSequence(NewCartridge()).SerializeXml(strFile);
            using (var timer = new System.Timers.Timer())
            {
                // A using variable is read-only and can't be passed by ref, so a local copy of the
                // timer is passed instead.
                var t = timer;
                // The upload goes to the unreachable server, so the write fails.
                DataSync.WriteAll(ref t, AbsentServer());
            }

            Assert.True(File.Exists(strFile));
        }

        [Fact]
        public void CacheHandling_WritesTheCacheThenReadsItBack()
        {
            string strFile = Path.Combine(BaseTests.NewScratchFolder(), "cache.bin");
            var seq = BaseTests.MakeSequence();
            // Two separate caches: the item read from "read" can only have come from the file, not
            // from shared memory.
            using (var cache = new MemoryCache("write"))
            using (var read = new MemoryCache("read"))
            {
                // A default CacheItemPolicy sets no expiry, so the item is still there when the
                // cache is written.
                cache.Add("7", seq, new CacheItemPolicy());

                CacheHandling.WriteCacheToFile(cache, strFile);
                CacheHandling.ReadCacheFromFile(read, strFile);

                var readSeq = read.Get("7") as Sequence;
                Assert.Equal(seq.m_nWavenumbers, readSeq.m_nWavenumbers);
                Assert.Equal(seq.m_spectraData[1].m_sData, readSeq.m_spectraData[1].m_sData);
            }
        }

        [Fact]
        public void ExecuteDataAnalysis_ReanalysesSavedFiles_WritesTheCsv()
        {
            string strFolder = BaseTests.NewScratchFolder();
            string strAnalyte = Path.Combine(strFolder, "water.xml");
            MakeAnalyte().Save(strAnalyte);
            var files = new List<string>();
            // Two saved files with peaks of 100 and 300. Through the analyte's curve these give
            // 200 and 600, the values stored as known concentrations.
            foreach (double dblHeight in new[] { 100.0, 300.0 })
            {
                var seq = AnalysisTests.PeakSequence((1000, dblHeight));
                seq.m_strCartridgeNum = "C" + dblHeight;
                seq.m_strKnownConc = (2 * dblHeight).ToString();
                files.Add(Path.Combine(strFolder, seq.m_strCartridgeNum + ".xml"));
                seq.SerializeXml(files.Last());
            }
            // The re-analysis reads its analyte and data from these files and writes a CSV based
            // on OutputFilename.
            var task = new DataProcessingTask { AnalyteFilename = strAnalyte, DataFiles = files, OutputFilename = Path.Combine(strFolder, "out.csv") };

            // The argument is the number of data files to process.
            DataTable table = task.ExecuteDataAnalysis(files.Count);

            // Expected comes from each file's known concentration, Calculated from re-running the
            // analyte. Both are 200 and 600, in file order.
            Assert.Equal(new[] { 200.0, 600.0 }, table.Rows.Cast<DataRow>().Select(r => (double)r["Expected"]));
            Assert.Equal(new[] { 200.0, 600.0 }, table.Rows.Cast<DataRow>().Select(r => (double)r["Calculated"]));
            // The pattern "* out.csv" matches a name that has something, then a space, before
            // "out.csv". Single requires exactly one such file in the folder.
            var lines = File.ReadAllLines(Directory.GetFiles(strFolder, "* out.csv").Single());
            // Each data row is cut to its first three fields plus a trailing comma, so the date
            // and the values after it are not compared. The header lists the columns, ending in
            // the analyte's name.
            Assert.Equal(new[] { "variation,id,cartridge_num,date,known,fit,Water", "Variation_0,0,C100,", "Variation_0,1,C300," },
                lines.Select(l => l.StartsWith("Variation_0") ? string.Join(",", l.Split(',').Take(3)) + "," : l));

            // A varied parameter: each row is named by the value it was analysed with, and each
            // spectrum's metadata is its own.
            var scaled = MakeAnalyte();
            // Inserted at index 1, the scaling runs after background subtraction and before the
            // intensity is pushed to the curve.
            scaled.FilterSet.SpectralFilterSetList.Insert(1, new ScalingFilter(1.0) { Name = "Scale" });
            scaled.Save(strAnalyte);
            var twoSpectra = AnalysisTests.PeakSequence((1000, 100));
            // One file with two spectra: the first from a peak of 100, the second taken from a
            // sequence with a peak of 300.
            twoSpectra.m_spectraData.Add(AnalysisTests.PeakSequence((1000, 300)).m_spectraData[0]);
            twoSpectra.m_strCartridgeNum = "C2";
            files = new List<string> { Path.Combine(strFolder, "two.xml") };
            twoSpectra.SerializeXml(files[0]);
            task = new DataProcessingTask
            {
                AnalyteFilename = strAnalyte, DataFiles = files, OutputFilename = Path.Combine(strFolder, "varied.csv"),
                AdditionalMetadataOutput = { "fit_conc" },
                Variations = { new SpectralFilterParameterVariation { SpectralFilterName = "Scale", Parameter = "ScaleValue", Min = 1, Max = 2, Step = 1 } }
            };

            task.ExecuteDataAnalysis(files.Count);

            // The output name includes "Scale_ScaleValue". Skip(1) drops the header before each
            // row is split into fields.
            var varied = File.ReadAllLines(Directory.GetFiles(strFolder, "* Scale_ScaleValue varied.csv").Single()).Skip(1).Select(l => l.Split(',')).ToList();
            Assert.Equal(new[] { "Variation_Scale_ScaleValue=1", "Variation_Scale_ScaleValue=2" }, varied.Select(l => l[0]));
            // The last two fields are the values compared for each row.
            Assert.All(varied, l => Assert.NotEqual(l[l.Length - 2], l[l.Length - 1]));
        }

        [Fact]
        public void ExecuteDataAnalysis_ReanalysesSequencesFromTheDatabase()
        {
            var mysql = new MySqlSerialization(Db());
            string strCartridge = NewCartridge();
            // Two sequences under one cartridge number, stored in order: the peak of 100 first,
            // then the peak of 300.
            foreach (double dblHeight in new[] { 100.0, 300.0 })
            {
                var seq = AnalysisTests.PeakSequence((1000, dblHeight));
                seq.m_strCartridgeNum = strCartridge;
                seq.m_strKnownConc = (2 * dblHeight).ToString();
                Assert.True(mysql.Serialize(seq) > 0);
            }
            string strFolder = BaseTests.NewScratchFolder();
            string strAnalyte = Path.Combine(strFolder, "water.xml");
            MakeAnalyte().Save(strAnalyte);
            var task = new DataProcessingTask
            {
                AnalyteFilename = strAnalyte, DatabaseServer = Db(), Query = "cartridge_num='" + strCartridge + "'",
                OutputFilename = Path.Combine(strFolder, "out.csv")
            };

            // The argument is 2, one for each stored sequence.
            DataTable table = task.ExecuteDataAnalysis(2);

            // Newest first.
            Assert.Equal(new[] { 600.0, 200.0 }, table.Rows.Cast<DataRow>().Select(r => (double)r["Calculated"]));
        }
    }
}
