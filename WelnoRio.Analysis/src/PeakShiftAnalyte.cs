/*
 * Serializable analyte that carries one Gaussian peak alongside what Analyte holds; its text form
 * is the base one.
 */
using System;
using WelnoRio.Analysis.Analytes;
using WelnoRio.Base;
using WelnoRio.Analysis.Fitting;
using WelnoRio.Analysis.Filters;
using WelnoRio.Analysis.FilterSet;
using WelnoRio.Helpers;

namespace WelnoRio.Analysis
{
    [Serializable()]
    public class PeakShiftAnalyte : Analyte
    {
        public GaussianPeak m_pkSingle;

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
