using WelnoRio.Analysis;
using WelnoRio.Base;
using WelnoRio.Helpers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection.Emit;

namespace WelnoRio.Analysis.SSE
{
    /// <summary>
    /// Builds simulated peak-shift data and separates it into S_F, identical in every spectrum, and
    /// S_R, which moves with the tracked peak.
    /// </summary>
    public class GenerateSseData
    {

        /// <summary>
        /// Creates a simulated dataset containing a number of spectra that vary the position and
        /// intensity of a single peak of interest.
        /// 
        /// Note: Because the position is assumed to only vary in the direction of one wavenumber,
        /// the wavenumber axis is assumed to be uniform.
        /// </summary>
        /// <param name="seq"> The is sequence from which information about the spectra is drawn. </param>
        /// <param name="k_shift"> The amount each spectrum in the set of spectra will be shifted by in wavenumbers</param>
        /// <returns></returns>
        public Sequence Generate(Sequence seq, int k_shift)
        {
            // Works on a deep copy, so seq is left as it was.
            Sequence rawSpectra = seq.DeepCopy();

            // Shift the wavenumbers
            int size = rawSpectra.m_nWavenumbers.Count;
            // Spectrum 0 keeps its position; spectrum i moves right by k_shift * i points, and
            // points pushed past the end are dropped.
            for(int i=1; i< rawSpectra.Count; i++)
            {
                // Reads come from this snapshot, so writes at new_k never feed later reads in the
                // same spectrum.
                double[] data = ObjectCopier.Clone(rawSpectra.m_spectraData[i].m_sData.ToArray());
                for (int k = 0; k < size; k++)
                {
                    int new_k = k_shift * i + k;
                    // Source points below 100 are written as zero; e.g. k_shift = 5, i = 2 zeroes
                    // 10..109, while 0..9 are never written and keep their unshifted values.
                    if (new_k < size)
                    {
                        // For space in the beginning, make this zero
                        rawSpectra.m_spectraData[i].m_sData[new_k] = (k < 100 ? 0.0 : data[k]);
                    }

                }
            }


            // Add the background
            for (int i=0; i< rawSpectra.Count; ++i)
            {
                for (int k = 0; k < rawSpectra.m_nWavenumbers.Count; k++)
                {
                    // The background is added after shifting, so it stays fixed in wavenumber
                    // while the peak moves.
                    rawSpectra.m_spectraData[i].m_sData[k] += Background(rawSpectra.m_nWavenumbers[k]);
                }
            }

            return rawSpectra;
        }

        /// <summary>
        /// Creates a background with a non-zero baseline
        /// </summary>
        /// <param name="wn">Current wavenumber</param>
        /// <returns>Background value at location wn</returns>
        public double Background(double wn)
        {
            // Zero below 300. Above that it swings between 500 and 10500 with a period of 1000;
            // e.g. wn = 750 gives 5000 * (-1 + 1.1) = 500.
            if (wn < 300)
                return 0;

            return 5000.0 * (Math.Sin(Math.PI * wn / 500.0) + 1.1);
        }

        /// <summary>
        /// Fast getter
        /// </summary>
        /// <param name="seq">
        /// Sequence
        /// </param>
        /// <param name="k">
        /// spectrum number
        /// </param>
        /// <param name="n">
        /// datapoint index
        /// </param>
        /// <returns></returns>
        public static double R(Sequence seq, int k, int n)
        {
            // Has no checks of its own, so an out-of-range k or n throws from the list.
            return seq.m_spectraData[k].m_sData[n];
        }

        /// <summary>
        /// Returns a list of shifted wavenumbers for a set of spectra, one per spectrum.
        /// </summary>
        /// <param name="input">The sequence of spectra containing the set to analyze.</param>
        /// <param name="expected">The initial location of the peak within 10 datapoints.</param>
        /// <returns></returns>
        public double[] MeasureShifts(Sequence input, double expected)
        {
            double[] positions = new double[input.Count];
            for(int j=0; j<input.Count; ++j)
            {
                // Searches 20 points, starting - 10 to starting + 9. GetRange throws if that
                // window runs past either end.
                int starting = input.WavenumberToIndex(expected);
                int bounds = 10;

                List<double> neighborhood = input.m_spectraData[j].m_sData.GetRange(starting - bounds, bounds * 2);
                double peak_value = neighborhood.Max();
                // Ties resolve to the first, lowest-index maximum.
                int peak_index = neighborhood.FindIndex(d => d == peak_value) + starting - bounds;
                positions[j] = input.m_nWavenumbers[peak_index];
                // Each search is centred on the previous spectrum's peak, so the total shift can
                // exceed the window as long as each step stays within it.
                expected = positions[j];
            }

            return positions;
        }

