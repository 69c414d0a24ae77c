/*
 * Computes a Savitzky-Golay derivative of a plain array, or of a spectrum's data, with window 15
 * and polynomial order 2 unless given. The spectrum version returns a deep copy whose data list is
 * replaced.
 */
using System.Collections.Generic;
using System.Linq;

using WelnoRio.Base;

namespace WelnoRio.Analysis.Filters
{
    internal static class CalculusExtensions
    {
        public static double[] Derivative(this double[] input, int derivative, int window = 15, int poly = 2)
        {
            // Window 15 gives 7; an even window rounds down, so 16 also gives 7.
            int middle = (window - 1) / 2;
            SavitskyGolay sg = new SavitskyGolay(window, middle, middle, derivative, poly);
            sg.Smoothed(input, out double[] output, 0, 0, SavitskyGolay.Style.CONSTANT);

            return output;
        }

        public static Spectrum Derivative(this Spectrum input, int derivative, int window = 15, int poly = 2)
        {
            double[] norm = Derivative(input.m_sData.ToArray(), derivative, window, poly);
            Spectrum spNorm = input.DeepCopy();
            spNorm.m_sData = new List<double>(norm);

            return spNorm;
        }


    }
}
