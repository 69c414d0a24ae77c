namespace WelnoRio.Analysis
{
  //Daubechies Wavelets of order n. When constructing an instance of this,
  //an order of n must be specified (allowed orders are 4, 10, 12, 20)
    public class Daubs:Wavelet
    {
        private double[] c4 = { 0.4829629131445341, 0.8365163037378079, 0.2241438680420134, -0.1294095225512604 };

        private double[] c10 = {0.160102398, 0.6038292698, 0.7243085284, 0.1384281459, -0.2422948871, -0.0322448696, 0.0775714938,
            -0.0062414902, -0.012580752,  0.0033357253 };

        private double[] c12 ={	0.11154074335	,0.494623890398,	0.751133908021,   0.315250351709, -0.226264693965,
            -0.129766867567, 0.097501605587,   0.02752286553, -0.031582039318, 0.000553842201, 
            0.004777257511, -0.001077301085 };

        private double[] c20 = {0.026670057901 , 0.188176800078 , 0.527201188932 , 0.688459039454 , 0.281172343661 , -0.249846424327 ,
            -0.195946274377 , 0.127369340336 , 0.093057364604 , -0.071394147166 , -0.029457536822 , 0.033212674059 ,
            0.003606553567 , -0.010733175483 , 0.001395351747 , 0.001992405295 , -0.000685856695 , -0.000116466855 ,
            0.0000935886700 , -0.0000132642030};				 

        private int ncof, ioff, joff;
        private double[] cc, cr;

        #region Constructors
        //Constructor. The argument is the wavelet order n, which selects the wavelet
        //filter coefficients. The orthogonal filters are stored in the array cc[i];
        //the associated quadrature mirror filters in cr[i].
        public Daubs(int n)
        {
            // Only orders 4, 10, 12 and 20 have coefficient tables. Any other order leaves cc, and
            // so cr, all zero, and filt then returns zeros.
            int k;
            double cr_sign;

            ncof = n;
            cc = new double[n];
            cr = new double[n];
            // Offsets centre the filter on each output pair; order 4 gives -2.
            ioff = joff = -(n >> 1);

            //fill in the correct coefficients for this particular order
            if (n == 4)
            {
                for (k = 0; k < n; k++)
                    cc[k] = c4[k];
            }
            else if (n == 10)
            {
                for (k = 0; k < n; k++)
                    cc[k] = c10[k];
            }
            else if (n == 12)
            {
                for (k = 0; k < n; k++)
                    cc[k] = c12[k];
            }
            else if (n == 20)
            {
                for (k = 0; k < n; k++)
                    cc[k] = c20[k];
            }

            cr_sign = -1.0;

            // cr is cc reversed with alternating signs. For order 4 this gives {cc[3], -cc[2],
            // cc[1], -cc[0]}, the same detail taps Daub4 uses.
            for (k = 0; k < n; k++)
            {
                cr[n - 1 - k] = cr_sign * cc[k];
                cr_sign = -cr_sign;
            }
        }
        #endregion

        //override the filt method. Filter a[] data
        public override void filt(ref double[] a, int n, int isign)
        {
            if (n < 4) return;

            double ai, ai1;
            double[] data = new double[n];
            int nh,nmod,n1,i,ii,ni,jj,nj,k;

            nmod = ncof * n;        // positive offset so the masked indices never go negative
            n1 = n - 1;
            nh = n >> 1;

            // Both directions accumulate with +=, so data must start at zero.
            for (k = 0; k < n; k++) 
                data[k] = 0.0;

            if (isign >= 0)     // apply Pyramid
            {
                //perform the convolutions of eq. 13.10.6   
				// The convolutions wrap around the end of the filter
                for (ii=0, i=0;i<n;i+=2,ii++)
				{
					// For order 4, n = 8 and i = 0: ni = 1 + 32 - 2 = 31, and taps k = 0..3 mask
					// to a[0..3].
					ni = i + 1 + nmod + ioff;
					nj = i + 1 + nmod + joff;
					for (k=0;k<ncof;k++)
					{
						// n1 & x equals x mod n only for power-of-two n; e.g. n = 8, x = 13 gives
						// 5.
						jj = n1 & (ni+k+1);
						data[ii] += cc[k] * a[jj];
                        jj = n1 & (nj+k+1);
						data[ii+nh] += cr[k] * a[jj];
					}
				}
            }
            else    // apply inverse Pyramid
            {
                //inverse transform. Equation 13.10.7
				for (ii=0,i=0;i<n;i+=2,ii++)
				{
					ai = a[ii];
					ai1 = a[ii+nh];
					ni = i + 1 + nmod + ioff;
					nj = i + 1 + nmod + joff;
					for (k=0;k<ncof;k++)
					{
						jj = n1 & (ni+k+1);
						// The inverse scatters each smooth/detail pair back onto the same indices
						// the forward pass gathered from, so it is the transpose of the forward
						// step.
						data[jj] += cc[k] * ai;
						jj = n1 & (nj+k+1);
						data[jj] += cr[k] * ai1;
					}
				}
            }
            for (k = 0; k < n; k++)
                a[k] = data[k];
        }

        // Condition coefficients for improved accuracy - not needed for this wavelet
        public override void condition(ref double[] a, int n, int isign)
        {
        }
    }

}
