// Stand-in for MigraDoc (AGPL, not to be used): renders a paragraph of a MigraDoc.DocumentObjectModel
// document onto a PDFsharp XGraphics at a given place and width (word wrap, line breaks, tab stops,
// left or right alignment, mixed fonts and colours). PDFsharp measures and draws the text; it needs a
// font resolver (GlobalFontSettings.FontResolver) for the family names used, which this stand-in does
// not set.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MigraDoc.DocumentObjectModel;
using PdfSharp.Drawing;

namespace MigraDoc.Rendering
{
    /// <summary>
    /// Draws objects of one document onto PDFsharp graphics.
    /// </summary>
    public class DocumentRenderer
    {
        // Used where neither a run nor its paragraph names a font, size or colour.
        private const string c_strDefaultFontName = "Arial";
        private const double c_dblDefaultFontSize = 10;
        // Past the last tab stop, tabs go to the next multiple of this distance (points).
        private const double c_dblDefaultTabStop = 36;

        private static readonly Regex s_rxWords = new Regex(@"\S+\s*|\s+");

        private readonly Document m_document;
        private readonly Dictionary<string, XFont> m_dictFonts = new Dictionary<string, XFont>();
        private bool m_bPrepared;

        public DocumentRenderer(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            m_document = document;
        }

        /// <summary>
        /// Must run before RenderObject. Each object is laid out when it is rendered, so paragraphs
        /// added to the document afterwards can be rendered too.
        /// </summary>
        public void PrepareDocument()
        {
            m_bPrepared = true;
        }

        /// <summary>
        /// Draws a paragraph of this renderer's document with its top-left corner at the given
        /// position, wrapping its words within the given width.
        /// </summary>
        public void RenderObject(XGraphics gfx, XUnit xPosition, XUnit yPosition, XUnit width, DocumentObject documentObject)
        {
            if (!m_bPrepared)
            {
                throw new InvalidOperationException("PrepareDocument must be called before RenderObject.");
            }
            Paragraph paragraph = documentObject as Paragraph;
            if (paragraph == null || paragraph.m_section.m_document != m_document)
            {
                throw new ArgumentException("The object is not a paragraph of the renderer's document.", nameof(documentObject));
            }

            List<Line> lstLines = LayOut(gfx, paragraph, width.Point);

            double dblTop = yPosition.Point;
            double dblLineSpacing = paragraph.Format.LineSpacing.Point;
            foreach (Line line in lstLines)
            {
                double dblHeight = Math.Max(line.m_dblHeight, dblLineSpacing);
                double dblBaseline = dblTop + (dblHeight - line.m_dblHeight) + line.m_dblAscent;
                double dblShift = paragraph.Format.Alignment == ParagraphAlignment.Right
                    ? Math.Max(0, width.Point - line.m_dblWidth) : 0;
                foreach (Piece piece in line.m_lstPieces)
                {
                    gfx.DrawString(piece.m_strText, piece.m_font, piece.m_brush,
                        xPosition.Point + dblShift + piece.m_dblX, dblBaseline, XStringFormats.BaseLineLeft);
                }
                dblTop += dblHeight;
            }
        }

        /// <summary>
        /// Splits the paragraph into lines of placed pieces; x positions are from the paragraph's left edge.
        /// </summary>
        private List<Line> LayOut(XGraphics gfx, Paragraph paragraph, double dblWidth)
        {
            Font fontParagraph = paragraph.Format.Font.Over(new Font());
            List<TabStop> lstStops = new List<TabStop>(paragraph.Format.TabStops.m_lstStops);
            lstStops.Sort((a, b) => a.m_position.Point.CompareTo(b.m_position.Point));

            LineBuilder builder = new LineBuilder();
            foreach (ParagraphElement element in paragraph.m_lstElements)
            {
                Font font = element.m_font == null ? fontParagraph : element.m_font.Over(fontParagraph);
                XFont xfont = GetXFont(font);

                if (element.m_kind == ParagraphElementKind.LineBreak)
                {
                    builder.BreakLine(xfont);
                }
                else if (element.m_kind == ParagraphElementKind.Tab)
                {
                    builder.Tab(lstStops);
                }
                else
                {
                    Color color = font.Color;
                    XBrush brush = new XSolidBrush(XColor.FromArgb(color.m_r, color.m_g, color.m_b));
                    string[] astrLines = element.m_strText.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
                    for (int i = 0; i < astrLines.Length; i++)
                    {
                        if (i > 0)
                        {
                            builder.BreakLine(xfont);
                        }
                        foreach (Match match in s_rxWords.Matches(astrLines[i]))
                        {
                            string strWord = match.Value;
                            double dblInk = gfx.MeasureString(strWord.TrimEnd(), xfont).Width;
                            double dblAdvance = gfx.MeasureString(strWord, xfont).Width;
                            builder.AddWord(strWord, xfont, brush, dblInk, dblAdvance, dblWidth);
                        }
                    }
                }
            }
            builder.FinishSegment();
            return builder.m_lstLines;
        }

