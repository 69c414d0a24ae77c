using System;
using System.Linq;
using WelnoRio.Base;

namespace WelnoRio.Analysis
{
    /// <summary>
    /// Reference spectra built from published Raman band positions (cm-1) and relative
    /// intensities, each band a Lorentzian.
    /// </summary>
    public static class ReferenceSpectra
    {
        /// <summary>
        /// Bisphenol A polycarbonate, the material of the sample cartridge.
        /// </summary>
        public static readonly CompressedSpectrum POLYCARB = FromBands("Polycarbonate",
            new[] { 635.0, 704, 736, 830, 887, 1112, 1180, 1236, 1302, 1410, 1455, 1603, 1775 },
            new[] { 0.15, 0.2, 0.2, 0.2, 0.6, 0.4, 0.3, 0.3, 0.15, 0.1, 0.15, 0.8, 0.2 });

        /// <summary>
        /// High-density polyethylene, the material of the other sample cartridge.
        /// </summary>
        public static readonly CompressedSpectrum HDPE = FromBands("HDPE",
            new[] { 1062.0, 1128, 1170, 1295, 1416, 1440, 1460 },
            new[] { 0.6, 0.6, 0.1, 0.7, 0.3, 0.8, 0.5 });

        /// <summary>
        /// A spectrum from 200 to 3200 cm-1 in 1 cm-1 steps: Lorentzian bands of 8 cm-1 full
        /// width at the given positions and heights.
        /// </summary>
        public static CompressedSpectrum FromBands(string strName, double[] dblPositions, double[] dblHeights)
        {
            const double dblHalfWidth = 4.0;
            var cs = new CompressedSpectrum();
            cs.Attributes["Name"] = strName;
            for (double wn = 200; wn <= 3200; wn += 1)
            {
                double d = dblPositions.Select((p, i) => dblHeights[i] / (1.0 + Math.Pow((wn - p) / dblHalfWidth, 2))).Sum();
                cs.Data.Add(new SpectrumPoint(wn, 1000.0 * d));
            }
            return cs;
        }
    }
}
