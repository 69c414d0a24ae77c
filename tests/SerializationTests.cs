/*
 * Writes the serialization library's formats to files and reads them back: settings, with defaults
 * on a missing or broken file, analyte installation into the settings folder, a PDF report
 * carrying the sequence, SPC files, and analyte version numbers with the renaming of a draft file.
 * It shares the "Settings folder" collection with the main window tests, so both run one at a time
 * against the same folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using WelnoRio.Analysis.Analytes;
using WelnoRio.Base;
using WelnoRio.Serialization;
using WelnoRio.Serialization.Application;
using WelnoRio.Serialization.FileFormats;
using WelnoRio.Serialization.Reports;
using WelnoRio.Spectrometers;
using Xunit;

namespace WelnoRio.Tests
{
    /// <summary>
    /// WelnoRio.Serialization: settings, the PDF report, SPC files and analyte versioning. The settings
    /// folder is under HOME, which test.sh points at a scratch folder.
    /// </summary>
    [Collection("Settings folder")]
    public class SerializationTests
    {
        /// <summary>
        /// Deleting the file first makes Deserialize return defaults; PrepareFileSystem then
        /// creates the analytes folder, the user data folder and the settings file.
        /// </summary>
        [Fact]
        public void ApplicationSettings_DeserializeReadsWhatSerializeWrote_ElseDefaults()
        {
            File.Delete(ApplicationSettings.ApplicationSettingsFile);
            var settings = ApplicationSettings.Deserialize();
            settings.PrepareFileSystem();
            Assert.True(Directory.Exists(ApplicationSettings.AnalytesPath));
            Assert.True(Directory.Exists(settings.UserDataFolder));
            Assert.True(File.Exists(ApplicationSettings.ApplicationSettingsFile));

            settings.LastAnalyte = "Water";
            settings.SignificantDigits = 4;
            settings.Spectrometer = new Hamamatsu_C13560 { Calibration = "100.5,200.5,300.5,400.5" };
            settings.Serialize();
            var read = ApplicationSettings.Deserialize();

            Assert.Equal("Water", read.LastAnalyte);
            Assert.Equal(4, read.SignificantDigits);
            Assert.IsType<Hamamatsu_C13560>(read.Spectrometer);
            // Four calibration values written as "100.5,…,400.5" are read back with a trailing
            // comma.
            Assert.Equal("100.5,200.5,300.5,400.5,", read.Spectrometer.Calibration);

            // Unreadable XML does not throw: Deserialize falls back to defaults, where
            // SignificantDigits is 2.
            File.WriteAllText(ApplicationSettings.ApplicationSettingsFile, "<ApplicationSettings><broken");
            Assert.Equal(2, ApplicationSettings.Deserialize().SignificantDigits);
            File.Delete(ApplicationSettings.ApplicationSettingsFile);
        }

        [Fact]
        public void InstallAnalyteFile_CopiesWithoutOverwriting()
        {
            new ApplicationSettings().PrepareFileSystem();
            string strSource = AnalysisTests.WriteAnalyteFile(BaseTests.NewScratchFolder(), strName: "install-test.xml");
            string strInstalled = Path.Combine(ApplicationSettings.AnalytesPath, "install-test.xml");
            File.Delete(strInstalled);

            // The first install copies the file; the second returns false because the target
            // exists; passing true overwrites it.
            Assert.True(ApplicationSettings.InstallAnalyteFile(strSource));
            Assert.False(ApplicationSettings.InstallAnalyteFile(strSource));
            Assert.True(ApplicationSettings.InstallAnalyteFile(strSource, true));
            Assert.Equal("Water", Analyte.Load(strInstalled).Name);
            File.Delete(strInstalled);
        }

        [Fact]
        public void Report_WritesAPdfWithTheSequenceInside()
        {
            var analyte = Analyte.Load(AnalysisTests.WriteAnalyteFile(BaseTests.NewScratchFolder()));
            var seq = BaseTests.MakeSequence();
            // Wavenumbers 980 to 1029, fifty values, replace the sequence's own.
            seq.m_nWavenumbers = Enumerable.Range(0, 50).Select(i => 980.0 + i).ToList();
            var results = new Results();
            // Each Results entry analyses a growing prefix of the sequence: i = 0 takes no
            // spectra, i = 1 the first, and so on.
            for (int i = 0; i < seq.Count; i++)
                results.Add(analyte, seq.Take(i));
            string strFile = Path.Combine(BaseTests.NewScratchFolder(), "report.pdf");
            var chartImage = new Bitmap(600, 300);
            using (var g = Graphics.FromImage(chartImage))
                g.DrawLine(Pens.Blue, 0, 250, 600, 20);

            // Wait blocks until the asynchronous save finishes, so the file exists for the checks
            // below; a failure surfaces as an AggregateException.
            new Report(strFile).SavePdfReportAsync(seq, results, new Dictionary<string, Image> { { "Water", chartImage } }, new Bitmap(300, 100)).Wait();

            Assert.True(new FileInfo(strFile).Length > 1000);
            // The PDF embeds the sequence as XML, which GetSequence turns back into a sequence
            // with the same spectra and cartridge number.
            Assert.Contains("<data", Report.GetSequenceXml(strFile));
            var read = Report.GetSequence(strFile);
            Assert.Equal(seq.m_spectraData[1].m_sData, read.m_spectraData[1].m_sData);
            Assert.Equal("C1", read.m_strCartridgeNum);
        }

        [Fact]
        public void GramsSpc_SaveThenLoad_GivesBackSpectraAndWavenumbers()
        {
            var seq = BaseTests.MakeSequence();
            string strFile = Path.Combine(BaseTests.NewScratchFolder(), "data.spc");

            GramsSpc.Save(strFile, ref seq);
            var read = GramsSpc.Load(strFile);

            Assert.Equal(2, read.Count);
            Assert.Equal(seq.m_nWavenumbers, read.m_nWavenumbers);
            // Wavenumbers must match exactly, while spectrum values only need to agree within
            // 1e-3.
            for (int n = 0; n < 2; n++)
                Assert.Equal(seq.m_spectraData[n].m_sData, read.m_spectraData[n].m_sData, new ToleranceComparer(1e-3));
        }

        [Fact]
        public void AnalyteVersioning_BumpsVersionsAndRenamesFiles()
        {
            // Level 1 bumps the first number and zeroes the rest (1.2.3 → 2.0.0), level 2 the
            // second (1.3.0), level 3 the last (1.2.4). A null version gives 1.0.0 whatever the
            // level; level 4 throws.
            Assert.Equal("2.0.0", AnalyteVersioning.GetNextVersionNumber("1.2.3", 1));
            Assert.Equal("1.3.0", AnalyteVersioning.GetNextVersionNumber("1.2.3", 2));
            Assert.Equal("1.2.4", AnalyteVersioning.GetNextVersionNumber("1.2.3", 3));
            Assert.Equal("1.0.0", AnalyteVersioning.GetNextVersionNumber(null, 7));
            Assert.Throws<ArgumentOutOfRangeException>(() => AnalyteVersioning.GetNextVersionNumber("1.2.3", 4));

            string strFolder = BaseTests.NewScratchFolder();
            string strFile = AnalysisTests.WriteAnalyteFile(strFolder, strName: "draft.xml");
            // draft.xml becomes "Water 1.0.0.xml", named from the analyte's name and version. The
            // source is kept as draft.old.xml, its errors are written beside it, and their count
            // is returned.
            int nErrors = AnalyteVersioning.CopyCheckRename(strFile, out string strFinal);

            Assert.Equal(Path.Combine(strFolder, "Water 1.0.0.xml"), strFinal);
            Assert.True(File.Exists(Path.Combine(strFolder, "draft.old.xml")));
            Assert.True(File.Exists(Path.Combine(strFolder, "Errors.draft.old.xml.txt")));
            Assert.True(nErrors > 0);
            Assert.Equal("Water", Analyte.Load(strFinal).Name);
        }

        /// <summary>
        /// Equality within a fixed tolerance, used by Assert.Equal element by element. Every value
        /// gets the same hash because two values within tolerance may otherwise hash differently.
        /// </summary>
        internal class ToleranceComparer : IEqualityComparer<double>
        {
            private readonly double m_dblTolerance;
            public ToleranceComparer(double dblTolerance) { m_dblTolerance = dblTolerance; }
            public bool Equals(double a, double b) => Math.Abs(a - b) <= m_dblTolerance;
            public int GetHashCode(double d) => 0;
        }
    }
}
