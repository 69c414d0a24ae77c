using System;
using WelnoRio.Base;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// Quality filter that warns if the spectrum is that of an HDPE cartridge and not oil.
    /// </summary>
    [Serializable]
    public class HdpeCartridgeDetectionQualityFilter : PolycarbonateCartridgeDetectionQualityFilter
    {
        public HdpeCartridgeDetectionQualityFilter()
        {
        }

        public HdpeCartridgeDetectionQualityFilter(Sequence seq) : base(seq)
        {
        }

        protected override CompressedSpectrum CartridgeReference
        {
            get { return ReferenceSpectra.HDPE; }
        }
    }
}
