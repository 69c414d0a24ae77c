using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

using WelnoRio.Base;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class BackgroundSubtractionFilter : SubtractionFilter
    {
        [XmlAttribute]
        public override bool Display { get; set; } = true;

        public BackgroundSubtractionFilter()
        {
        }

        public BackgroundSubtractionFilter(Sequence seq)
        {
            input = seq;
        }
        /// <summary>
        /// Subtracts each spectrum's stored background from its data.
        /// </summary>
        protected override bool Execute()
        {
            for (int i = 0; i < output.m_spectraData.Count; i++)
            {
                int nBckIndex = i;
                // if the background is not initialized use the first subtract
                if (input.m_spectraData[nBckIndex].m_sBkg.Count() == 0)
                {
                    nBckIndex = 0;
                }

                // we are only subtracting if the number of samples are the same
                if (input.m_spectraData[nBckIndex].m_sBkg.Count() == input.m_spectraData[i].m_sData.Count())
                {
                    for (int j = 0; j < input.m_spectraData[i].m_sData.Count; j++)
                    {
                        // Reads the background from output while the checks above use input; the
                        // two must hold matching backgrounds.
                        output.m_spectraData[i].m_sData[j] -= output.m_spectraData[nBckIndex].m_sBkg[j];
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Same steps as Execute; it runs synchronously and only wraps the result in a task.
        /// </summary>
        protected override async Task<bool> ExecuteAsync()
        {
            for (int i = 0; i < output.m_spectraData.Count; i++)
            {
                int nBckIndex = i;
                // if the background is not initialized use the first subtract
                if (input.m_spectraData[nBckIndex].m_sBkg.Count() <= 0)
                {
                    nBckIndex = 0;
                }

                // we are only subtracting if the number of samples are the same
                if (input.m_spectraData[nBckIndex].m_sBkg.Count() == input.m_spectraData[i].m_sData.Count())
                {
                    for (int j = 0; j < input.m_spectraData[i].m_sData.Count; j++)
                    {
                        output.m_spectraData[i].m_sData[j] -= output.m_spectraData[nBckIndex].m_sBkg[j];
                    }
                }
            }
            return await Task.FromResult(true);
        }
    }
}
