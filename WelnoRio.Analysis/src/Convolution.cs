/*
 * Convolves (isign 1) or deconvolves (isign -1) data with a response through real FFTs, leaving
 * the result in ans, and throws for any other isign. The response is wrapped, both arrays go
 * through FFT.realft, bins are multiplied or divided, and the inverse transform follows.
 */
using System;

namespace WelnoRio.Analysis
{
    public class Convolution
    {
        public Convolution(double[] data, double[] respns, int isign, ref double[] ans)
        {
            int i;
            int no2;
            int n = data.Length;
            int m = respns.Length;
            double mag2;
            double tmp;
            double[] fft = new double[n];

            // Wrap-around layout: with m = 3, respns[1] goes to fft[1] and respns[2], the negative
            // lag, to fft[n - 1].
            fft[0] = respns[0];

            for (i = 1; i < (m + 1) / 2; i++)
            {
                fft[i] = respns[i];
                fft[n - i] = respns[m - i];
            }

            for (i = (m + 1) / 2; i < n - (m - 1) / 2; i++)
            {
                fft[i] = 0.0;
            }

            for (i = 0; i < ans.Length; i++)
            {
                ans[i] = (i < n ? data[i] : 0.0);
            }

            FFT.realft(ref ans, 1);
            FFT.realft(ref fft, 1);
            // Dividing by n/2 supplies the scaling that FFT.realft leaves out of its inverse.
            no2 = n >> 1;
            if (isign == 1)
            {
                for (i = 2; i < n; i += 2)
                {
                    tmp = ans[i];
                    ans[i] = (ans[i] * fft[i] - ans[i + 1] * fft[i + 1]) / no2;
                    ans[i + 1] = (ans[i + 1] * fft[i] + tmp * fft[i + 1]) / no2;
                }
                // In packed format, index 0 holds the zero-frequency bin and index 1 the
                // top-frequency bin. Both are real, so they skip the complex product.
                ans[0] = ans[0] * fft[0] / no2;
                ans[1] = ans[1] * fft[1] / no2;
            }
            else if (isign == -1)
            {
                for (i = 2; i < n; i += 2)
                {
                    mag2 = fft[i] * fft[i] + fft[i + 1] * fft[i + 1];
                    tmp = ans[i];
                    ans[i] = (ans[i] * fft[i] + ans[i + 1] * fft[i + 1]) / mag2 / no2;
                    ans[i + 1] = (ans[i + 1] * fft[i] - tmp * fft[i + 1]) / mag2 / no2;
                }
                ans[0] = ans[0] / fft[0] / no2;
                ans[1] = ans[1] / fft[1] / no2;
            }
            else
            {
                throw new ArgumentException("Improper value for isign");
            }
            FFT.realft(ref ans, -1);
        }
    }
}
