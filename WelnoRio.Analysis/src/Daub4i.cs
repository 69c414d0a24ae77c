/*
 * Implements a four-coefficient Daubechies wavelet step on an interval instead of periodically.
 * Interior outputs use the same four weights as the periodic filter. The outputs nearest each end
 * use separate boundary rows that read only values inside the array. filt performs one pyramid
 * level, forward for isign >= 0 or inverse otherwise, through a scratch buffer. condition adjusts
 * the end values before the forward transform and after the inverse one.
 */
using System.Linq;
namespace WelnoRio.Analysis
{
    public class Daub4i : Wavelet
    {
        #region Boundary conditions
		/* Note:
		 * Detail in this interval must be left out to prevent overlap of the initial and
		 * final transform subroutines. The indicies are from Numerical Recipes in C, but
		 * transposed - this wavelet represents a matrix, however the Numerical Recipes
		 * in C code uses pointers to traverse rows and columns - the matrix transform here
		 * is in row/column items and therefore must be indexed differently.
		 */
        double C0 = 0.4829629131445341;
        double C1 = 0.8365163037378077;
        double C2 = 0.2241438680420134;
        double C3 = -0.1294095225512603;
                
        /// <summary>
        /// Rows 0 and 1 weight the first three inputs, and rows 2 and 3 the first five. Rows 4 and
        /// 5 weight the last five inputs, and rows 6 and 7 the last three. The inverse reads the
        /// same weights column-wise, as a transpose.
        /// </summary>
        double R00 = 0.603332511928053;
        double R01 = 0.690895531839104;
        double R02 = -0.398312997698228;

        double R10 = -0.796543516912183;
        double R11 = 0.546392713959015;
        double R12 = -0.258792248333818;

        double R20 = 0.0375174604524466;
        double R21 = 0.457327659851769;
        double R22 = 0.850088102549165;
        double R23 = 0.223820356983114;
        double R24 = -0.129222743354319;

        double R30 = 0.0100372245644139;
        double R31 = 0.122351043116799;
        double R32 = 0.227428111655837;
        double R33 = -0.836602921223654;
        double R34 = 0.483012921773304;

        double R43 = 0.443149049637559;
        double R44 = 0.767556669298114;
        double R45 = 0.374955331645687;
        double R46 = 0.190151418429955;
        double R47 = -0.194233407427412;

        double R53 = 0.23155759500679;
        double R54 = 0.401069519430217;
        double R55 = -0.717579999353722;
        double R56 = -0.363906959570891;
        double R57 = 0.371718966535296;

        double R65 = 0.230389043796969;
        double R66 = 0.434896997965703;
        double R67 = 0.870508753349866;

        double R75 = -0.539822500731772;
        double R76 = 0.801422961990337;
        double R77 = -0.257512919478482;
        #endregion

