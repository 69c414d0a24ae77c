/*
 * Contract for filters that can render themselves as printable text.
 */
namespace WelnoRio.Analysis.FilterSet
{
    public interface ISpectralFilterVisualization
    {
        string ToPrintableString();
    }
}
