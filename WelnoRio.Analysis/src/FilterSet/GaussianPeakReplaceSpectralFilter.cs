/*
 * Restricts a PeakReplaceSpectralFilter to Gaussian terms: CheckFormat rejects the whole peak list
 * if any term is of another type.
 */
using System;
using System.Linq;
using WelnoRio.Analysis.Fitting;
using WelnoRio.Base;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// A PeakReplaceSpectralFilter whose peaks are all Gaussians.
    /// </summary>
    [Serializable]
    public class GaussianPeakReplaceSpectralFilter : PeakReplaceSpectralFilter
    {
        public GaussianPeakReplaceSpectralFilter()
        {
        }

        public GaussianPeakReplaceSpectralFilter(Sequence seq) : base(seq)
        {
        }

        public override void CheckFormat()
        {
            // An empty Peaks list passes, since Any finds no offending term.
            if (Peaks.Items.Any(pk => !(pk is Gaussian)))
                throw new CheckFormatException("Only Gaussian peaks can be replaced by this filter");
        }
    }
}