        #region Filter overrides
        public override void filt(ref double[] a, int n, int isign)
        {
            // Eight points are needed so the five-point boundary rows at both ends fit. Shorter
            // lengths leave a unchanged, so pyramid passes at length 4 do nothing here.
            if (n < 8)
                return;

            int nh, nh1, i, j;
            double[] wksp = new double[n];

            nh = n >> 1;
            nh1 = nh;

            if (isign >= 0)               // apply Pyramid
            {
                //Initial boundary conditions. first y1
                wksp[0] = R00 * a[0] + R01 * a[1] + R02 * a[2];
                wksp[nh] = R10 * a[0] + R11 * a[1] + R12 * a[2];

                //initial boundary condition to order epsilon^2
                wksp[1] = R20 * a[0] + R21 * a[1] + R22 * a[2] + R23 * a[3] + R24 * a[4];
                wksp[nh + 1] = R30 * a[0] + R31 * a[1] + R32 * a[2] + R33 * a[3] + R34 * a[4];

                // Interior rows start at input 3 and step by two. The trailing boundary rows
                // overwrite the pass with i = nh-2; for n = 8 that is the only pass (j = 3, slots
                // 2 and 6).
                for (i = 2, j = 3; j < n - 4; j += 2, i++)
                {
                    wksp[i] = C0 * a[j] + C1 * a[j + 1] + C2 * a[j + 2] + C3 * a[j + 3];
                    wksp[i + nh] = C3 * a[j] - C2 * a[j + 1] + C1 * a[j + 2] - C0 * a[j + 3];
                }

                //final boundary conditions
                wksp[nh1 - 2] = R43 * a[n - 5] + R44 * a[n - 4] + R45 * a[n - 3] + R46 * a[n - 2] + R47 * a[n - 1];
                wksp[n - 2] = R53 * a[n - 5] + R54 * a[n - 4] + R55 * a[n - 3] + R56 * a[n - 2] + R57 * a[n - 1];
                wksp[nh1 - 1] = R65 * a[n - 3] + R66 * a[n - 2] + R67 * a[n - 1];
                wksp[n - 1] = R75 * a[n - 3] + R76 * a[n - 2] + R77 * a[n - 1];
            }
            else                           // apply inverse Pyramid
            {
                // Initial Boundaries
                wksp[0] = R00 * a[0] + R10 * a[nh + 0] + R20 * a[1] + R30 * a[nh + 1];
                wksp[1] = R01 * a[0] + R11 * a[nh + 0] + R21 * a[1] + R31 * a[nh + 1];
                wksp[2] = R02 * a[0] + R12 * a[nh + 0] + R22 * a[1] + R32 * a[nh + 1];
                // With n = 8 (nh = 4) there is no interior row, so outputs 3 and 4 join the
                // leading rows directly to the trailing ones. Here a[5] is a[nh+1], a[2] is
                // a[nh-2] and a[6] is a[n-2].
                if (n == 8)
                {
                    wksp[3] = R23 * a[1] + R33 * a[5] + R43 * a[2] + R53 * a[6];
                    wksp[4] = R24 * a[1] + R34 * a[5] + R44 * a[2] + R54 * a[6];
                }
                else
                {
                    wksp[3] = R23 * a[1] + R33 * a[nh + 1] + C0 * a[2] + C3 * a[nh + 2];
                    wksp[4] = R24 * a[1] + R34 * a[nh + 1] + C1 * a[2] - C2 * a[nh + 2];

                    // again to third order in epsilon
                    wksp[n - 5] = C2 * a[nh - 3] + C1 * a[n - 3] + R43 * a[nh - 2] + R53 * a[n - 2];
                    wksp[n - 4] = C3 * a[nh - 3] - C0 * a[n - 3] + R44 * a[nh - 2] + R54 * a[n - 2];
                }
                //Bulk Interior
                for (i = 2, j = 5; i < nh - 3; i++)
                {
                    wksp[j++] = C2 * a[i] + C1 * a[i + nh] + C0 * a[i + 1] + C3 * a[i + nh + 1];
                    wksp[j++] = C3 * a[i] - C0 * a[i + nh] + C1 * a[i + 1] - C2 * a[i + nh + 1];

                }
                //Final boundary conditions
                wksp[n - 3] = R45 * a[nh - 2] + R55 * a[n - 2] + R65 * a[nh - 1] + R75 * a[n - 1];
                wksp[n - 2] = R46 * a[nh - 2] + R56 * a[n - 2] + R66 * a[nh - 1] + R76 * a[n - 1];
                wksp[n - 1] = R47 * a[nh - 2] + R57 * a[n - 2] + R67 * a[nh - 1] + R77 * a[n - 1];
            }

            for (i = 0; i < n; i++)
                a[i] = wksp[i];
        }

        /// <summary>
        /// Rescales only the first two and last two values with fixed weights, using separate
        /// weight sets for forward and inverse. wt1 calls it before the forward pyramid and after
        /// the inverse one.
        /// </summary>
        public override void condition(ref double[] a, int n, int isign)
        {
            if (n < 4)                        // Catch for error, not recommended for digital signal processing
                return;

            // Local constants
            double a1, a2, a3, a4;

            if (isign >= 0)     // apply Pyramid
            {
                a1 = 0.324894048898962 * a[0] + 0.0371580151158803 * a[1];
                a2 = 1.0014454049813 * a[1];
                a3 = 1.08984305289504 * a[n - 2];
                a4 = -0.800813234246437 * a[n - 2] + 2.09629288435324 * a[n - 1];

            }
            else                // apply inverse Pyramid
            {
                a1 = 3.07792649138669 * a[0] - 0.114204567242137 * a[1];
                a2 = 0.998556681198888 * a[1];
                a3 = 0.917563310922261 * a[n - 2];
                a4 = 0.350522032550918 * a[n - 2] + 0.477032578540915 * a[n - 1];

            }
            // All four values are computed before any write because a4 reads a[n-2], which the a3
            // store replaces. Requiring n >= 4 keeps the four slots distinct.
            a[0] = a1;
            a[1] = a2;
            a[n - 2] = a3;
            a[n - 1] = a4;

        }
        #endregion
    }
}
