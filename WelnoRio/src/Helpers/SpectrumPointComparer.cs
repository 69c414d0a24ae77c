/*
 * Orders spectrum points by wn, and only on equal wn by d.
 */
using System.Collections.Generic;
using WelnoRio.Base;

namespace WelnoRio.Helpers
{
    public class SpectrumPointComparer : IComparer<SpectrumPoint>
    {
        public int Compare(SpectrumPoint first, SpectrumPoint second)
        {
            if (first.wn != second.wn)
                return first.wn.CompareTo(second.wn);

            return first.d.CompareTo(second.d);
        }
    }
}
