/*
 * Abstract base holding settable analyte, chart, spectrum and concentration state for subclasses,
 * which implement Execute against a Sequence.
 */
using WelnoRio.Analysis.Analytes;
using WelnoRio.Base;

namespace WelnoRio.UI.Charts
{
    /// <summary>
    /// Base class for spectral overlays.
    /// </summary>
    public abstract class SpectralDataVisualizationOverlay
    {
        public Analyte CurrentAnalyte { get; set; }
        public int SelectedAnalyte { get; set; }
        public RamanSpectrumChart SpectrumChart { get; set; } 
        public int DisplaySpectrum { get; set; } 
        /// <summary>
        /// Defaults to true, so a new overlay starts enabled until set false.
        /// </summary>
        public bool Enabled { get; set; } = true; 
        public double Concentration { get; set; }

        public abstract bool Execute(Sequence seq);
    }
}
