/*
 * Smooths each spectrum with a boxcar moving average of Width points and leaves the edge points
 * that cannot hold a full window unchanged. Execute deep-copies the input, then writes each output
 * value from the untouched input, so earlier averages never feed later ones. CheckFormat rejects a
 * Width below 1.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using WelnoRio.Base;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    public class MovingAverageSpectralFilter : SpectralFilter
    {
        [XmlAttribute]
        public int Width { get; set; } = 8;

        public MovingAverageSpectralFilter()
        {
            input = null;
        }

        public MovingAverageSpectralFilter(Sequence seq)
        {
            input = seq.DeepCopy();
        }

        protected override bool Execute()
        {
            //Implements a simple boxcar smoother
            //Make a naive copy of the input
            if (input == null)
                return false;
            output = input.DeepCopy();
            // The window covers left points before i and right points after it. Width 8 gives left
            // 4 and right 3, so point i averages points i-4 through i+3; Width 1 gives 0 and 0,
            // which leaves the data unchanged.
            int left = Width / 2;
            int right = Width - left - 1;
            // A Width of zero or less makes right negative, so execution fails.
            if (right < 0)
                return false;

            for (int spectrum = 0; spectrum < output.m_spectraData.Count; spectrum++)
            {
                //Preserve the left edge
                for (int i = 0; i < left; i++)
                    output.m_spectraData[spectrum].m_sData[i] = input.m_spectraData[spectrum].m_sData[i];

                //Smooth interior portion
                for (int i = left; i < input.m_spectraData[spectrum].m_sData.Count - right; i++)
                    output.m_spectraData[spectrum].m_sData[i] = input.m_spectraData[spectrum].m_sData.GetRange(i - left, Width).Average();

                //Preserve the right edge
                for (int i = input.m_spectraData[spectrum].m_sData.Count - right; i < input.m_spectraData[spectrum].m_sData.Count; i++)
                    output.m_spectraData[spectrum].m_sData[i] = input.m_spectraData[spectrum].m_sData[i];
            }
            return true;
        }

        public override void CheckFormat()
        {
            if (Width < 1)
                throw new CheckFormatException("Width parameter is invalid");
        }
    }
}
