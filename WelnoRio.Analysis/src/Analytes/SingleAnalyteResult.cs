/*
 * Runs one analyte on one sequence and keeps the result: the concentration times a user scaling
 * factor, a combined error text and the analyte itself, whose filter set reports cancellation.
 */
using System;
using WelnoRio.Base;

namespace WelnoRio.Analysis.Analytes
{
	[Serializable]
	public class SingleAnalyteResult
    {
        public SingleAnalyteResult()
        {

        }
        /// <summary>
        /// MultiAnalyte is rejected. The first value of the Analyze result becomes the
        /// concentration.
        /// </summary>
        public SingleAnalyteResult(Analyte an, Sequence seq, double UserScalingFactor, string GlobalError)
		{

            if (an is MultiAnalyte)
            {
                throw new ArgumentException("SingleAnalyteResult received a MultiAnalyte");
            }
            else
            {
                analyte = an;
            }

            double[] res = analyte.Analyze(seq);
			for (int i = 0; i < res.Length; i++)
				res[i] *= UserScalingFactor;

			concentration = res[0];

            string error = analyte.GetErrorString();
            // A global error comes first, so "G" with no analyte errors gives "G; ".
            error = (!string.IsNullOrEmpty(GlobalError) ? GlobalError + "; " + error : error ?? "");
            this.error = error;
        }

        public double concentration;
        public String error;
        public Boolean AnalysisCancelled
        {
            get
            {
                return analyte?.FilterSet?.Cancel == true;
            }
        }

        public double scale = 1.0;

        public Analyte analyte;

        public override string ToString()
        {
            // Shows the concentration times the Units scale to two decimals.
            return string.Format("{0} ({1:F2})", analyte.Name, concentration * analyte.Scale());
        }



    }
}
