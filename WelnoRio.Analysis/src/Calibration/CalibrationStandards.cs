/*
 * Defines calibration standards. Each constructor passes CalibrationStandardData.Set three things:
 * a name, the band positions the calibration matches, and a fuller band list with relative
 * heights. The reference spectrum is built from that band list and stored as XML. Set fills every
 * field of the standard in one call, and every standard gets the same peak width and the same
 * quality and error limits. So the subclasses differ only in their band data and, in three of
 * them, a suggested integration time.
 */
using System;
using System.Linq;

namespace WelnoRio.Analysis.Calibration
{
    /// <summary>
    /// The calibration standards: published Raman band positions (cm-1; ASTM E1840 where it
    /// lists the material) and a reference spectrum built from them.
    /// </summary>
    public static class CalibrationStandardData
    {
        /// <summary>
        /// Sets the peaks the calibration uses and the reference spectrum, which also shows
        /// the standard's other bands.
        /// </summary>
        public static void Set(CalibrationStandard standard, string strName, double[] dblPeaks, double[] dblBands, double[] dblHeights)
        {
            standard.Name = strName;
            standard.m_dblCalibrationPeakLocations = dblPeaks;
            // Gives each calibration peak a width of 5, so m_nPeakWidths always has the same
            // length as m_dblCalibrationPeakLocations.
            standard.m_nPeakWidths = Enumerable.Repeat(5, dblPeaks.Length).ToArray();
            // dblBands and dblHeights are paired by index. Every caller here passes arrays of
            // equal length, and the largest height in each is 1.0.
            standard.m_xmlReferenceSpectrum = ReferenceSpectra.FromBands(strName, dblBands, dblHeights).ToXml(false);
            standard.RequiredMinimumHitQualityIndex = 0.8;
            standard.MaximumAllowedCalibrationError = 1.0;
        }

        /// <summary>
        /// Both polystyrene standards pass these same array instances, so changing an entry alters
        /// both reference spectra.
        /// </summary>
        public static readonly double[] PolystyreneBands = { 620.9, 795.8, 1001.4, 1031.8, 1155.3, 1450.5, 1583.1, 1602.3, 2852.4, 2904.5, 3054.3 };
        public static readonly double[] PolystyreneHeights = { 0.25, 0.1, 1.0, 0.3, 0.2, 0.15, 0.1, 0.35, 0.3, 0.5, 0.8 };
    }

    [Serializable]
    public class PolystyreneFourPoint : CalibrationStandard
    {
        public PolystyreneFourPoint()
        {
            // Each of these four peaks is also one of the polystyrene bands, so it appears in the
            // reference spectrum.
            CalibrationStandardData.Set(this, "Polystyrene (4 points)", new[] { 620.9, 1001.4, 1450.5, 1602.3 },
                CalibrationStandardData.PolystyreneBands, CalibrationStandardData.PolystyreneHeights);
        }
    }

    [Serializable]
    public class PolystyreneEightPoint : CalibrationStandard
    {
        public PolystyreneEightPoint()
        {
            // Uses the first eight polystyrene bands. The three bands above 2800 appear only in
            // the reference spectrum.
            CalibrationStandardData.Set(this, "Polystyrene (8 points)", new[] { 620.9, 795.8, 1001.4, 1031.8, 1155.3, 1450.5, 1583.1, 1602.3 },
                CalibrationStandardData.PolystyreneBands, CalibrationStandardData.PolystyreneHeights);
        }
    }

    /// <summary>
    /// Toluene and acetonitrile, 50:50 by volume.
    /// </summary>
    [Serializable]
    public class TolueneAcetonitrile : CalibrationStandard
    {
        public TolueneAcetonitrile()
        {
            // The bands at 379.8, 1030.6 and 1376.0, and those above 2200, are in the reference
            // spectrum but are not calibration peaks.
            CalibrationStandardData.Set(this, "Toluene / acetonitrile", new[] { 521.7, 786.5, 918.0, 1003.6, 1211.4, 1605.1 },
                new[] { 379.8, 521.7, 786.5, 918.0, 1003.6, 1030.6, 1211.4, 1376.0, 1605.1, 2249.4, 2942.8 },
                new[] { 0.2, 0.3, 0.6, 0.4, 1.0, 0.5, 0.25, 0.2, 0.2, 0.6, 0.9 });
            SuggestedIntegrationTime = 2000;
        }
    }

    [Serializable]
    public class PhenylboronicAcid : CalibrationStandard
    {
        public PhenylboronicAcid()
        {
            CalibrationStandardData.Set(this, "Phenylboronic acid", new[] { 618.5, 707.0, 1000.9, 1599.5 },
                new[] { 618.5, 707.0, 1000.9, 1027.4, 1185.0, 1599.5, 3060.0 },
                new[] { 0.2, 0.15, 1.0, 0.4, 0.2, 0.5, 0.6 });
            SuggestedIntegrationTime = 2000;
        }
    }

    [Serializable]
    public class Cyclohexane : CalibrationStandard
    {
        public Cyclohexane()
        {
            // The seven calibration peaks are the first seven bands. The four bands above 2600
            // appear only in the reference spectrum.
            CalibrationStandardData.Set(this, "Cyclohexane", new[] { 384.1, 426.3, 801.3, 1028.3, 1157.6, 1266.4, 1444.4 },
                new[] { 384.1, 426.3, 801.3, 1028.3, 1157.6, 1266.4, 1444.4, 2664.4, 2852.9, 2923.8, 2938.3 },
                new[] { 0.2, 0.25, 1.0, 0.5, 0.15, 0.3, 0.35, 0.1, 0.9, 0.8, 0.9 });
            SuggestedIntegrationTime = 2000;
        }
    }
}
