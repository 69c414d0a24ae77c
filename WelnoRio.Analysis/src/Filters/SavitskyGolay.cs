using System;
using System.Collections.Generic;
using System.Linq;
using WelnoRio.Analysis.Decomposition;

namespace WelnoRio.Analysis.Filters
{
   /// <summary>
   /// Precomputes the Savitzky-Golay weights once; Smoothed pads the input and convolves it with
   /// them.
   /// </summary>
   public class SavitskyGolay
   {
      #region Constructors
      /// <summary>
      /// Builds Savitsky-Golay Smoothing and/or Differentiating kernel
      /// from "Numerical Recipes: The Art of Scientific Computing, Third Edition
      /// </summary>
      /// <param name="np">the number of points over which the data is smoothed</param>
      /// <param name="nl">the number of points before the current point</param>
      /// <param name="nr">the number of points after</param>
      /// <param name="ld">requestd derivatives order</param>
      /// <param name="m">order of the smoothing polynominal. fit 2nd or 4th order polynominal distributions</param>
      public SavitskyGolay(int np, int nl, int nr, int ld, int m)
      {
         // The weight for offset k is stored at (np - k) % np: offset 0 at 0, +1 at np - 1, -1 at
         // 1.
         sgCoefficients = new double[np];

         // Requires np >= nl + nr + 1, non-negative nl and nr, ld <= m, and at least m + 1 window
         // points.
         if (np < (nl + nr + 1) || nl < 0 || nr < 0 || ld > m || (nl + nr) < m)
            throw new ArgumentException("Bad arguments in Savitsky-Golay");

         //			Normalized convolution coefficients given by equation 14.8.6 in
         //			Numerical Recipes 3e:

         int imj, ipj, j, k, kk, mm;
         double f, fac, sum;
         double[,] a = new double[m + 1, m + 1];
         double[] b = new double[m + 1];

         // Set up the normal equations of the desired least-squares fit
         for (ipj = 0; ipj <= (m << 1); ipj++)
         {
            // Entry ipj is the sum of k^ipj over k = -nl..nr. The k = 0 term is added here as 1
            // for ipj = 0 and is 0 otherwise.
            sum = (ipj != 0 ? 0.0 : 1.0);         // avoid special case for 0=0
            for (k = 1; k <= nr; k++)
               sum += Math.Pow(k, ipj);
            for (k = 1; k <= nl; k++)
               sum += Math.Pow(-k, ipj);
            // a[i, j] depends only on i + j, so each sum fills its whole anti-diagonal; e.g. m =
            // 2, ipj = 2 sets (0,2), (1,1), (2,0).
            mm = Math.Min(ipj, 2 * m - ipj);
            for (imj = -mm; imj <= mm; imj += 2)
               a[(ipj + imj) >> 1, (ipj - imj) >> 1] = sum;
         }

         // LU Decompostion to solve Ax=b of Numerical Recipes
         LUdcmp lu = new LUdcmp(a);


         for (j = 0; j < (m + 1); j++)
            b[j] = 0.0;
         // The unit vector at ld picks the row of the inverse for that derivative; ld = 0 gives
         // plain smoothing.
         b[ld] = 1.0;  // rhs of Ax=b normal least squares fit
         double[] solution = new double[b.Length];
         lu.solve(b, ref solution);
         b = solution;  // Store in b the last column of the matrix inverse

         // Zero the output array
         for (kk = 0; kk < np; kk++)
            sgCoefficients[kk] = 0.0;

         //			Each Savitzky-Golay coefficient is the dot product
         //			of powers of an integer with the last column of the matrix inverse,
         //			which is precomputed.
         for (k = -nl; k <= nr; k++)
         {
            /*
			* compute the convolution coefficient at k, save it in kk
			*/
            sum = b[0];
            fac = 1.0;
            for (mm = 1; mm <= m; mm++)
               sum += b[mm] * (fac *= k);
            // E.g. np = 5, nl = nr = 2, m = 2, ld = 0 gives the weights -3, 12, 17, 12, -3 over 35
            // for offsets -2..2.
            kk = (np - k) % np;
            sgCoefficients[kk] = sum;
         }
      }
      #endregion

      #region Methods
      /// <summary>
      /// CONSTANT pads with zeros, LEVEL repeats the edge values, and MIRROR reflects the data.
      /// </summary>
      public enum Style
      {
         CONSTANT,
         LEVEL,
         MIRROR
      }

      /// <summary>
      /// Pads the raw input to length 2^N and smooths it.
      /// </summary>
      /// <param name="dInput">Raw input without padding.</param>
      /// <param name="dOutput">Smoothed output vector.</param>
      /// <param name="nLeft">Number of data points to the left to allow convolutions.</param>
      /// <param name="nRight">Number of data points to the right to allow convolutions.</param>
      /// <param name="nStyle">Padding style.</param>
      public void Smoothed(double[] dInput, out double[] dOutput, int nLeft = 0, int nRight = 0, Style nStyle = Style.CONSTANT)
      {
         // Null or empty input yields null output.
         if (null == dInput || dInput.Length == 0)
         {
            dOutput = null;
            return;
         }

         int Z = dInput.Length;
         int N = FFT.nextpow(Z + nLeft + nRight);


         // Each layer is added to the previous '|', underneath which the data set is modified.
         // Pad: ZZZZZZZZ|ZZZZZZZZ 
         // Conv:              [...]-->
         // Pad: ZZZZZZZZZZ|ZZZZZZZZZZ|ZZZZZZZZZZ
         // Conv:            [...]-->
         // Pad: ZZZZZZZZZZZZZZZZZZZZ|
         // Conv:               [...]-->
         // Pad: ZZZZZZZZZZZZZZZZZZZZ|ZZZZZZZZZZ
         // Conv:                [...]-->
         // Data:                ZZZZDDDDDDDDZZZZ
         // OUT: DDDDDDDDZZZZZZZZZZZZZZZZZZZZZZZZ

         // Zero padded input
         double[] input = Enumerable.ToArray(Enumerable.Repeat(0.0, N));
         // Data starts at index nLeft; nLeft + Z + nRight must fit in N.
         dInput.CopyTo(input, nLeft);

         if (nStyle == Style.LEVEL)
         {

            Enumerable.ToArray(Enumerable.Repeat(dInput[0], nLeft)).CopyTo(input, 0);
            Enumerable.ToArray(Enumerable.Repeat(dInput[Z - 1], nRight)).CopyTo(input, Z + nLeft);
         }
         // The left pad reflects without repeating the edge, e.g. nLeft = 3 gives dInput[3],
         // dInput[2], dInput[1]. The right pad repeats it, starting with dInput[Z - 1]. nLeft must
         // stay below Z for the left pad to read data only.
         if (nStyle == Style.MIRROR)
         {
            // Left Pad
            for (int i = 0; i < nLeft; ++i)
               input[i] = input[2 * nLeft - i];

            // Right Pad
            for (int i = 0; i < nRight; ++i)
               input[Z + nLeft + i] = input[Z + nLeft - 1 - i];
         }

         double[] output = new double[input.Length];

         Convolution conv = new Convolution(input, sgCoefficients, 1, ref output);
         // Only the first Z convolution outputs are returned, so the result has the input's
         // length.
         dOutput = Enumerable.ToArray(Enumerable.Take(output, Z));
      }
      #endregion

      #region Class members
      double[] sgCoefficients;
      #endregion
   }

}
