using System.Collections.Generic;
using System.Linq;

using WelnoRio.Base;

namespace WelnoRio.Analysis.Filters
{
   /// <summary>
   /// Scalar Kalman filter with A = H = 1, so each prediction is no change.
   /// InitializeFlatTimeSeries must run first; otherwise H and R are zero and the gain is 0 / 0.
   /// </summary>
   public class KalmanFilter1D
   {
      /// <summary>
      /// noisy data
      /// </summary>
      public List<double> m_noisyData = new List<double>();
      /// <summary>
      /// filtered data
      /// </summary>
      public List<double> m_filteredData = new List<double>();

      /// <summary>
      /// A = transition matrix (1)
      /// </summary>
      double A;
      /// <summary>
      /// H = Measurement Matrix (1)
      /// </summary>
      double H;
      /// <summary>
      /// Initial covariance (10)
      /// </summary>
      public double P1;
      /// <summary>
      /// Process Noise Covariance Matrix (0.001)
      /// </summary>
      double Q;
      /// <summary>
      /// initial estimation error covariance (spectrometer noise stdev squared)
      /// </summary>
      double R;

      /// <summary>
      /// Performs initialization for Time-Series Filter
      /// </summary>
      /// <param name="dblSpectrometerNoiseStdev">
      /// Initial estimation error covariance: noise belonging to the spectrometer (e.g., shot noise, Johnson noise)
      /// </param>
      public void InitializeFlatTimeSeries(double dblSpectrometerNoiseStdev)
      {
         A = 1.0;
         H = 1.0;
         // P1 is also the running covariance. Filter updates it by ref and never resets it, so
         // each rerun, including every Add, starts from the covariance the last run left.
         P1 = 10;
         Q = 0.001;
         // R is a variance: a noise stdev of 2 gives 4.
         R = dblSpectrometerNoiseStdev * dblSpectrometerNoiseStdev;
      }

      /// <summary>
      /// Performs flat timeseries filtering; motivated by "An
      /// Introduction to the Kalman Filter", SIGGRAPH 2001 Course.
      /// </summary>
      public void Filter()
      {
         m_filteredData.Clear();

         // Seeded with the first measurement; an empty m_noisyData throws here.
         double x = m_noisyData[0];     // (1)

         for (int n = 0; n < m_noisyData.Count; n++)
         {
            // Predict must precede Update for each point.
            Predict(ref x, ref P1);    // Prediction step
            Update(ref x, ref P1, m_noisyData[n]);   // Update step
            m_filteredData.Add(x);
         }
      }

      /// <summary>
      /// Add a spectrum point
      /// </summary>
      /// <param name="newval"> the newest value</param>
      /// <returns>the new filtered value</returns>
      public double Add(double newval)
      {
         // add point
         m_noisyData.Add(newval);

         // filter
         // rebuild the whole filtered data for diagnostics
         Filter();

         // the newest filtered value
         return m_filteredData.Last();
      }


      public void Predict(ref double x, ref double P)
      {
         // predict
         x = A * x;
         P = A * P * A + Q;
      }

      public void Update(ref double x, ref double P, double z)
      {
         // correction
         double K = P * H / (H * P * H + R);
         x = x + K * (z - H * x);
         P = (1 - K * H) * P;
      }
   }
}
