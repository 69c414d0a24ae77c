/*
 * Performs one level of a periodic four-coefficient Daubechies wavelet step on the first n entries
 * of a. A non-negative isign splits the data into smoothed values in a[0..n/2-1] and details in
 * a[n/2..n-1]. A negative isign interleaves those halves back. The pyramid loops in
 * WaveletAnalysis call it at halving or doubling lengths.
 */
namespace WelnoRio.Analysis
{
    public class Daub4:Wavelet
    {
        public override void filt(ref double[] a, int n, int isign)
        {
            // Daubechies 4-coefficient filter
            const double c0 = 0.4829629131445341;
            const double c1 = 0.8365163037378077;
            const double c2 = 0.2241438680420134;
            const double c3 = -0.1294095225512603;

            if (n < 4)
                return;

            int nh, nh1, i, j;
            double[] wksp = new double[n];

            // local common things:
            nh = n >> 1;
            nh1 = nh;

            if (isign >= 0)  // apply Pyramid
            {
                // apply wavelet coefficients to data
                for (i = 0, j = 0; j < n - 3; j = j + 2, i++)
                {
                    // Simple convolution
                    wksp[i] = c0 * a[j] + c1 * a[j + 1] + c2 * a[j + 2] + c3 * a[j + 3];

                    // Relationship of coefficients
                    wksp[i + nh] = c3 * a[j] - c2 * a[j + 1] + c1 * a[j + 2] - c0 * a[j + 3];
                }

                // Loop wraps around the filter
                wksp[i] = c0 * a[n - 2] + c1 * a[n - 1] + c2 * a[0] + c3 * a[1];
                // The last pair wraps around to a[0] and a[1]. For n = 8 the loop fills slots 0-2
                // and 4-6, and this step fills slots 3 and 7.
                wksp[i + nh] = c3 * a[n - 2] - c2 * a[n - 1] + c1 * a[0] - c0 * a[1];
            }
            else    // apply inverse Pyramid
            {
                // The first output pair wraps back to the last smooth value a[nh-1] and the last
                // detail a[n-1]. The loop then rebuilds each later pair from smooth i, i+1 and
                // detail i+nh, i+nh+1.
                wksp[0] = c2 * a[nh1 - 1] + c1 * a[n - 1] + c0 * a[0] + c3 * a[nh1];
                wksp[1] = c3 * a[nh1 - 1] - c0 * a[n - 1] + c1 * a[0] - c2 * a[nh1];
                for (i = 0, j = 2; i < nh1 - 1; i++)
                {
                    wksp[j++] = c2 * a[i] + c1 * a[i + nh1] + c0 * a[i + 1] + c3 * a[i + nh1 + 1];
                    wksp[j++] = c3 * a[i] - c0 * a[i + nh1] + c1 * a[i + 1] - c2 * a[i + nh1 + 1];
                }
            }
            // Every output reads several inputs, so results go to wksp first and are copied back
            // only at the end.
            for (i = 0; i < n; i++)
                a[i] = wksp[i];
        }
    }

}
