using System;
namespace WelnoRio.Analysis.BLAS
{
    /// <summary>
    /// Interpretation of the Fortran Blas code
    /// </summary>
    public class Blas
    {
        /*
         *     EUCLIDEAN NORM OF THE N-VECTOR STORED IN
            *     SX WITH STORAGE INCREMENT INCX .
            *     IF N .LE. 0 RETURN WITH RESULT = 0.
            *     IF N .GE. 1 THEN INCX MUST BE .GE. 1
         */
        public static double dnrm2(int len, double[] x, int nstart)
        {
            //j, n and incx omitted from this interpretation
            double result = 0.0, absxj, xj, norm = 1.0, scale = 0.0;
            // Keeps the sum of squares scaled by the largest magnitude seen so far, so squaring
            // large entries does not overflow. Reads len contiguous entries starting at nstart.
            int i = 0;
            if (len < 1) return 0.0;
            if (len == 1) return Math.Abs(x[nstart]);
            //set the index to 0 and the scale
            i = 0; scale = 0.0;

            while (i < len)
            {
                if (x[i + nstart] != 0.0) //no scaling needed
                {
                    xj = x[i + nstart];
                    absxj = Math.Abs(xj);
                    if (scale < absxj)
                    {
                        // A new largest entry rescales the running sum to the new scale. The first
                        // nonzero entry has scale 0, so norm resets to exactly 1. For [3, 4]:
                        // scale 3 and norm 1, then norm 0.5625 + 1 with scale 4, giving 4 * 1.25 =
                        // 5.
                        xj = scale / absxj;
                        norm = norm * (xj * xj) + 1.0;
                        scale = absxj;
                    }
                    else
                    {
                        xj = absxj / scale;
                        norm += xj * xj;
                    }
                }
                i++;
            }
            // An all-zero vector leaves scale at 0, so the result is 0.
            result = scale * Math.Sqrt(norm);
            return result;
        }

