/*
 * Subtracts a supplied interpolated curve, point by point, from the last spectrum of the sequence.
 * Execute fails when the curve or the sample positions are missing. Otherwise it rebuilds the
 * output's last data list as each input value minus the curve evaluated at Points[i].
 */
using System;
using System.Collections.Generic;
using System.Linq;

using WelnoRio.Analysis.Fitting;
using WelnoRio.Base;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    public class InterpolatedCurveBackgroundSubtractionFilter : SpectralFilter
    {
        [NonSerialized]
        public Interpolate Curve;
        public List<double> Points;

        public InterpolatedCurveBackgroundSubtractionFilter()
        {
            input = null;
        }

        public InterpolatedCurveBackgroundSubtractionFilter(Interpolate curve, List<double> x)
        {
            Curve = curve;
            Points = x;
        }

        protected override bool Execute()
        {
            if (Curve == null || Points == null)
            {
                return false;
            }
            output.m_spectraData.Last().m_sData.Clear();

            // Points is indexed in step with the input samples, so it needs at least as many
            // entries as the last input spectrum. Earlier spectra are not changed.
            for (int i = 0; i < input.m_spectraData.Last().m_sData.Count(); i++)
            {
                output.m_spectraData.Last().m_sData.Add(input.m_spectraData.Last().m_sData[i] - Curve.interp(Points[i]));
            }
            return true;
        }
    }
}
