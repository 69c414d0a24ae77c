/*
 * Turns a UV-Vis sequence into an array of nanoparticle properties. It runs a spectral filter set
 * and reads the serialized properties parameter that the set leaves behind. AddGenericFilterSet
 * installs a background-subtraction filter, an absorption filter and a properties filter, in that
 * order, and Analyze needs some filter set in place.
 */
using System;
using System.Linq;

namespace WelnoRio.Analysis.Analytes
{
    [Serializable]
    public class UvVisPeakAnalyte : Analyte
    {
        public UvVisPeakAnalyte() : base()
        {
        }
         
        public void AddGenericFilterSet()
        {
            FilterSet = new FilterSet.SpectralFilterSet();

            FilterSet.Add(new FilterSet.BackgroundSubtractionFilter());
            FilterSet.Add(new FilterSet.AbsorptionSpectralFilter());
            FilterSet.Add(new FilterSet.NanoparticlePropertiesCalculationFilter());
        }

        public override double[] Analyze(Base.Sequence seq)
        {
            FilterSet.input = seq.DeepCopy();

            //Run processing filters
            var nLen = FilterSet.input.m_spectraData[Base.UvVisSequence.Sample].m_sData.Count;
            double[] properties;

            // With a background spectrum and exactly two spectra, only the properties filter runs.
            // The input's background is scaled down by 10000, so 25000 becomes 2.5, and becomes
            // the sole spectrum of the output fed to that filter.
            if ((seq.m_spectraBackground != null) && (seq.Count == 2))
            {
                FilterSet.input.m_spectraBackground.m_sData = FilterSet.input.m_spectraBackground.m_sData.Select(d => d / 10000.0).ToList();
                // The appended spectrum comes from the caller's unscaled background, not from the
                // scaled one.
                FilterSet.input.m_spectraData.Add(seq.m_spectraBackground.DeepCopy());
                FilterSet.input.m_spectraData.Last().m_sBkg = System.Linq.Enumerable.Repeat<double>(0.0, nLen).ToList();
                FilterSet.output = FilterSet.input.DeepCopy();
                FilterSet.output.m_spectraData.Clear();
                FilterSet.output.m_spectraData.Add(FilterSet.input.m_spectraBackground);

                var nPropS = FilterSet.SpectralFilterSetList.OfType<FilterSet.NanoparticlePropertiesCalculationFilter>()?.ToList();

                // Without a properties filter no parameters are added, and the result stays five
                // zeros.
                if (nPropS?.Count > 0)
                {
                    var npf = nPropS[0];
                    npf.input = FilterSet.output.DeepCopy();
                    npf.Process(null);
                    FilterSet.Parameters.Add(npf.Parameters);
                }
            }
            else
            {
                if (seq.Count == 3)
                {
                    // With three spectra, the absorption spectrum's background is zeroed before
                    // the full set runs.
                    FilterSet.input.m_spectraData[Base.UvVisSequence.Absorption].m_sBkg = System.Linq.Enumerable.Repeat<double>(0.0, nLen).ToList();
                }

                FilterSet.Process(null);
            }

            // nLen was taken from the input sample spectrum, so every zeroed background has the
            // sample's length.
            FilterSet.output.m_spectraData[0].m_sBkg = System.Linq.Enumerable.Repeat<double>(0.0, nLen).ToList();

            properties = new double[5];

            var para = FilterSet.Parameters.Find(p => p.Key == "properties");

            // Falls back to five zeros when the properties parameter is missing or empty;
            // otherwise the array length comes from the deserialized object.
            if (para?.IsNullOrEmpty() == false)
            {
                properties = Helpers.XmlStringSerialization.Deserialize<DataStructures.NanoparticleProperties>(para.Value).ToArray();
            }

            return properties;
        }
    }
}