        public static int dqrdc2(ref double[] x, long ldx, long n, int p, double tol, ref int k, ref double[] qraux, ref int[] jpvt)
        {
            // The casts are unchecked by default, so ldx or n above int.MaxValue wrap.
            return dqrdc2(ref x, (int)ldx, (int)n, p, tol, ref k, ref qraux, ref jpvt);
        }
        /// <summary>
        /// x is column-major with leading dimension ldx: element (row i, column j) is x[i + j*ldx].
        /// On return the upper triangle holds R, and the parts below the diagonal together with
        /// qraux hold the Householder vectors.
        /// </summary>
        public static int dqrdc2(ref double[] x, int ldx, int n, int p, double tol, ref int k, ref double[] qraux, ref int[] jpvt)
        {
            int i, j, l, lp1, lup;
            double tt;
            int LIndex = 0; /* index used for storing large index*/
            double test;
            double nrmxl, r, t;


            double[] work = new double[2 * p];

            /* compute the norms of the columns of x. */
            for (j = 0; j < p; ++j)
            {
                // Each column norm is stored in qraux and in two blocks of work. A zero norm is
                // stored as 1 in the block at j + p.
                qraux[j] = dnrm2(n, x, j * ldx);
                work[j] = qraux[j];
                work[j + p] = qraux[j];
                if (work[j + p] == 0.0) work[j + p] = 1.0;
            }
            lup = Math.Min(n, p); /* calculate loop based on minimum of n and p */
            // k starts at p + 1 and drops by one for each column moved to the end. The final k =
            // min(k - 1, n) is the number of columns kept: with p = 4 and one column moved, k ends
            // at min(3, n).
            k = p + 1; /* start with all p columns */
            /****************** main loop  over all p columns *******************/
            for (l = 0; l < lup; ++l)
            {
                /*
                 * This chunk of code takes care of switching columns
                 */
                lp1 = l + 1;
                // A column failing the tolerance test is moved to the last position. Its jpvt,
                // qraux and work entries move with it, so jpvt keeps the original column order.
                // lp1 < k stops once every remaining column has been moved.
                while ((lp1 < k) && (!(qraux[l] >= work[l + p] * tol)))
                {
                    /* rotate all these columns . take each row of x and
                     * shift that by a column and stuff that last thin on top of the
                     * array of x */
                    for (i = 0; i < n; i++)
                    {
                        test = x[i + l * ldx];
                        for (j = lp1; j < p; j++)
                        {
                            x[i + (j - 1) * ldx] = x[i + j * ldx];
                        }
                        x[i + (p - 1) * ldx] = test;
                    }
                    i = jpvt[l];
                    test = qraux[l];
                    r = work[l];
                    t = work[l + p];
                    for (j = lp1; j < p; j++)
                    {
                        jpvt[j - 1] = jpvt[j];
                        qraux[j - 1] = qraux[j];
                        work[j - 1] = work[j];
                        work[j + p - 1] = work[j + p];
                    }
                    jpvt[p - 1] = i;
                    qraux[p - 1] = test;
                    work[p - 1] = r;
                    work[2 * p - 1] = t;
                    k--;
                }
                // The last row needs no reflection.
                if (lp1 != n)
                {
                    // Stepping ldx + 1 walks the diagonal: element (l, l) is x[l*(ldx + 1)], for
                    // example index 12 for l = 2 and ldx = 5.
                    LIndex = ldx + 1;
                    nrmxl = dnrm2(n - l, x, l * LIndex);

                    if (nrmxl != 0.0)
                    {
                        // Giving nrmxl the sign of the diagonal makes the 1.0 added below increase
                        // that entry's magnitude instead of cancelling it.
                        if (x[l * LIndex] != 0.0) nrmxl = d_sign(nrmxl, x[l * LIndex]);


                        dscal(n - l, 1.0 / nrmxl, ref x, l * LIndex, true);
                        x[l * LIndex] = x[l * LIndex] + 1.0;
                        if (l < p)
                        {
                            for (j = lp1; j < p; j++)
                            {
                                // Applies the reflection to column j: subtract (v . xj / v_l) * v,
                                // where v starts at the diagonal.
                                tt = -ddot(n - l, x, l * LIndex, x, l + j * ldx, true) / x[l * LIndex];
                                daxpy(n - l, tt, x, l * LIndex, ref x, l + j * ldx, true);
                                /* update diagonal part of x[ ] */
                                if (qraux[j] != 0.0)
                                {
                                    /* Computing 2nd power */

                                    r = x[l + j * ldx] / qraux[j];
                                    // Downdates column j's remaining norm by sqrt(1 - r^2), for
                                    // example by 0.8 when r = 0.6. When that factor falls below
                                    // 1e-6, the norm is recomputed directly, because repeated
                                    // downdates lose accuracy.
                                    tt = Math.Max(1.0 - r * r, 0.0);
                                    if (Math.Abs(tt) < 1.0e-6)
                                    {
                                        qraux[j] = dnrm2(n - lp1, x, lp1 + j * ldx);
                                        work[j] = qraux[j];
                                    }
                                    else
                                    {
                                        qraux[j] = qraux[j] * Math.Sqrt(tt);
                                    }
                                }
                            }
                        }
                        /* save the transformatino and do the next steo */
                        qraux[l] = x[l * LIndex];
                        // qraux[l] now holds the reflection's leading entry, which dqrsl swaps
                        // back in. x(l,l) then takes R's diagonal.
                        x[l * LIndex] = -nrmxl;
                    }
                }
            }
            k = Math.Min(k - 1, n);
            return 0;
        }

