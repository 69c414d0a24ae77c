/*
 * Scales a raw spectrum by the point-wise ratio of a reference spectrum to a local one, times the
 * ratio of their norms, and returns a new copy. Mismatched lengths return an unscaled copy.
 */
using WelnoRio.Analysis.Analytes;
using WelnoRio.Base;
using System;
using System.Linq;
using WelnoRio.Analysis.FilterSet;
using WelnoRio.Analysis.Filters;
using WelnoRio.Analysis.Decomposition;

namespace WelnoRio.Analysis
{
    class ResponseFunction
    {
        public static Spectrum Correction(Spectrum reference, Spectrum local, Spectrum raw)
        {
            Spectrum ret = raw.DeepCopy();
            if(reference.m_sData.Count != local.m_sData.Count || 
                reference.m_sData.Count != raw.m_sData.Count)
            {
                return ret;
            }

            // C = |local| / |reference| = 
            // sqrt(local * local) / sqrt(reference * reference)
            double c1 = 1.0 / Math.Sqrt(reference*reference);
            double c2 = 1.0 / Math.Sqrt(local*local);

            // C = c1 / c2 = |local| / |reference|. For example, reference norm 4 and local norm 2
            // give C = 0.5, and a point with reference 10 over local 5 then gets N = 1.
            double C  = c1 / c2;
            for(int i=0; i< reference.m_sData.Count; ++i)
            {
                // N = C * Ir / Il
                double N = C * reference.m_sData[i] / local.m_sData[i];
                ret.m_sData[i] *= N;
            }

            return ret;
        }
    }
}
