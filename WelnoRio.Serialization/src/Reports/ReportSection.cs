/*
 * Declares a report section type that holds a header font, a body font and a top-left position
 * with height and width, all as private properties.
 */
namespace WelnoRio.Serialization.Reports
{
    public class ReportSection
    {
        private PdfSharp.Drawing.XFont SectionHeaderFont { get; set; }
        private PdfSharp.Drawing.XFont SectionFont { get; set; }

        private float Top { get; set; }
        private float Left { get; set; }
        private float Height { get; set; }
        private float Width { get; set; }
    }
}