        /*     DQRSL APPLIES THE OUTPUT OF DQRDC TO COMPUTE COORDINATE
        *     TRANSFORMATIONS, PROJECTIONS, AND LEAST SQUARES SOLUTIONS.
        *     FOR K <= MIN(N,P), LET XK BE THE MATRIX
        *
        *            XK = (X(JPVT(1)),X(JPVT(2)), ... ,X(JPVT(K)))
        *
        *     FORMED FROM COLUMNNS JPVT(1), ... ,JPVT(K) OF THE ORIGINAL
        *     N X P MATRIX X THAT WAS INPUT TO DQRDC (IF NO PIVOTING WAS
        *     DONE, XK CONSISTS OF THE FIRST K COLUMNS OF X IN THEIR
        *     ORIGINAL ORDER).  DQRDC PRODUCES A FACTORED ORTHOGONAL MATRIX Q
        *     AND AN UPPER TRIANGULAR MATRIX R SUCH THAT
        *
        *              XK = Q * (R)
        *                       (0)
        *
        *     THIS INFORMATION IS CONTAINED IN CODED FORM IN
        *     THE ARRAYS X AND QRAUX.
        */
        public static int dqrsl(double[] x, int ldx, int n, int k, double[] qraux, double[] y, ref double[] qy, ref double[] qty, ref double[] b, ref double[] rsd, ref double[] xb, int job, ref int info)
        {
            // x is changed in place during the call and restored before it returns, so it must not
            // be read concurrently.
            int ju;
            double tt;
            bool cqy, cqty, cb, cr, cxb;

            info = 0;

            /*     SET INFO FLAG.  SET UP SOME INITIAL VARIABLES. . . */

            cqy = (job / 10000 != 0);
            // The job digits are 10000 = qy, 1000 = qty, 100 = b, 10 = rsd and 1 = xb. b, rsd and
            // xb are all derived from qty, so qty is computed whenever any lower digit is set: job
            // 110 gives qty, b and rsd.
            cqty = (job % 10000 != 0);
            cb = (((job % 1000) / 100) != 0);
            cr = (((job % 100) / 10) != 0);
            cxb = (job % 10 != 0);

            // ju = min(k, n - 1) reflections exist. ju is 0 when n = 1 or k = 0, and then
            // everything reduces to copies of y[0].
            ju = Math.Min(k, n - 1);
            if (ju == 0)
            {
                if (cqy)
                    qy[0] = y[0];
                if (cqty)
                    qty[0] = y[0];
                if (cxb)
                    xb[0] = y[0];
                if (cb)
                {
                    /*                    [ ]   [   ]
                        *                   [R]*B = QTY[    ]
                        *                   [ ]   [   ]
                        */
                    if (x[0] == 0.0)
                        info = 1;
                    else
                        b[0] = y[0] / x[0];
                }
                /*     COMPUTE RSD=Y-XB=QRSD.
                    *
                    *                      (   QTY   )
                    *                 RSD=Q( 0 ).     */

                if (cr)
                    rsd[0] = 0.0;
                return 0;
            }
            /*
                *     SHUFFLE Y TO PRODUCE COPIES OF QY AND/OR QTY IF REQUESTED.
                */

            if (cqy)
                dcopy(n, y, 0, ref qy, 0);

            if (cqy)
            {
                /*
                    *     QY = Q*Y.
                    *
                    *     COMPUTE Q*Y = Q%n-1*... Q2*Q1*(X)
                    *                                  (0)
                    */

                int hh, gg, ss;
                // Q*y applies the reflections in reverse order (hh = ju - 1 down to 0). Q'*y below
                // applies them in forward order.
                for (ss = 1; ss <= ju; ss++)
                {
                    hh = ju - ss;     /* #times we should run*/

                    if (qraux[hh] != 0.0)
                    {
                        /* -1 because of different indexing*/
                        gg = hh * (1 + ldx);
                        // The reflection's leading entry is swapped into the diagonal for the
                        // product and R's diagonal is put back afterwards, so the steps must stay
                        // in this order.
                        tt = x[gg];
                        x[gg] = qraux[hh];
                        int nLen = n - hh;
                        double r = -ddot(nLen, x, gg, qy, hh, true) / x[gg];
                        daxpy(n - hh, r, x, gg, ref qy, hh, true);
                        x[gg] = tt;
                    }
                }
            }
            if (cqty)
            {
                /*
                    *     COMPUTE TRANS(Q)*Y = Q1*Q2*...*Q%n-1*Y
                    */
                dcopy(n, y, 0, ref qty, 0);
                for (int hh = 0; hh < ju; hh++)
                {
                    if (qraux[hh] != 0.0)
                    {
                        /* -1 because of different indexing*/
                        int gg = hh * (1 + ldx);
                        tt = x[gg];
                        x[gg] = qraux[hh];
                        int nLen = n - hh;
                        double r = -ddot(nLen, x, hh * (1 + ldx), qty, hh, true) / x[gg];
                        daxpy(nLen, r, x, gg, ref qty, hh, true);
                        x[gg] = tt;
                    }
                }
            }
            /*
                *     SET UP THE SPACE ACCESSED IN THE VARIOUS ROUTINES
                */
            if (cb)
            {
                /*
                    *     SET UP TO COMPUTE B, RSD, OR XB.
                    *     B, RSD, OR XB ARE DECLARED IN THE CALLING PROGRAM AS DOUBLE PRECISION
                    *     VARIABLES.  MAKE SURE THIS IS TRUE.
                    */
                dcopy(k, qty, 0, ref b, 0);
            }

            if (cxb)
            {
                dcopy(k, qty, 0, ref xb, 0);
            }

            // rsd takes qty[k..n-1] with its first k entries set to 0, and xb takes qty[0..k-1]
            // with the rest set to 0. Both are then multiplied by Q below.
            if (cr && (k < n))
            {
                /*     RETURN RSD = Q*(      0      )
                    *                   (qty[k:n-1])*/
                dcopy(n - k, qty, k, ref rsd, k);
            }

            if (cxb)
            {
                if (k + 1 <= n)
                {
                    for (int i = k; i < n; i++)
                        xb[i] = 0.0;
                }
            }

            if (cr)
            {
                for (int i = 0; i < k; i++)
                    rsd[i] = 0.0;
            }

            if (cb)
            {
                int hh, gg;

                // Back substitution from the last row up. b[hh] is divided by R(hh,hh), then b[hh]
                // times column hh (which starts at ff = hh*ldx) is subtracted from b[0..hh-1]. A
                // zero diagonal skips both steps for that row.
                for (int ss = 1; ss <= k; ss++)
                {
                    hh = k - ss; //index
                    gg = hh * (1 + ldx);
                    int ff = (hh + 1) * ldx + 1 - (ldx + 1);
                    if (x[gg] != 0)
                    {
                        b[hh] = b[hh] / x[gg];
                        if (hh != 0)
                        {
                            double t = -b[hh];
                            daxpy(hh,
                                t,
                                x, ff,
                                ref b, 0,
                                true);
                        }
                    }
                    else
                        info = hh + 1;
                }
            }
            if ((cr | cxb))
            {
                for (int ss = 1; ss <= ju; ss++)
                {
                    int hh = ju - ss;      /* index */
                    int gg = hh * (1 + ldx);
                    /*
                        *              COMPUTE RSD OR XB AS REQUIRED.
                        */

                    if (qraux[hh] != 0)
                    {
                        tt = x[gg];
                        x[gg] = qraux[hh];
                        int nLen = n - hh;
                        if (cr)
                        {
                            double t = -ddot(nLen, x, gg, rsd, hh, true) / x[gg];
                            daxpy(nLen,
                                    t,
                                    x, (gg),
                                    ref rsd, hh,
                                    true);
                        }
                        if (cxb)
                        {
                            double t = -ddot(nLen, x, gg, xb, hh, true) / x[gg];
                            daxpy(nLen,
                                    t,
                                    x, (gg),
                                    ref xb, hh,
                                    true);
                        }
                        x[gg] = tt;
                    }
                }
            }
            return 0;
        }


