/*
 * Estimates a baseline under the last spectrum and subtracts it. Each pass pads the spectrum,
 * applies a wavelet transform, keeps only the first 8 coefficients, and transforms back. The
 * working spectrum is then clipped down to that smooth curve. After Repetitions passes, output is
 * the input minus the clipped curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelnoRio.Base;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    public class WaveletBackgroundSubtraction : SpectralFilter
    {
        public int Repetitions
        {
            get { return m_nRepetitions; }
            set { m_nRepetitions = value; }
        }
        protected int m_nRepetitions = 10;

        public WaveletBackgroundSubtraction()
        {
            input = null;
        }

        public WaveletBackgroundSubtraction(Sequence seq)
        {
            input = seq;
        }

        protected override bool Execute()
        {

            List<double> spectrum = new List<double>(input.m_spectraData.Last().m_sData);
            output.m_spectraData.Last().m_sData.Clear();

            for (int i = 0; i < m_nRepetitions; i++)
            {
                Daubs fc = new Daubs(10);
                WaveletAnalysis wave = new WaveletAnalysis();

                // 400 copies of the first value go before the data, and the last value fills the
                // rest of the array.
                int nPad = 400;
                double[] y = new double[FFT.nextpow(input.m_spectraData.Last().m_sData.Count + nPad + 100)];
                for (int j = 0; j < nPad; j++)
                    y[j] = spectrum[0];
                for (int j = nPad; j < spectrum.Count + nPad; j++)
                    y[j] = spectrum[j - nPad];
                for (int j = spectrum.Count + nPad; j < y.Length; j++)
                    y[j] = spectrum[spectrum.Count - 1];

                wave.wt1( ref y, 1, fc );
                // Zeroing every coefficient from index 8 on leaves only the coarsest part of the
                // signal.
                for (int j = 8; j < y.Length; j++)
                    y[j] = 0;
                wave.wt1( ref y, -1, fc );

                // Values can only go down, e.g. 5 against a curve value of 3 becomes 3, so the
                // curve sinks toward the baseline with each pass.
                for (int j = 0; j < spectrum.Count; j++)
                    if (spectrum[j] > y[j + nPad])
                        spectrum[j] = y[j + nPad];
            }
            for (int i = 0; i < spectrum.Count; i++)
                output.m_spectraData.Last().m_sData.Add(input[i] - spectrum[i]);
            return true;
        }
    }
}
