/*
 * Shrinks text to fit one line in a rectangle, then draws it in black. The font drops one point at
 * a time while it is larger than 6 points. If the text is still too wide, characters are cut from
 * its end until it fits or three remain. Null or empty text draws nothing, and the return value is
 * always the rectangle width.
 */
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;

namespace WelnoRio.Serialization.Reports
{
    public static class ReportHelperExtension
    {
        public static double DrawStringScaleFont(this XGraphics g, string str, XRect rect, XFont font,
            XParagraphAlignment alignment)
        {
            if (!string.IsNullOrEmpty(str))
            {
                double len = g.MeasureString(str, font).Width;
                while (len > rect.Width)
                {
                    if (font.Size > 6)
                    {
                        // The rebuilt font keeps the family but uses the regular style.
                        font = new XFont(font.Name2, font.Size - 1);
                        len = g.MeasureString(str, font).Width;
                        continue;
                    }

                    break;
                }

                while (len > rect.Width && str.Length > 3)
                {
                    str = str.Remove(str.Length - 1, 1);
                    len = g.MeasureString(str, font).Width;
                }

                XTextFormatter tf = new XTextFormatter(g);
                tf.Alignment = alignment;
                tf.DrawString(str, font, XBrushes.Black, rect);
            }
            return rect.Width;
        }
    }
}
