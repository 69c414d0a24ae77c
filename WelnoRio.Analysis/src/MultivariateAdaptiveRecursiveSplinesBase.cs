/*
 * Holds a fitted model made of products of hinge and linear factors, evaluates it, and keeps the
 * queue of candidate parent terms used while terms are added. Dirs and Cuts are flat arrays with
 * stride MaximumTerms, so term iTerm and predictor iPred share the index iTerm + iPred *
 * MaximumTerms. BestSet flags the kept terms, and Betas holds their coefficients packed: the
 * intercept first, then one entry per kept term in order. The queue needs InitQ first, then
 * AddTermToQ and UpdateRssDeltaInQ; GetNextParent(true) must come before GetNextParent() walks the
 * sorted parents. Console output goes through printf, which maps C-style specifiers to .NET
 * placeholders.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace WelnoRio.Analysis
{
    public class MultivariateAdaptiveRecursiveSplinesBase
    {

        #region Declaration of constants
        protected string VERSION = "version 0.0.1";
        protected readonly double MIN_GRSQ = -10.0;
        protected readonly double QR_TOL = 1e-8;
        protected readonly double MIN_BX_SOS = 0.01;
        protected readonly double ALMOST_ZERO = 1e-10;
        protected readonly Int32 MAX_DEGREE = 100;
        #endregion

        #region Declaration of class variables
        /// <summary>
        /// Holds MaximumTerms * MaximumTerms * predictor-count doubles, or is null when disabled or
        /// too large; see InitBetaCache.
        /// </summary>
        protected double[] BetaCacheGlobal;
        protected int PredictorCount;
        protected int Cases;

        protected double BestGcv;
        protected int nTerms;
        protected int iReason;
        protected bool[] BestSet;

        protected double[] bx;
        protected int[] Dirs;		// the direction part of the term (-1, 0, 1, 2)
        protected double[] Cuts;		//  the cut part of the term
        protected double[] Residuals;//   model residuals
        protected double[] Betas;		//   coefficients of the terms

        protected int MinSpanGlobal;
        protected int EndSpanGlobal;
        protected double AdjustEndSpanGlobal;
        protected double[] yMean;

        protected int[] nDegree;
        protected int[] nUses;
        protected int MaxInteractionDegree;
        protected double Penalty;
        public double ForwardStepThreshold;
        protected double Trace;
        /// <summary>
        /// Number of entries at the head of SortedQ that GetNextParent returns before it reports
        /// -1.
        /// </summary>
        protected int nFastK;
        protected double FastBeta;
        public double NewVarPenalty;
        protected int MaximumTerms;

        protected int iQ;
        protected tQueue[] Q;
        protected tQueue[] SortedQ;
        /// <summary>
        /// Count of filled Q slots; the next entry goes into Q[nQMax].
        /// </summary>
        protected int nQMax;

        public double RSquareTraining { get; set; }

        public double GRSquareTraining { get; set; }

        public double MAPEResultTraining { get; set; }

        [Serializable]
        public class tQueue
        {
            public int iParent, nTermsForRssDelta;
            public double RssDelta, AgedRank;

            public override string ToString()
            {
                return string.Format("{0}   {1}    {2}  {3}", iParent, nTermsForRssDelta, AgedRank, RssDelta);
            }

        }

        #region "Constructor"

        public MultivariateAdaptiveRecursiveSplinesBase()
        {

            MaxInteractionDegree = 1;
            // MaxInteractionDegree was just set to 1, so Penalty is 2 here.
            Penalty = MaxInteractionDegree > 1 ? 3 : 2;
            ForwardStepThreshold = 0.001;
            Trace = 0;
            nFastK = 20;
            FastBeta = 1;
            NewVarPenalty = 1;
            MaximumTerms = 100;
            
        }
        #endregion

        #endregion

        #region small helpers
        /* set small values to zero */
        protected double MaybeZero(double x)
        {
            // The test is not on the absolute value, so any negative input also returns 0.
            return x < ALMOST_ZERO ? 0.0 : x;
        }
        #endregion

        //------------------ other helper functions ---------------------------------
        protected void InitBetaCache(bool UseBetaCache, int nPreds)
        {
            // nCacheEntries counts doubles; with 100 terms and 100 predictors it is 1,000,000
            // doubles, or 8,000,000 bytes. That is under the 500,000,000-byte limit, so the cache
            // is built.
            int nCacheEntries = MaximumTerms * MaximumTerms * nPreds;
            if (!UseBetaCache)
            {
                BetaCacheGlobal = null;
            }
            else if (nCacheEntries * sizeof(double) > 500000000)
            {
                printf("\nNote: earth's beta cache would require " +
                                sFormatMemSize(nCacheEntries * sizeof(double), false) + ", so forcing Use.beta.cache=FALSE.\n");
                BetaCacheGlobal = null;
            }
            else
            {
                tprintf(5, "BetaCache " + sFormatMemSize(nCacheEntries * sizeof(double), false) + "\n");
                BetaCacheGlobal = Enumerable.Repeat(
                    Double.PositiveInfinity, nCacheEntries).ToArray();
            }
        }

        /// <summary>
        /// Throws ArgumentException when the condition fails; with no message, the exception uses
        /// its default text.
        /// </summary>
        protected void ASSERT(bool b, string message = null) { if (!b) throw new ArgumentException(message); }

        /// <summary>
        /// Finds the largest number of predictors with a nonzero direction (hinge or linear) in any
        /// kept term, skipping the intercept at index 0. Returns 0 when no term is kept.
        /// </summary>
        protected int GetMaxKnotsPerTerm(bool[] UsedCols, int nTerms)
        {
            int iTerm, iPred;
            int MaxKnotsPerTerm = 0;
            for (iTerm = 1; iTerm < nTerms; iTerm++)
                if (UsedCols[iTerm])
                {
                    int nKnots = 0;
                    for (iPred = 0; iPred < PredictorCount; iPred++)
                        if (Dirs[iTerm + iPred * MaximumTerms] != 0)
                            nKnots++;
                    if (nKnots > MaxKnotsPerTerm)
                        MaxKnotsPerTerm = nKnots;
                }
            return MaxKnotsPerTerm;
        }

        protected void InitQ()
        {
            int i;
            nQMax = 0;
            Q = new tQueue[MaximumTerms];
            SortedQ = new tQueue[MaximumTerms];

            for (i = 0; i < MaximumTerms; i++)
            {
                // Each slot's iParent equals its index, which UpdateRssDeltaInQ asserts; the other
                // fields start at -99 and -1.
                Q[i] = new tQueue { iParent = i, nTermsForRssDelta = -99, RssDelta = -1.0, AgedRank = -1.0 };
            }
        }

        protected void PrintSortedQ()
        { /* for debugging */
            int i;
            printf("\n\nSortedQ  QIndex Parent nTermsForRssDelta AgedRank  RssDelta\n");
            // Prints only the first nQMax entries, with a divider after entry nFastK - 1, the last
            // one GetNextParent will return.
            for (i = 0; i < nQMax; i++)
            {
                printf(string.Format("            {0}    {1}\n", i, SortedQ[i]));

                if (i == nFastK - 1)
                {
                    printf(string.Format("FastK {0} ----------------------------------------------------\n", nFastK));
                }
            }
        }

        /// <summary>
        /// Orders by RssDelta, largest first, then by smaller iParent. With RssDelta 5 for p1 and 3
        /// for p2, diff is -2, so p1 sorts first. Slots have distinct iParent values, so only a
        /// slot compared with itself ties.
        /// </summary>
        protected int CompareQ(tQueue p1, tQueue p2)
        {

            double diff;
            if ((diff = (p2.RssDelta - p1.RssDelta)) < 0)
                return -1;
            if (diff > 0)
                return 1;
            int index;
            if ((index = p1.iParent - p2.iParent) < 0)
                return -1;
            if (index > 0)
                return 1;
            return 0;
        }

        /// <summary>
        /// Orders by AgedRank, smallest first, then falls back to the same keys as CompareQ.
        /// </summary>
        protected int CompareAgedQ(tQueue p1, tQueue p2)
        {
            double diff;
            if ((diff = (p1.AgedRank - p2.AgedRank)) < 0)
                return -1;
            if (diff > 0)
                return 1;
            /* otherwise compare RSS improvement */
            if ((diff = (p2.RssDelta - p1.RssDelta)) < 0)
                return -1;
            if (diff > 0)
                return 1;
            /* otherwise compare parent number */
            int index;
            if ((index = p1.iParent - p2.iParent) < 0)
                return -1;
            if (index > 0)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Fills the next free slot, Q[nQMax], not Q[iTerm]. Its RssDelta is the larger of
        /// Q[iTerm].RssDelta and the given value. The nTerms and FastBeta parameters hide the
        /// fields of the same names.
        /// </summary>
        protected void AddTermToQ(int iTerm, int nTerms, double RssDelta, bool Sort, double FastBeta)
        {
            ASSERT(iTerm < MaximumTerms);
            // Q has MaximumTerms slots, so adding more entries than that throws.
            ASSERT(nQMax < MaximumTerms);
            Q[nQMax].nTermsForRssDelta = nTerms;
            Q[nQMax].RssDelta = Math.Max(Q[iTerm].RssDelta, RssDelta);
            nQMax++;
            if (Sort)
            {
                // SortedQ is rebuilt only when Sort is true. Otherwise it keeps the order from the
                // last sorted call, and that is the order GetNextParent reads.
                SortedQ = new tQueue[nQMax];

                int i, k;
                for (i=0, k=0; i< nQMax; i++)
                {
                    SortedQ[k++] = Q[i];
                }

                Array.Sort(SortedQ, CompareQ);

                /* adjust ranks wrt RssDelta for number of terms in the parent */
                if (FastBeta > 0)
                {
                    // AgedRank is the position by RssDelta plus FastBeta times the number of terms
                    // added since RssDelta was set. With position 2, FastBeta 1, nTerms 10 and
                    // nTermsForRssDelta 7, AgedRank is 5. The writes go to the shared objects, so
                    // Q sees them too.
                    for (int j = 0; j < nQMax; j++)
                        SortedQ[j].AgedRank = (double)(j) + FastBeta *
                            (nTerms - SortedQ[j].nTermsForRssDelta);
                    Array.Sort(SortedQ, CompareAgedQ);
                }
            }
        }

        protected void UpdateRssDeltaInQ(int iParent, int nTermsForRssDelta, double RssDelta)
        {
            // An empty slot yields null, so the comparison fails and ASSERT throws.
            ASSERT(iParent == Q[iParent]?.iParent);
            // Only slots already filled by AddTermToQ may be updated.
            ASSERT(iParent < nQMax);
            Q[iParent].nTermsForRssDelta = nTermsForRssDelta;
            Q[iParent].RssDelta = RssDelta;
        }

        /// <summary>
        /// Called with true, it restarts at the head of SortedQ and returns -1. Each later call
        /// returns the next parent, or -1 once nQMax or nFastK entries have been returned.
        /// </summary>
        protected int GetNextParent(bool InitFlag = false)
        {
            int iBest = -1;
            if (InitFlag)
            {
                if (Trace == 6)
                    printf("\n|Considering parents ");
                iQ = 0;
            }
            else
            {
                if (iQ < Math.Min(nQMax, nFastK))
                {
                    iBest = SortedQ[iQ].iParent;
                    iQ++;
                }
                if (Trace == 6 && iBest >= 0)
                    printf(string.Format("{0} [{1}] ", iBest, SortedQ[iQ - 1].RssDelta));
            }
            return iBest;
        }


        /// <summary>
        /// Prints the intercept and kept terms for each response, passing 700 as the offset that
        /// FormatOneResponse adds to predictor indices.
        /// </summary>
        public void FormatEarthConsole(int nResp, int nTerms, double MinBeta = 0)
        { 
            for (int iResp = 0; iResp < nResp; iResp++)
            {
                System.Console.WriteLine(string.Format("Response {0}:\n", iResp));
                System.Console.WriteLine(FormatOneResponse(BestSet, iResp, nTerms, 700, MinBeta));
            }
        }

        /// <summary>
        /// Builds one line for the intercept, then one line per kept term whose coefficient
        /// magnitude is at least MinBeta. The coefficients for response iResp start at Betas[iResp
        /// * nTerms].
        /// </summary>
        public string FormatOneResponse(bool[] UsedCols, int iResp, int nTerms, double nWavenumberOffset, double MinBeta)
        {
            int iTerm, iPred;
            int iUsedTerm = 0;
            int MaxKnotsPerTerm = GetMaxKnotsPerTerm(UsedCols, nTerms);
            System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();

            // Always prints the sign and 13 decimals, for example +1.5000000000000.
            string numberformat = "0.0000000000000";
            string digitNumberFormat = "+" + numberformat + ";-" + numberformat;
            sBuilder.Append(Betas[iResp * nTerms].ToString(digitNumberFormat));

            sBuilder.AppendLine();
            for (iTerm = 1; iTerm < nTerms; iTerm++)
            {
                if (UsedCols[iTerm])
                {
                    // Counts every kept term, including those hidden by MinBeta, so the packed
                    // index stays aligned with Betas and with the trailing // number.
                    iUsedTerm++;
                    if (Math.Abs(Betas[iUsedTerm + iResp * nTerms]) >= MinBeta)
                    {
                        sBuilder.Append(Betas[iUsedTerm + iResp * nTerms].ToString(digitNumberFormat));
                    

                        for (iPred = 0; iPred < PredictorCount; iPred++)
                        {
                            double wavenumberAtIndex = iPred+nWavenumberOffset;
                            // For direction -1, cut 0.5, predictor 3 and offset 700, this appends
                            // ' * max(0, 0.5 - intensity at 703cm-1)'; direction 0 adds nothing.
                            switch (Dirs[iTerm + MaximumTerms * iPred])
                            {
                                case -1:
                                    sBuilder.Append(string.Format(" * max(0, {0} - intensity at {1}cm-1)", Cuts[iTerm + MaximumTerms * iPred], wavenumberAtIndex));
                                    break;
                                case 1:
                                    sBuilder.Append(string.Format(" * max(0, intensity at {0}cm-1 - {1})", wavenumberAtIndex, Cuts[iTerm + MaximumTerms * iPred]));
                                    break;
                                case 2:
                                    sBuilder.Append(string.Format(" * intensity at {0}cm-1                    ", wavenumberAtIndex));
                                    break;
                                default:
                                    break;
                            }
                        }
                        sBuilder.AppendLine(string.Format("  // {0}", iUsedTerm));
                    }
                }
            }
            return sBuilder.ToString();
        }


        protected void tprintf(int trace, string s, params object[] inpVars)
        {
            if (Trace >= trace)
                printf(s, inpVars);
        }

        protected void printf(string input, params object[] inpVars)
        {
            System.Console.WriteLine(sprintf(input, inpVars));
        }

        protected string sprintf(string input, params object[] inpVars)
        { 
            // replaces all % with {} because only .Net format works
            int counter = 0;
            // Replaces each % and the character after it with numbered placeholders in order, so
            // '%f GB' becomes '{0} GB'. With no arguments the placeholders stay in the text; with
            // arguments, any literal brace in the input makes string.Format throw.
            string formattedString = Regex.Replace(input, "%.", m => "{" + counter++ + "}");
            return (inpVars.Count() <= 0) ? formattedString : string.Format(formattedString, inpVars);
        }

        /* returns formatted string containing e.g. "25 MB" or "56 kB" or "15 B" */
        protected string sFormatMemSize(long MemSize, bool Align)
        {
            string MessageBuf;
            double x = MemSize;
            // The thresholds are decimal but the divisors are binary: 8,000,000 bytes passes 1e6
            // and prints about 7.63 MB, in default number formatting rather than fixed decimals.
            if (x >= 1e9)
                MessageBuf = sprintf("%f GB", x / (1024.0 * 1024.0 * 1024.0));
            else if (x >= 1e6)
                MessageBuf = sprintf("%f MB", x / (1024.0 * 1024.0));
            else if (x >= 1e3)
                MessageBuf = sprintf("%f kB", x / 1024.0);
            else
                MessageBuf = sprintf("%f B", x);

            return MessageBuf;
        }

        /// <summary>
        /// Only writes to the console; nothing is thrown.
        /// </summary>
        protected void error(string s)
        {
            System.Console.WriteLine(s);
        }

        protected void warning(string s)
        {
            System.Console.WriteLine(s);
        }

        public double Predict(double[] xData)
        {
            return PredictOneResponse(xData);
        }

        /// <summary>
        /// Evaluates the model for response 0 only: the intercept Betas[0] plus, for each kept
        /// term, its packed coefficient times its factors. With coefficient 2, direction 1, cut 0.5
        /// and x 0.8, the term adds 0.6; with x 0.3 it adds 0. A kept term whose directions are all
        /// 0 adds its bare coefficient.
        /// </summary>
        protected double PredictOneResponse(double[] x)
        {
            if (x.Length != PredictorCount) // preds
                throw new ArgumentException("prediction data does not match length of training dataset");

            bool[] UsedCols = BestSet;
            double y = Betas[0];
            int iUsedTerm = 0;

            for (int iTerm = 1; iTerm < nTerms; iTerm++)
            {
                if (UsedCols[iTerm])
                {
                    iUsedTerm++;
                    double tmp = Betas[iUsedTerm];
                    double tmp1;
                    for (int ipred = 0; ipred < PredictorCount; ipred++) // preds
                    {
                        double xData = 0;
                        switch (Dirs[iTerm + ipred * MaximumTerms])
                        {
                            case -1:
                                xData = x[ipred];
                                tmp1 = Math.Max(0.0, Cuts[iTerm + ipred * MaximumTerms] - xData);
                                tmp *= tmp1;
                                break;
                            case 1:
                                xData = x[ipred];
                                tmp1 = Math.Max(0.0, xData - Cuts[iTerm + ipred * MaximumTerms]);
                                tmp *= tmp1;
                                break;
                            case 2:
                                xData = x[ipred];
                                tmp *= xData;
                                break;
                            default:
                                break;
                        }
                    }
                    y += tmp;
                }
            }


            return y;
        }

    }
}
