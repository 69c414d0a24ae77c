/*
 * Supplies colors for the spectrum chart: a fixed cycle of series colors, shade variations of a
 * base color, a lookup of a series' current color on the bound chart, and a green-to-red gradient
 * for a list of values. The only instance state is the bound chart, which GetSeriesColor reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace WelnoRio.UI.Charts
{
    public class SpectrumChartColors
    {
        private RamanSpectrumChart BoundChart;

        public static List<Color> ColorSequence = new List<Color>
        {
            Color.Green,
            Color.MediumBlue,
            Color.Purple,
            Color.Red,
            Color.Orange,
            Color.Gray,
            Color.Brown,
            Color.DarkGreen,
            Color.DarkBlue,
            Color.DarkMagenta,
            Color.DarkRed,
            Color.DarkOrange,
            Color.DarkGray,
            Color.DarkGoldenrod

        };
        public Color DefaultFirstSpectrumColor = Color.Yellow;

        public SpectrumChartColors(RamanSpectrumChart rsc)

        {
            BoundChart = rsc;
        }


        /// <summary>
        /// Wraps around the 14 listed colors, so n 15 gives index 1, which is MediumBlue.
        /// </summary>
        public Color GetNextArrayColor(int n)
        {
            return ColorSequence[n % ColorSequence.Count];
        }

        /// <summary>
        /// Raises the dominant channel by 10 per step, modulo 256. Red (255,0,0) with i 1 becomes
        /// (9,0,0). A tie for the highest channel counts as red whenever red is part of the tie.
        /// When green and blue tie above red, no branch matches and c is returned unchanged.
        /// </summary>
        public Color GetNextRelatedColor(Color c, int i = 0)
        {
            if (i == 0)
            {
                return c;
            }

            int s = 10;

            var r = c.R;
            var b = c.B;
            var g = c.G;
            var a = c.A;

            if ((r >= b) && (r >= g))
            {
                c = Color.FromArgb(a, (r + (i * s)) % 256, (int)g, (int)b);
            }
            else if ((g > b) && (g > r))
            {
                c = Color.FromArgb(a, (int)r, (g + (i * s)) % 256, (int)b);
            }
            else if ((b > r) && (b > g))
            {
                c = Color.FromArgb(a, (int)r, (int)g, (b + (i * s)) % 256);
            }

            return c;
        }

        public Color GetSeriesColor(string name)
        {
            // Returns Transparent when there is no bound chart or no series with that name.
            if (BoundChart?.Series.FindByName(name) != null)
            { return BoundChart.Series[name].Color; }
            return Color.Transparent;
        }

        /// <summary>
        /// Missing bounds are taken from the values themselves, so the lowest value maps to pure
        /// green and the highest to pure red.
        /// </summary>
        public List<Color> GenerateColorArray(List<double> values, double? MinValue = null, double? MaxValue = null)
        {
            var ColorList = new List<Color>();

            var greenish = Color.Green;
            var redish = Color.Red;

            double max, min;

            if (MaxValue != null)
                max = (double)MaxValue;
            else
                max = values.Max();

            if (MinValue != null)
                min = (double)MinValue;
            else
                min = values.Min();


            double colorInterpB;
            double colorInterpG;

            var bInterDelta = redish.B - greenish.B;
            var gInterDelta = redish.G - greenish.G;
            var rInterDelta = redish.R - greenish.R;

            foreach (var intensity in values)
            {
                // n is the value's position between min and max. Interpolating from Green
                // (0,128,0) to Red (255,0,0), n 0.5 gives (128,64,0). Values outside the bounds
                // give n outside 0 to 1, and Rescale then clamps each channel.
                var n = (intensity - min) / (max - min);
                colorInterpB = (int)Math.Round(greenish.B + bInterDelta * n, 0);
                colorInterpG = (int)Math.Round(greenish.G + gInterDelta * n, 0);

                ColorList.Add(Color.FromArgb(Rescale((int)Math.Round(greenish.R + rInterDelta * n, 0)), Rescale((int)colorInterpG), Rescale((int)colorInterpB)));
            }

            return ColorList;
        }

        /// <summary>
        /// Clamps a channel value to the 0 to 255 range that Color.FromArgb accepts.
        /// </summary>
        static int Rescale(double d)
        {
            if (d > 255)
            {
                return 255;
            }
            if (d < 0)
            {
                return 0;
            }
            return (int)d;
        }
    }
}
