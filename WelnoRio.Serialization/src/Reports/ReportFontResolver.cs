using System.IO;
using PdfSharp.Fonts;

namespace WelnoRio.Serialization.Reports
{
    /// <summary>
    /// Gives PDFsharp its fonts where no Windows fonts exist (Linux): every family the reports and
    /// manuals ask for is drawn with DejaVu Sans from the Debian package fonts-dejavu-core.
    /// </summary>
    public class ReportFontResolver : IFontResolver
    {
        public static string FontFolder = "/usr/share/fonts/truetype/dejavu";

        /// <summary>
        /// Sets this resolver for PDFsharp unless one is set already; call before the first font.
        /// </summary>
        public static void Install()
        {
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new ReportFontResolver();
            }
        }

        /// <summary>
        /// Italic is slanted by PDFsharp, since the core font package has no oblique faces.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            return new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans", false, italic);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(Path.Combine(FontFolder, faceName + ".ttf"));
        }
    }
}