        private XFont GetXFont(Font font)
        {
            string strName = font.Name ?? c_strDefaultFontName;
            double dblSize = font.Size.Point > 0 ? font.Size.Point : c_dblDefaultFontSize;
            string strKey = strName + "|" + dblSize;
            XFont xfont;
            if (!m_dictFonts.TryGetValue(strKey, out xfont))
            {
                xfont = new XFont(strName, dblSize);
                m_dictFonts[strKey] = xfont;
            }
            return xfont;
        }

        private class Piece
        {
            internal string m_strText;
            internal XFont m_font;
            internal XBrush m_brush;
            internal double m_dblX;
        }

        private class Line
        {
            internal readonly List<Piece> m_lstPieces = new List<Piece>();
            internal double m_dblWidth;
            internal double m_dblAscent;
            internal double m_dblHeight;

            internal void Measure(XFont font)
            {
                XFontMetrics metrics = font.Metrics;
                m_dblAscent = Math.Max(m_dblAscent, font.Size * metrics.Ascent / metrics.UnitsPerEm);
                m_dblHeight = Math.Max(m_dblHeight, font.GetHeight());
            }
        }

        /// <summary>
        /// Fills lines word by word. Text after a tab forms a segment placed at its tab stop: left
        /// segments start there and wrap at the width, centre and right segments are centred on or end at
        /// the stop once their width is known.
        /// </summary>
        private class LineBuilder
        {
            internal readonly List<Line> m_lstLines = new List<Line>();
            private Line m_line;
            // Where the text placed so far on the line ends.
            private double m_dblEnd;
            private int m_nSegmentFirst;
            private TabAlignment m_segmentAlignment;
            private double m_dblSegmentStop;
            private double m_dblSegmentAdvance;
            private double m_dblSegmentInk;

            internal LineBuilder()
            {
                NewLine();
            }

            internal void AddWord(string strWord, XFont font, XBrush brush, double dblInk, double dblAdvance, double dblWidth)
            {
                if (m_segmentAlignment == TabAlignment.Left && m_line.m_lstPieces.Count > 0
                    && m_dblSegmentStop + m_dblSegmentAdvance + dblInk > dblWidth)
                {
                    FinishSegment();
                    NewLine();
                }
                m_line.m_lstPieces.Add(new Piece { m_strText = strWord, m_font = font, m_brush = brush, m_dblX = m_dblSegmentAdvance });
                m_line.Measure(font);
                m_dblSegmentInk = m_dblSegmentAdvance + dblInk;
                m_dblSegmentAdvance += dblAdvance;
            }

            internal void Tab(List<TabStop> lstStops)
            {
                FinishSegment();
                TabStop next = lstStops.Find(s => s.m_position.Point > m_dblEnd + 0.001);
                if (next != null)
                {
                    StartSegment(next.m_alignment, next.m_position.Point);
                }
                else
                {
                    StartSegment(TabAlignment.Left, (Math.Floor(m_dblEnd / c_dblDefaultTabStop) + 1) * c_dblDefaultTabStop);
                }
            }

            /// <summary>
            /// Ends the line; the font of the break sets the height of a line that holds no text.
            /// </summary>
            internal void BreakLine(XFont font)
            {
                FinishSegment();
                m_line.Measure(font);
                NewLine();
            }

            /// <summary>
            /// Moves the pieces of the current segment to their place now that its width is known.
            /// </summary>
            internal void FinishSegment()
            {
                double dblOffset = m_dblSegmentStop;
                if (m_segmentAlignment == TabAlignment.Center)
                {
                    dblOffset -= m_dblSegmentInk / 2;
                }
                else if (m_segmentAlignment == TabAlignment.Right)
                {
                    dblOffset -= m_dblSegmentInk;
                }
                dblOffset = Math.Max(dblOffset, m_dblEnd);

                for (int i = m_nSegmentFirst; i < m_line.m_lstPieces.Count; i++)
                {
                    m_line.m_lstPieces[i].m_dblX += dblOffset;
                }
                if (m_line.m_lstPieces.Count > m_nSegmentFirst)
                {
                    m_line.m_dblWidth = dblOffset + m_dblSegmentInk;
                    m_dblEnd = dblOffset + m_dblSegmentAdvance;
                }
                else
                {
                    m_dblEnd = Math.Max(m_dblEnd, dblOffset);
                }
                StartSegment(TabAlignment.Left, m_dblEnd);
            }

            private void StartSegment(TabAlignment alignment, double dblStop)
            {
                m_nSegmentFirst = m_line.m_lstPieces.Count;
                m_segmentAlignment = alignment;
                m_dblSegmentStop = dblStop;
                m_dblSegmentAdvance = 0;
                m_dblSegmentInk = 0;
            }

            private void NewLine()
            {
                m_line = new Line();
                m_lstLines.Add(m_line);
                m_dblEnd = 0;
                StartSegment(TabAlignment.Left, 0);
            }
        }
    }
}
