using System;
using System.Linq;
using System.Xml.Serialization;
using WelnoRio.Base;
using WelnoRio.Helpers;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// Removes single-point spikes (cosmic rays): a point standing more than Threshold times the
    /// point-to-point noise above the mean of its two neighbours is replaced by that mean.
    /// </summary>
    [Serializable]
    public class DespikeSpectralFilter : SpectralFilter
    {
        [XmlAttribute]
        public double Threshold { get; set; } = 6.0;

        public DespikeSpectralFilter()
        {
            input = null;
        }

        protected override bool Execute()
        {
            foreach (var spectrum in output.m_spectraData)
            {
                var data = spectrum.m_sData.ToList();
                if (data.Count < 3)
                    continue;

                double dblNoise = data.Skip(1).Select((d, i) => d - data[i]).ToList().Stdev();
                for (int i = 1; i < data.Count - 1; i++)
                {
                    double dblNeighbours = (data[i - 1] + data[i + 1]) / 2.0;
                    if (data[i] - dblNeighbours > Threshold * dblNoise)
                        spectrum.m_sData[i] = dblNeighbours;
                }
            }
            return true;
        }
    }
}
