/*
 * Computes radix-2 fast Fourier transforms over double arrays. four1 transforms interleaved
 * complex data, realft builds a real transform on top of it, and nextpow rounds a size up to a
 * power of two. realft hands the whole array to four1 as n/2 complex values, so lengths must be
 * powers of two or four1 throws. Neither transform rescales its inverse.
 */
using System;

namespace WelnoRio.Analysis
{
    public class FFT
    {

        /// <summary>
        /// Transforms n real values in place. Forward runs a complex FFT of the n/2 packed pairs,
        /// then the loop untangles the two halves into the spectrum; bins 0 and n/2 are both real
        /// and are stored in data[0] and data[1]. Inverse runs the same steps in reverse order, and
        /// its results come out multiplied by n/2.
        /// </summary>
        public static void realft(ref double[] data, int isign)
        {
            int i, i1, i2, i3, i4;
            int n = data.Length;
            double c1 = 0.5;
            double c2, h1r, h1i, h2r, h2i;
            double wr, wi, wpr, wpi, wtemp, theta;

            theta = Math.PI / (n >> 1);
            if (isign == 1)
            {
                c2 = -0.5;
                four1(ref data, 1);
            }
            else
            {
                c2 = 0.5;
                theta = -theta;
            }
            // Twiddle recurrence: wpr = cos(theta) - 1 and wpi = sin(theta), so each step rotates
            // (wr, wi) by theta without calling Sin again. It starts at theta because bin 0 is
            // handled after the loop.
            wtemp = Math.Sin(0.5 * theta);
            wpr = -2.0 * wtemp * wtemp;
            wpi = Math.Sin(theta);
            wr = 1.0 + wpr;
            wi = wpi;
            for (i = 1; i < (n >> 2); i++)
            {
                i2 = 1 + (i1 = i + i);
                i4 = 1 + (i3 = n - i1);
                h1r = c1 * (data[i1] + data[i3]);
                h1i = c1 * (data[i2] - data[i4]);
                h2r = -c2 * (data[i2] + data[i4]);
                h2i = c2 * (data[i1] - data[i3]);
                data[i1] = h1r + wr * h2r - wi * h2i;
                data[i2] = h1i + wr * h2i + wi * h2r;
                data[i3] = h1r - wr * h2r + wi * h2i;
                data[i4] = -h1i + wr * h2i + wi * h2r;
                wr = (wtemp = wr) * wpr - wi * wpi + wr;
                wi = wi * wpr + wtemp * wpi + wi;
            }
            if (isign == 1)
            {
                data[0] = (h1r = data[0]) + data[1];
                data[1] = h1r - data[1];
            }
            else
            {
                data[0] = c1 * ((h1r = data[0]) + data[1]);
                data[1] = c1 * (h1r - data[1]);
                four1(ref data, -1);
            }
        }


        private static void SWAP(ref double temp1, ref double temp2)
        {
            double temp = temp1;
            temp1 = temp2;
            temp2 = temp;
        }

        /// <summary>
        /// Radix-2 complex FFT of n values stored as (re, im) pairs, so data needs 2n entries.
        /// isign sets the exponent sign, and no scaling is applied.
        /// </summary>
        public static void four1(ref double[] data, int n, int isign)
        {
            if (n < 2 || (n & (n - 1)) != 0)
            {
                throw new System.ArithmeticException("n must be power of 2 in four1");
            }
            int nn = n << 1;
            int j, m;
            int i = 1;
            // Bit-reversal reordering with 1-based indices i and t, hence the -1 offsets.
            for (int t = 1; t < nn; t += 2)
            {
                if (i > t)
                {
                    SWAP(ref data[i - 1], ref data[t - 1]);
                    SWAP(ref data[i], ref data[t]);
                }
                m = n;
                while (m >= 2 && i > m)
                {
                    i -= m;
                    m = m >> 1;
                }
                i += m;
            }
            // Butterfly passes double mmax each round; 6.28318530717959 is 2π.
            for (int mmax = 2; nn > mmax; mmax = j)
            {
                j = mmax << 1;
                double wr, wi, wpr, wpi, wtemp;
                double theta = isign * (6.28318530717959 / mmax);
                wtemp = Math.Sin(0.5 * theta);
                wpr = -2.0 * wtemp * wtemp;
                wpi = Math.Sin(theta);
                wr = 1.0;
                wi = 0.0;
                for (m = 1; m < mmax; m += 2)
                {
                    for (int k = m; k <= nn; k += j)
                    {
                        i = k + mmax;
                        double tempi = wr * data[i - 1] - wi * data[i];
                        double tempr = wr * data[i] + wi * data[i - 1];
                        data[i - 1] = data[k - 1] - tempi;
                        data[i] = data[k] - tempr;
                        data[k - 1] = data[k - 1] + tempi;
                        data[k] = data[k] + tempr;
                    }
                    wr = (wtemp = wr) * wpr - wi * wpi + wr;
                    wi = wi * wpr + wtemp * wpi + wi;
                }
            }
        }

        public static void four1(ref double[] data, int isign)
        {
            four1(ref data, data.Length / 2, isign);
        }

        /// <summary>
        /// Returns the smallest power of two at or above x by filling all lower bits: x = 5 becomes
        /// 4, then 7, and 8 is returned. Zero and negative inputs return 0.
        /// </summary>
        public static int nextpow(int x)
        {
            if (x < 0)
            {
                return 0;
            }
            x--;
            x |= x >> 1;
            x |= x >> 2;
            x |= x >> 4;
            x |= x >> 8;
            x |= x >> 16;
            return x + 1;
        }
    }
}