        /*     DTRSL SOLVES SYSTEMS OF THE FORM
        *
        *                   T * X = B
        *     OR
        *                   TRANS(T) * X = B
        *
        *     WHERE T IS A TRIANGULAR MATRIX OF ORDER N.  HERE TRANS(T)
        *     DENOTES THE TRANSPOSE OF THE MATRIX T.
        */
        public static int dtrsl(double[] t, int ldt, int n, ref double[] b, int job, ref int info)
        {
            int nCount;

            int ff;
            /*     CHECK THAT DIAGIONAL ELEMENT ARE SET FOR T[I][I] != 0     */
            nCount = n;
            // On a zero diagonal entry the method returns with info set to that entry's 1-based
            // index and b unchanged.
            for (info = 1; info <= nCount; info++)
            {
                if (t[(info - 1) * (1 + ldt)] == 0)
                    return(0);
            }
            info = 0;

            int nTask = 1;
            /*     DETERMINE THE TASK AND GO TO IT.
                *     type value for what function needs to be done
                */
            if (job % 10 != 0)
                nTask = 2;
            // job 0 runs case 1, job 1 runs case 2, job 10 runs case 3 and job 11 runs case 4.
            if (job % 100 / 10 != 0)
                nTask += 2;

            /*     SOLVE T*X=B FOR T LOWER TRIANGULAR              */
            double dTemp;
            switch (nTask)
            {
                case 1:

                    b[0] = b[0] / t[0];

                    if (n >= 2)
                    {
                        nCount = n;
                        for (int k = 2; k <= nCount; k++)
                        {
                            dTemp = -b[k - 2];
                            ff = n - (k - 1);
                            // Forward substitution: once b[k-2] is known, b[k-2] times the part of
                            // column k-2 below the diagonal is subtracted from the remaining
                            // entries of b.
                            daxpy(ff, dTemp, t, k + (k - 1) * ldt - (ldt + 1), ref b, k - 1, true);

                            // Indices are 1-based here: t[k + k*ldt - (ldt + 1)] is the diagonal
                            // (k-1)*(ldt + 1). For k = 3 and ldt = 4 that is 10 = 2*5.
                            b[k - 1] = b[k - 1] / t[k + k * ldt - (ldt + 1)];
                        }
                    }
                    return 0;

                case 2:
                    /*                     SOLVE TRANS(T)*X=B FOR T LOWER TRIANGULAR. */
                    b[n - 1] = b[n - 1] / t[n + n * ldt - (ldt + 1)];
                    if (n >= 2)
                    {
                        for (int jj = 2; jj <= n; jj++)
                        {
                            int k = n - jj + 1;
                            dTemp = -b[k];

                            daxpy(k,
                                dTemp,
                                t, (k + 1) * ldt + 1 - (ldt + 1),
                                ref b, 0,
                                true);
                            b[k - 1] = b[k - 1] / t[k + k * ldt - (ldt + 1)];
                        }
                    }
                    return 0;
                case 3:
                    /*
                        *     SOLVE TRANS(T)*X=B FOR T UPPER TRIANGULAR.
                        */
                    b[n - 1] = b[n - 1] / t[n + n * ldt - (ldt + 1)];
                    if (n >= 2)
                    {
                        nCount = n;
                        for (int jj = 2; jj <= nCount; jj++)
                        {
                            int k = n - (jj - 1);
                            // Transposed solve from the last row up: the known entries of b below
                            // row k-1 are dotted with column k-1 below its diagonal.
                            b[k - 1] = b[k - 1] - ddot(jj - 1,
                                    t, ((k + 1) + k * ldt) - (ldt + 1),
                                    b, k,
                                    rewritten: true);
                            b[k - 1] = b[k - 1] / t[k + k * ldt - (ldt + 1)];
                        }
                    }
                    return 0;

                case 4:
                    /*     SOLVE T*X=B FOR T UPPER TRIANGULAR.              */
                    b[0] = b[0] / t[ldt + 1 - (ldt + 1)];
                    if (n >= 2)
                    {
                        for (int k = 2; k <= n; k++)
                        {
                            int k2 = k - 1;
                            // Forward substitution: the already-solved b[0..k-2] are dotted with
                            // column k-1 above its diagonal.
                            b[k - 1] = b[k - 1] - ddot(k2,
                                                    t, (k * ldt + 1) - (ldt + 1),
                                                    b, 0,
                                                    rewritten: true);
                            b[k - 1] = b[k - 1] / t[k + k * ldt - (ldt + 1)];
                        }
                    }
                    return 0;
            }
            return 0;
        }



