using System.Linq;

namespace WelnoRio.Analysis
{ 
    /// <summary>
    /// Drives a Wavelet's filt and condition over one vector, or over each dimension of a packed
    /// array.
    /// </summary>
    public class WaveletAnalysis
    { 
        /// <summary>
		/// One-dimensional discrete wavelet transform. This routine implements in-place the pyramid algorithm to perform a 
		/// discrete wavelet transform on an input vector a[0..n-1].
        /// </summary>
        /// <param name="a">a input vector <c>a[0..n-1]</c></param>
        /// <param name="isign">determines the direction of the transform; any non-negative value for forward, negative for inverse</param>
        public void wt1(ref double[] a, int isign, Wavelet wlet)
        {
            int j;
            int n = a.Length;

            // Vectors shorter than 4 are returned unchanged.
            if (n < 4)
                return;

            // The ordering of the output in a reflects the semi-order of the
            // corresponding coefficients: a[0] and a[1] are the overall smoothing and
            // difference coefficients; a[2] and a[3] are the next
            // coarser scale smoothed and difference; a[4..7] are the two level later
            // smoothed and difference, etc..

            // Pyramid wavelet transfrom
            if (isign >= 0)
            {        
                // condition runs before the first forward filter and after the last inverse one,
                // so the two directions mirror each other. Moving either call breaks the round
                // trip.
                wlet.condition(ref a, n, 1);
                // Halves the working length each pass and stops below 4; e.g. n = 16 filters
                // lengths 16, 8, 4. Daubs masks indices with n - 1, so it needs a power of two.
                for (j = n; j >= 4; j >>= 1)
                    wlet.filt(ref a, j, isign);

            }
            // The next bit of code executes the inverse wavelet transform
            else
            {
                // The inverse visits the same lengths in ascending order, 4, 8, 16, undoing the
                // coarsest level first.
                for (j = 4; j <= n; j <<= 1)
                    wlet.filt(ref a, j, isign);
                wlet.condition(ref a, n, -1);

            }

        }
        
        /// <summary>
		/// Multidimensional discrete wavelet transform in nn[0..ndim-1] dimensions.
        /// </summary>
        /// <param name="a">a input array, stored as a multidimensional array <c>a[0..n0-1][0..n1-1]...[0..nn-1]</c></param>
        /// <param name="isign">determines the direction of the transform; any non-negative value for forward, negative for inverse</param>
        public void wtn(ref double[] a, int[] nn, int isign,Wavelet wlet)
        {
            int i, j, k, m;
            // nt is the product of all sizes and must equal a.Length.
            int nt = 1;
            int nx = 1;
            int ndim = nn.Length;

            //Compute total number of values 
            for (i = 0; i < ndim; i++)
                nt *= nn[i];

            // Dimension 0 is contiguous, and each later one has a stride equal to the product of
            // the earlier sizes. With nn = {8, 16}, element (i0, i1) is a[i0 + 8 * i1].
            for (i = 0; i < ndim; i++)       // Do the transform for each dimension in turn
            {
                m = nn[i];
                double[] wksp = new double[m];
                int nxt = m * nx;
                // Dimensions of length 4 or less are skipped, whereas wt1 transforms length 4; nx
                // still advances below.
                if (m > 4)
                {  //  Is it long enough for the wavelets?
                    // For nn = {8, 16} and i = 1: nx = 8, nxt = 128, and line d gathers a[d], a[d
                    // + 8], ..., a[d + 120].
                    for (k = 0; k < nt; k += nxt)
                    {
                        // Loop over row items
                        for (int d = 0; d < nx; d++)
                        {
                            int ld = d + k;
                            // The original fortran code is based on matrices while here we need to create a data field wksp
							// that would be the same as a row. Since a matrix accessed by a row, we need to offset  by  
							// the matrix size (=m,from above) to get the next item in the row
                            // Copy delta column for each row											
                            for (int p = 0; p < m; ++p)
                            {
                                 // wksp is fully overwritten for each line, so one buffer per
                                 // dimension suffices.
                                 wksp[p] = a[ld];
                                ld += nx;  
                            }                            

                            // Transform the wksp
                            if (isign >= 0)
                            {
                                wlet.condition(ref wksp, m, 1);
                                for (j = m; j >= 4; j >>= 1)
                                    wlet.filt(ref wksp, j, isign);
                            }                            
                            else
                            {
                                for (j = 4; j <= m; j <<= 1)
                                    wlet.filt(ref wksp, j, isign);
                                wlet.condition(ref wksp, m, -1);
                            }

                            // Copy transformed workspace back into delta column
                            ld = d + k;
                            for (int p = 0; p < m; ++p)
                            {
                                a[ld] = wksp[p];
                                ld += nx;
                            }
                        }
                    }
                }

                nx = nxt;
            }			    			
                        

        }
    }

}
