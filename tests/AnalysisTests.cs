/*
 * Exercises the analysis layer on synthetic spectra. PeakSequence builds Gaussian peaks over a
 * flat background of 50, and each test runs that through an analyte, filter, library, calibration
 * or compensation object and checks the numbers that come out. Analyte files are written to a
 * fresh scratch folder by WriteAnalyteFile and then loaded, so loading, saving and encryption go
 * through real files. Expected values follow from the peak heights and curve coefficients each
 * test picks, traced in the comments below.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelnoRio.Analysis.Analytes;
using WelnoRio.Analysis.Calibration;
using WelnoRio.Analysis.CalibrationCurves;
using WelnoRio.Analysis.FilterSet;
using WelnoRio.Analysis.LibraryAnalysis;
using WelnoRio.Base;
using WelnoRio.Helpers;
using WelnoRio.Spectra;
using Xunit;

namespace WelnoRio.Tests
{
    /// <summary>
    /// WelnoRio.Analysis: analytes and their filter chains, results, library matching, calibration.
    /// </summary>
    public class AnalysisTests
    {
        /// <summary>
        /// An analyte file as an author writes it: background subtraction, Savitzky-Golay,
        /// normalized wavenumbers, the intensity at 1000 cm-1, and concentration = 2 * intensity
        /// (in ppm).
        /// </summary>
        internal const string AnalyteXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Analyte xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">
  <Name>Water</Name>
  <Version>1.0.0</Version>
  <PartNumber>P-1</PartNumber>
  <Units>ppm</Units>
  <SpectrometerSettings><IntegrationTime>200</IntegrationTime><MaximumSpectra>3</MaximumSpectra><MinimumSpectra>3</MinimumSpectra></SpectrometerSettings>
  <Min>1</Min>
  <Max>100000</Max>
  <AllowedDeviation>1</AllowedDeviation>
  <CalibrationCurve xsi:type=""PolynomialCalibrationCurve"">
    <Parameter_In_Input>CalibrationCurveInput</Parameter_In_Input>
    <Coefficients>0,2</Coefficients>
  </CalibrationCurve>
  <FilterSet>
    <SpectralFilterSetList>
      <SpectralFilter xsi:type=""BackgroundSubtractionFilter"" />
      <SpectralFilter xsi:type=""SavitskyGolayFilter""><Order>0</Order><Window>9</Window><Polynomial>2</Polynomial></SpectralFilter>
      <SpectralFilter xsi:type=""NormalizeWavenumbersSpectralFilter"" Low=""600"" High=""1400"" Step=""1"" />
      <SpectralFilter xsi:type=""PushWavenumberCalculationFilter"" Name=""CalibrationCurveInput"" Wavenumber=""1000"" />
    </SpectralFilterSetList>
  </FilterSet>
</Analyte>";

        /// <summary>
        /// Writes the given XML (by default AnalyteXml) under the given name and returns the full
        /// path, so a test can hand it straight to Analyte.Load or write a variant beside it.
        /// </summary>
        internal static string WriteAnalyteFile(string strFolder, string strXml = AnalyteXml, string strName = "water.xml")
        {
            string strFile = Path.Combine(strFolder, strName);
            File.WriteAllText(strFile, strXml);
            return strFile;
        }

        /// <summary>
        /// A sequence of one spectrum on 400..1600 cm-1 (2 cm-1 steps): a background of 50 plus
        /// Gaussian peaks (wavenumber, height), sigma 20 cm-1.
        /// </summary>
        internal static Sequence PeakSequence(params (double wn, double height)[] peaks)
        {
            var seq = new Sequence();
            // 601 points from 400 in steps of 2 end at 1600; index 300 is 1000 cm-1, index 100 is
            // 600 cm-1 and index 500 is 1400 cm-1, which later tests index directly.
            seq.m_nWavenumbers = Enumerable.Range(0, 601).Select(i => 400.0 + 2 * i).ToList();
            var bkg = Enumerable.Repeat(50.0, seq.m_nWavenumbers.Count).ToList();
            // The sequence background and the spectrum's own background are separate lists of the
            // same flat 50, so changing one leaves the other as it was.
            seq.m_spectraBackground = new Spectrum { m_sData = bkg.ToList() };
            // Each peak adds height·exp(-((wn − center)/20)²/2), so a peak's center reads 50 +
            // height; peaks 300 cm-1 apart are 15 sigma apart, e.g. at 1000 a peak of 400 at 1300
            // adds only 400·e^-112.5.
            seq.m_spectraData.Add(new Spectrum
            {
                m_sBkg = bkg.ToList(),
                m_sData = seq.m_nWavenumbers.Select(wn => 50.0 + peaks.Sum(p => p.height * Math.Exp(-Math.Pow((wn - p.wn) / 20.0, 2) / 2))).ToList()
            });
            return seq;
        }

        [Fact]
        public void AnalyteFile_Analyze_GivesTheCurvesConcentration()
        {
            var analyte = Analyte.Load(WriteAnalyteFile(BaseTests.NewScratchFolder()));

            // After background subtraction the peak at 1000 is 300; the curve 0 + 2x gives 600,
            // expected as 600e-6 within 6e-6, which leaves room for the smoothing to lower the top
            // slightly.
            double[] result = analyte.Analyze(PeakSequence((1000, 300)));

            Assert.Single(result);
            Assert.Equal(2 * 300 * 1e-6, result[0], 3e-6 * 2);
            Assert.Equal(Quality.PASS, analyte.GetQuality());
        }

        [Fact]
        public void MultiAnalyte_GivesOneValuePerChild()
        {
            // Only the parent subtracts the background; each child pushes its own wavenumber into
            // CalibrationCurveInput, and the curve 0 + 1x returns that value unchanged.
            var multi = new MultiAnalyte { Name = "Both", FilterSet = new SpectralFilterSet() };
            multi.FilterSet.Add(new BackgroundSubtractionFilter());
            foreach (var (strName, strWn) in new[] { ("A", "1000"), ("B", "1300") })
            {
                var child = new Analyte { Name = strName, CalibrationCurve = new PolynomialCalibrationCurve { Coefficients = "0,1" } };
                child.FilterSet.Add(new PushWavenumberCalculationFilter { Name = "CalibrationCurveInput", Wavenumber = strWn });
                multi.AnalyteList.Add(child);
            }

            // Peaks of 100 at 1000 and 400 at 1300 are expected back as 100e-6 and 400e-6, in the
            // order the children were added.
            double[] result = multi.Analyze(PeakSequence((1000, 100), (1300, 400)));

            Assert.Equal(2, result.Length);
            Assert.Equal(100e-6, result[0], 1e-7);
            Assert.Equal(400e-6, result[1], 1e-7);
        }

        [Fact]
        public void Results_Average_DropsAnOutlier()
        {
            var analyte = Analyte.Load(WriteAnalyteFile(BaseTests.NewScratchFolder()));
            var results = new Results();

            // Four readings give 200e-6 each and one gives 600e-6; a plain mean would be 280e-6,
            // so the expected 200e-6 shows the 300-height reading is left out of the average while
            // all five stay in Items.
            foreach (double dblHeight in new[] { 100.0, 100, 100, 100, 300 })
            {
                results.Add(analyte, PeakSequence((1000, dblHeight)));
            }

            Assert.Equal(5, results.Items.Count);
            Assert.Equal(200e-6, results.Average("Water"), 2e-6);
        }

        [Fact]
        public void Analyte_SaveThenLoad_PlainAndEncrypted()
        {
            string strFolder = BaseTests.NewScratchFolder();
            var analyte = Analyte.Load(WriteAnalyteFile(strFolder));
            string strPlain = Path.Combine(strFolder, "plain.xml");
            string strEncrypted = Path.Combine(strFolder, "encrypted.xml");

            analyte.Save(strPlain);
            // Passing true asks for the encrypted form, which Encryption.GetFileType tells apart
            // from the plain one below.
            analyte.Save(strEncrypted, true);
            // A failed write reaches the caller.
            Assert.Throws<UnauthorizedAccessException>(() => analyte.Save(strFolder));

            Assert.Equal(Encryption.FileType.FT_UNENCRYPTED, Encryption.GetFileType(strPlain));
            Assert.Equal(Encryption.FileType.FT_ENCRYPTED, Encryption.GetFileType(strEncrypted));
            foreach (var strFile in new[] { strPlain, strEncrypted })
            {
                var read = Analyte.Load(strFile);
                Assert.Equal("Water", read.Name);
                Assert.Equal(4, read.FilterSet.SpectralFilterSetList.Count);
                // Both files must give back the four filters and the same concentration, 600e-6
                // within 6e-6.
                Assert.Equal(2 * 300 * 1e-6, read.Analyze(PeakSequence((1000, 300)))[0], 6e-6);
            }
            // A path that does not exist loads as null rather than throwing.
            Assert.Null(Analyte.Load(Path.Combine(strFolder, "missing.xml")));
        }

        [Fact]
        public void CheckFormat_CountsABrokenFilter()
        {
            var analyte = Analyte.Load(WriteAnalyteFile(BaseTests.NewScratchFolder()));
            int nErrors = analyte.GetErrorCount();

            // A moving average of width 0 is expected to add exactly one format error, and
            // CheckFormat reports the errors together as an AggregateException.
            analyte.FilterSet.Add(new MovingAverageSpectralFilter { Width = 0 });

            Assert.Equal(nErrors + 1, analyte.GetErrorCount());
            Assert.Throws<AggregateException>(() => analyte.CheckFormat());
        }

        [Fact]
        public void RequiredFilterCheck_NamesEachMissingFilter_AndAMisplacedSmoothingOnce()
        {
            var set = new SpectralFilterSet();
            set.Add(new SavitskyGolayFilter());
            set.Add(new NormalizeWavenumbersSpectralFilter());

            // The full analysis check finds three problems in this set, while the order check
            // alone finds only the smoothing placed before the normalization, so that message must
            // appear once in each.
            var errors = Assert.Throws<AggregateException>(() => RequiredSpectralAnalysisFilterCheck.CheckFormat(set)).InnerExceptions.Select(e => e.Message).ToList();
            var orderOnly = Assert.Throws<AggregateException>(() => RequiredFilterCheck.CheckFormat(set));

            // No background subtraction, no shift, and the smoothing before the normalization.
            Assert.Equal(3, errors.Count);
            Assert.Single(errors, m => m.StartsWith("Savitsky-Golay filter before"));
            Assert.StartsWith("Savitsky-Golay filter before", Assert.Single(orderOnly.InnerExceptions).Message);
        }

        [Fact]
        public void DifferenceFilter_SubtractsTheReferencesAtEachWavenumber_AndPassesWithoutACurrentReference()
        {
            var absolute = PeakSequence();
            // The absolute reference is wn/10, which is 100 at 1000 cm-1 (index 300).
            absolute.m_spectraData[0].m_sData = absolute.m_nWavenumbers.Select(wn => wn / 10).ToList();
            var filter = new SpectrometerDifferenceFunctionSpectralFilter { AbsoluteReferenceSpectrum = new CompressedSpectrum(absolute, 0) };

            Assert.True(filter.Process(PeakSequence()));
            // With no current reference the flat input of 50 is expected unchanged at 1000 cm-1.
            Assert.Equal(50.0, filter.output.m_spectraData[0].m_sData[300]);

            filter.CurrentReferenceSpectrum = new CompressedSpectrum(PeakSequence(), 0);
            Assert.True(filter.Process(PeakSequence()));
            // At 1000 cm-1: 50 - (100 - 50).
            Assert.Equal(0.0, filter.output.m_spectraData[0].m_sData[300], 3);
        }

        [Fact]
        public void GaussianPeak_WithNoUsableRange_GivesNaN()
        {
            var seq = PeakSequence((1000, 100));
            // Both bounds of the range are 300, so the range has no width and the height is
            // expected as NaN.
            var peak = new GaussianPeak(seq, 300, new[] { 300.0, 300.0 });

            Assert.True(double.IsNaN(peak.PeakHeight(seq.m_spectraData[0].m_sData)));
        }

        [Fact]
        public void CalibrationCurveAndCustomizations_ThroughXml_KeepWhatTheyHold()
        {
            string strVector = Path.Combine(BaseTests.NewScratchFolder(), "vector.txt");
            // The vector holds 0.5 and 2, so inputs 1 and 2 give 0.5·1 + 2·2 = 4.5 after the curve
            // goes through XML and back.
            File.WriteAllText(strVector, "Vector: [0.5 2]");
            BaseCalibrationCurve curve = new PartialLeastSquaresCalibrationCurve(strVector);
            var customizations = XmlStringSerialization.Deserialize<AnalyteCustomizationParameters>(
                "<AnalyteCustomizationParameters xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Parameters>" +
                "<AnalyteCustomizationParameterBase xsi:type=\"DensityCustomization\" UPID=\"P-1\" Name=\"density\" Density=\"1.2\" /></Parameters></AnalyteCustomizationParameters>");

            // Reading the XML back through the base type checks that the concrete curve type is
            // kept in it.
            var readCurve = (PartialLeastSquaresCalibrationCurve)XmlStringSerialization.Deserialize<BaseCalibrationCurve>(curve.Serialize());
            var readCustomizations = XmlStringSerialization.Deserialize<AnalyteCustomizationParameters>(customizations.Serialize());

            Assert.Equal(4.5, readCurve.Calculate(new List<double> { 1, 2 }));
            Assert.Equal(1.2, ((DensityCustomization)readCustomizations.Find("P-1", "density")).Density);
        }

        [Fact]
        public void LibraryMatching_RanksTheMatchingEntryFirst()
        {
            var library = new Library { Name = "test" };
            library.Add(PeakSequence((700, 100)), "seven hundred");
            library.Add(PeakSequence((1000, 100), (1200, 50)), "one thousand");
            library.Add(PeakSequence((1300, 100)), "thirteen hundred");
            string strFile = Path.Combine(BaseTests.NewScratchFolder(), "test.xmllib");
            library.Save(strFile);
            // Saving into a folder that does not exist returns false instead of throwing.
            Assert.False(library.Save(Path.Combine(Path.GetDirectoryName(strFile), "missing", "test.xmllib")));
            var matching = new LibraryMatching(Library.Load(strFile));

            var measured = PeakSequence((1000, 100), (1200, 50));
            // Scaling the stored shape by 2.5 checks that the match does not depend on overall
            // intensity: the same shape is expected to score an HQI above 0.99.
            measured.m_spectraData[0].m_sData = measured.m_spectraData[0].m_sData.Select(d => 2.5 * d).ToList();

            // A second match, as for a new measurement, ranks the entries afresh.
            matching.Match(PeakSequence((700, 100)));
            matching.Match(measured);

            Assert.Equal(3, matching.Count);
            Assert.Equal("one thousand", matching.MatchingSpectra[0].Name);
            Assert.True(Convert.ToDouble(matching.MatchingSpectra[0].Attributes["HQI"]) > 0.99);

            // A dark entry (all zero) has no HQI: it ranks last instead of stopping the match.
            var dark = PeakSequence();
            dark.m_spectraData[0].m_sData = dark.m_spectraData[0].m_sData.Select(d => 0.0).ToList();
            library.Add(dark, "dark");
            var withDark = new LibraryMatching(library);
            withDark.Match(measured);
            Assert.Equal("one thousand", withDark.MatchingSpectra.First().Name);
            Assert.Equal("dark", withDark.MatchingSpectra.Last().Name);
        }

        [Fact]
        public void HardwareCalibration_OnPolystyrene_PutsThePeaksWithinAWavenumber()
        {
            // A 512-pixel spectrometer whose true axis is wn = 100 + 3.9 p - 0.0006 p^2.
            Func<double, double> pixelOf = wn => (3.9 - Math.Sqrt(3.9 * 3.9 - 4 * 0.0006 * (wn - 100))) / (2 * 0.0006);
            var calibration = new HardwareCalibration(new PolystyreneFourPoint());
            // The axis holds plain pixel indices 0 to 511, so the calibration starts from pixels,
            // not wavenumbers.
            var seq = new Sequence { m_nWavenumbers = Enumerable.Range(0, 512).Select(p => (double)p).ToList() };
            // Each polystyrene band becomes a peak of 1000 times its listed height, one pixel wide
            // (sigma 1), on a baseline of 20.
            seq.m_spectraData.Add(new Spectrum
            {
                m_sData = seq.m_nWavenumbers.Select(p => 20.0 + CalibrationStandardData.PolystyreneBands
                    .Select((wn, i) => 1000 * CalibrationStandardData.PolystyreneHeights[i] * Math.Exp(-Math.Pow(p - pixelOf(wn), 2) / 2)).Sum()).ToList()
            });
            double dblStrongest = pixelOf(1001.4);
            // Pixel offset of each calibration peak from the 1001.4 cm-1 band, passed to
            // PredictCalibration as the expected spacing.
            double[] spacing = calibration.CalibrationPeakLocations.Select(wn => pixelOf(wn) - dblStrongest).ToArray();

            calibration.m_dblCalibrationPoints = calibration.PredictCalibration(seq, spacing);
            Assert.True(calibration.Calibrate());

            for (int i = 0; i < calibration.Points; i++)
            {
                // After Calibrate, each found pixel must map back to its band within 1 cm-1.
                Assert.Equal(calibration.CalibrationPeakLocations[i], calibration.PixelToWavenumber(calibration.m_dblCalibrationPoints[i]), 1.0);
            }
            Assert.False(calibration.HasCalibrationError(calibration.m_dblCalibrationPoints, out double dblMaxError, out _));
            Assert.True(dblMaxError < 1.0);
        }

        [Fact]
        public void IntensityCompensation_SavedLoadedAndApplied()
        {
            var factors = PeakSequence();
            // The factors are 2 below 1000 cm-1 and 0.5 from 1000 cm-1 up.
            factors.m_spectraData[0].m_sData = factors.m_nWavenumbers.Select(wn => wn < 1000 ? 2.0 : 0.5).ToList();
            var data = new IntensityCompensationData { new SpectrometerIntensityReferenceSet("SN-1") };
            data[0].Items.Add(new IntensityCompensationArray(factors, "UPID-1"));
            string strFile = Path.Combine(BaseTests.NewScratchFolder(), IntensityCompensationData.Filename);

            data.Save(strFile);
            var array = IntensityCompensationData.Load(strFile).Get("SN-1", "UPID-1");
            var compensated = array.Calculate(PeakSequence());

            // A serial number with no stored reference set gives null.
            Assert.Null(IntensityCompensationData.Load(strFile).Get("SN-2", "UPID-1"));
            // The flat 50 becomes 50·2 = 100 at 600 cm-1 (index 100) and 50·0.5 = 25 at 1400 cm-1
            // (index 500); the background is expected to be compensated the same way.
            Assert.Equal(100.0, compensated.m_spectraData[0].m_sData[100], 6);
            Assert.Equal(25.0, compensated.m_spectraData[0].m_sData[500], 6);
            Assert.Equal(100.0, compensated.m_spectraBackground.m_sData[100], 6);
        }
    }
}