        /*     copies a vector x, to a vector y.
        */
        public static int dcopy(int n, double[] dx, int xstart, ref double[] dy, int ystart)
        {

            // Unit stride. The caller keeps start + n within both arrays.
            for (int i = 0; i < n; i++)
                dy[i + ystart] = dx[i + xstart];

            return 0;
        }

        /*     CONSTANT TIMES A VECTOR PLUS A VECTOR.
        */
        public static int daxpy(int n, double da, double[] dx, int xstart, ref double[] dy, int ystart, bool rewritten)
        {
            for (int i = 0; i < n; i++)
                dy[i + ystart] += da * dx[i + xstart];

            return 0;
        }

        /*     FORMS THE DOT PRODUCT OF TWO VECTORS.
        */
        public static double ddot(int n, double[] dx, int xstart, double[] dy, int ystart, bool rewritten)
        {
            double dotprod = 0;
            for (int i = 0; i < n; i++)
            {
                dotprod += dx[i + xstart] * dy[i + ystart];
            }
            return dotprod;
        }

        /*     SCALES A VECTOR BY A CONSTANT.
        */
        public static int dscal(int n, double da, ref double[] dx, int start, bool rewritten)
        {
            // A non-positive length or a negative start leaves dx unchanged.
            if ((n <= 0) || (start < 0)) return 0;

            for (int i = 0; i < n; i++)
            {
                dx[i + start] = da * dx[i + start];
            }
            return 0;
        }



        /* magnitude of a with the sign of b */
        public static double d_sign(double a, double b)
        {
            // A b of zero, including -0.0, gives the positive magnitude: d_sign(-2, 5) = 2 and
            // d_sign(2, -5) = -2.
            double absa = a >= 0 ? a : -a;
            return b >= 0 ? absa : -absa;
        }
    }
}