        /// <summary>
        /// Actual algorithm
        /// </summary>
        /// <param name="input"></param>
        /// <param name="k_shift"></param>
        /// <returns></returns>
        public Sequence SseCalculate(Sequence input, int k_shift)
        {
            // Each row contains the data set we began with.
            Sequence output = input.DeepCopy();

            // Parameters being tuned
            int ends = 200;
            int iterations = 25000;

            int k_spectra = input.Count;
            int N_datapoints = input.DataLength;

            // Allocate some things
            double[] S_F = InitialSF(input, k_shift);
            double[] S_R = InitialSR(input, k_shift);

            double[] Sf_next = Enumerable.Repeat(0.0, N_datapoints).ToArray();
            double[] Sr_next = Enumerable.Repeat(0.0, N_datapoints).ToArray();

            // Peak tracking always starts at 870, whatever k_shift is.
            double[] newPositions = MeasureShifts(input, 870);

            for (int iter = 0; iter < iterations; ++iter)
            {
                // Points within ends of either edge are never computed. They stay zero in Sf_next
                // and Sr_next, so S_F and S_R become zero there after the first copy.
                for (int n = ends; n < N_datapoints - ends; ++n)
                {
                    Sf_next[n] = Sr_next[n] = 0.0;

                    // Calculate Sr summation
                    int target = input.WavenumberToIndex(newPositions[0]);
                    for (int k = 0; k < k_spectra; ++k)
                    {
                        // point = x*k + b
                        int nu = k * k_shift;
                        // Offset in points between spectrum k's tracked peak and spectrum 0's;
                        // e.g. indices 410 and 400 give nu = 10.
                        nu = input.WavenumberToIndex(newPositions[k]) - target;

                        // S_R is read shifted by nu, and indices below ends count as zero.
                        double S_Rn_nu = (n - nu < ends ? 0.0 : S_R[n - nu]);
                        double sum = S_F[n] + S_Rn_nu;
                        // Each spectrum gives S_F its proportional share of R(k, n), S_F / (S_F +
                        // S_R), and the shares are averaged over all spectra.
                        double toAdd = S_F[n] * R(input, k, n) / sum / k_spectra;
                        Sf_next[n] += toAdd;
                    }

                    // Correct possible negative numbers
                    if (Sf_next[n] > R(input, 0, n) * 0.99)
                    {
                        Sf_next[n] = R(input, 0, n) * 0.99;
                    }
                    // S_R is the remainder of spectrum 0, so S_F + S_R reproduces spectrum 0
                    // exactly between the ends.
                    Sr_next[n] = R(input, 0, n) - Sf_next[n];
                }

                // Test Whether The Function Is Flat
                double change = CalculateChange(S_F, Sf_next);
                // A change below 1e-9 skips the log and the copy; the loop still runs all
                // iterations.
                if (change < 1e-9)
                    continue;

                // Measured on S_F and S_R before this iteration's copy, so it describes the
                // previous iterate.
                double error = Error(input.m_spectraData[0].m_sData.ToArray(), S_F, S_R, ends);
                if (iter % 100 == 0)
                {
                    Console.WriteLine("Iteration " + iter + " complete, change = " + change + ", error = " + error);
                }

                // Update for next iteration 
                Sf_next.CopyTo(S_F, 0);
                Sr_next.CopyTo(S_R, 0);
            }

            CopyData(output, S_F, S_R);
            return output;
        }

        private static double CalculateChange(double[] before, double[] after)
        {
            double changeSquares = 0;
            // Ignores the first 300 and last 400 points; arrays of 700 points or fewer give zero.
            for (int i = 300; i < before.Length - 400; ++i)
                changeSquares += (before[i] - after[i]).Square();

            return Math.Sqrt(changeSquares);
        }

        private static double Error(double[] R, double[] S_F, double[] S_R, int ends)
        {
            double error = 0;
            // Root of the summed squares, not divided by the number of points.
            for (int i = ends; i < R.Length - ends; ++i)
                error +=  (R[i] - (S_F[i] + S_R[i])).Square();

            return Math.Sqrt(error);
        }

        /// <summary>
        /// Replaces spectra 0, 1 and 2 with S_R, S_F and their sum, zeroes their backgrounds, and
        /// drops every later spectrum. Needs at least three spectra.
        /// </summary>
        private static void CopyData(Sequence output, double[] S_F, double[] S_R)
        {
            for(int i=0; i<S_R.Length; ++i)
            {
                output.m_spectraData[0].m_sData[i] = S_R[i];
                output.m_spectraData[0].m_sBkg[i] = 0.0;

                output.m_spectraData[1].m_sData[i] = S_F[i];
                output.m_spectraData[1].m_sBkg[i] = 0.0;

                output.m_spectraData[2].m_sData[i] = S_R[i] + S_F[i];
                output.m_spectraData[2].m_sBkg[i] = 0.0;
            }
            // Removing from the end keeps the remaining indices valid.
            for (int i = output.Count-1; i > 2; --i)
                output.m_spectraData.RemoveAt(i);
        }

        public double[] InitialSF(Sequence seq, int k_shift)
        {
            int N_datapoints = seq.DataLength;
            int k_spectra = seq.Count;
            double[] S_F = new double[N_datapoints];

            // Actual Values good for noisy data set
            for (int x = 0; x < N_datapoints; ++x)
            {
                List<double> values = new List<double>();
                for (int k = 0; k < k_spectra; ++k)
                {
                    values.Add(R(seq, k, x));
                }
                S_F[x] = values.Min() * 0.8;

                // S_F starts from the same Background model that Generate adds.
                S_F[x] = Background(seq.m_nWavenumbers[x]);
            }

            return S_F;
        }

        public double[] InitialSR(Sequence seq, int k_shift)
        {
            int N_datapoints = seq.DataLength;
            int k_spectra = seq.Count;
            double[] S_R = new double[N_datapoints];

            // Use stdev for noisy datasets.
            for (int x= 0; x < N_datapoints; ++x)
            {
                List<double> values = new List<double>();
                for (int k = 0; k < k_spectra; ++k)
                {
                    values.Add(R(seq, k, x));
                }
                // S_R starts as the spread across spectra at each point, so points the moving peak
                // passes through start higher.
                S_R[x] = MathExtensions.Stdev(values);
            }

            return S_R;
        }
    }
}
