/*
 * Overlays text onto a stored PDF template and opens the result in an external viewer. Display
 * resolves a part number and creation date, then ProcessDocumentFields loads the manual's template
 * bytes with PdfSharp, stamps each positioned entry, writes cover text on the first page and
 * header and footer text on the pages between the first and last. Each drawing helper opens its
 * own XGraphics on one page, builds a throwaway MigraDoc paragraph and renders it at fixed inch
 * positions. AddMaterialsAndSuppliesSection is not called by the other methods here and takes its
 * page and font from its caller.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

using WelnoRio.Analysis.Analytes;
using WelnoRio.Base;
using WelnoRio.Base.Manuals;

using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.Rendering;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Drawing;

using Font = MigraDoc.DocumentObjectModel.Font;

namespace WelnoRio.UI.Manuals
{
    /// <summary>
    /// Wraps one Manual; every stamping method reads its template, entries, title or font name from
    /// that instance.
    /// </summary>
    public class ManualViewing
    {
        #region Accessors

        Manual CurrentManual { get; set; }

        #endregion

        public ManualViewing(Manual manual)
        {
            CurrentManual = manual;
        }

        #region Pdf Generation

        /// <summary>
        /// The analyte's Date must match "yyyy-MM-dd" exactly, or ParseExact throws FormatException
        /// before any PDF work starts.
        /// </summary>
        public void Display(Analyte an, bool bGrid = false)
        {
            Display(an.PartNumber, DateTime.ParseExact(an.Date, "yyyy-MM-dd", new CultureInfo("en-US", true)), bGrid);
        }

        public void Display(string strPartNumber, DateTime dtCreated, bool bGrid = false)
        {
            // The random file name gets a .pdf extension so Process.Start opens it with whatever
            // application is associated with PDFs.
            string strTempFile = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Path.GetRandomFileName(), "pdf"));

            // Without a template the method only logs to the console and returns, so no file is
            // written or opened.
            if (CurrentManual.PdfTemplate == null)
            {
                Console.WriteLine("Pdf template DNE");
                return;
            }

            using (MemoryStream ReportStream = ProcessDocumentFields(strPartNumber, dtCreated, bGrid))
            {
                // The stamped bytes are read back into a PdfDocument just so they can be saved to
                // the temp path.
                PdfDocument doc = PdfReader.Open(ReportStream);
                doc.Save(strTempFile);
                Process.Start(strTempFile);
            }
        }

        /// <summary>
        /// Returns a new MemoryStream that the caller owns and must dispose; it holds the whole
        /// stamped PDF.
        /// </summary>
        public MemoryStream ProcessDocumentFields(string strPartNumber, DateTime dtCreated, bool bGrid)
        {
            // load the pdf template into the PdfSharp library
            if (CurrentManual.PdfTemplate == null)
            {
                throw new ArgumentNullException("Manual contains no template");
            }

            // The template bytes are wrapped in a fresh stream, so the manual's stored array is
            // only read here.
            PdfDocument document = PdfReader.Open(new MemoryStream(CurrentManual.PdfTemplate));
            bool bProcessed = false;

            if (CurrentManual.Entries != null)
            {
                foreach (ManualEntry entry in CurrentManual.Entries)
                {
                    // Entry pages are one-based, so an entry is kept only for pages 1 through
                    // Count; entries aimed past the end or at zero or below are skipped silently.
                    if (entry.Page > 0 && entry.Page <= document.Pages.Count)
                    {
                        AddManualEntry(document, entry);
                    }
                }

                // Cover, header and footer text is added only when Entries is non-null, even if
                // the list is empty; a null list returns the bare template.
                bProcessed = true;
            }

            // add header and footer text
            if (bProcessed)
            {
                AddCoverPageText(CurrentManual, strPartNumber, document.Pages[0]);

                // The loop starts after the cover page and stops before the last page. For a
                // five-page template, indexes 1, 2 and 3 are stamped and show "Page 2" to "Page
                // 4".
                for (int i = 1; i < document.Pages.Count - 1; i++)
                {
                    AddPageHeaderAndFooterText(CurrentManual, strPartNumber, dtCreated, document.Pages[i], i);
                    if (bGrid)
                    {
                        AddAlignmentGrid(document.Pages[i]);
                    }
                }
            }

            MemoryStream stream = new MemoryStream();
            // Passing false leaves the stream open so it can be returned.
            document.Save(stream, false);
            return stream;
        }

        /// <summary>
        /// Draws the manual title in 36pt white, two line breaks, then the part number in 18pt, in
        /// a 6-inch-wide block half an inch from the top-left corner.
        /// </summary>
        public void AddCoverPageText(Manual manual, string strPartNumber, PdfPage page)
        {
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                Document doc = new Document();
                MigraDoc.DocumentObjectModel.Paragraph paragraph = doc.AddSection().AddParagraph();
                Font titleFont = new Font(manual.GetValidFontName(), 36) { Color = Colors.White };
                ParagraphFormat format = new ParagraphFormat()
                {
                    Alignment = ParagraphAlignment.Left,
                    Font = titleFont
                };

                paragraph.Format = format;
                paragraph.AddText(manual.Title);
                paragraph.AddLineBreak();
                paragraph.AddLineBreak();
                paragraph.AddFormattedText(strPartNumber, new Font(manual.GetValidFontName(), 18));

                DocumentRenderer renderer = new DocumentRenderer(doc);
                // PrepareDocument must run before RenderObject, or the renderer has no formatted
                // layout to draw from.
                renderer.PrepareDocument();
                renderer.RenderObject(gfx, XUnit.FromInch(0.5), XUnit.FromInch(0.5), "6in", paragraph);
            }
        }

        /// <summary>
        /// Parameter i is the zero-based page index; the footer prints i + 1, so the cover counts
        /// as page 1.
        /// </summary>
        public void AddPageHeaderAndFooterText(Manual manual, string strPartNumber, DateTime dtCreated, PdfPage page, int i)
        {
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                string strFontName = manual.GetValidFontName();

                Document doc = new Document();
                MigraDoc.DocumentObjectModel.Section section = doc.AddSection();

                // Page header
                MigraDoc.DocumentObjectModel.Paragraph paragraph = section.AddParagraph();
                paragraph.Format.Alignment = ParagraphAlignment.Right;
                paragraph.AddFormattedText(manual.Title + Environment.NewLine + strPartNumber, new Font(strFontName, 12) { Color = Colors.Gray });

                DocumentRenderer HeaderRenderer = new DocumentRenderer(doc);
                HeaderRenderer.PrepareDocument();
                // The header box starts at 3 inches and is 5 inches wide, so the right-aligned
                // title and part number end 8 inches from the left edge.
                HeaderRenderer.RenderObject(gfx, XUnit.FromInch(3), XUnit.FromInch(0.5), XUnit.FromInch(5), paragraph);

                // Page footer
                MigraDoc.DocumentObjectModel.Paragraph footer = section.AddParagraph();
                footer.Format.TabStops.ClearAll();
                footer.Format.Font = new Font(strFontName, 8) { Color = Colors.Gray };
                footer.Format.AddTabStop(Unit.FromInch(0.5), TabAlignment.Left);
                footer.Format.AddTabStop(Unit.FromInch(4), TabAlignment.Center);
                footer.Format.AddTabStop(Unit.FromInch(7.5), TabAlignment.Right);

                // Left aligned footer text
                footer.AddText(string.Format("Copyright © {0}", dtCreated.Year));
                footer.AddTab();

                //center tab aligned footer
                footer.AddText(string.Format("Page {0}", i + 1));
                footer.AddTab();

                // Right aligned footer text
                footer.AddText(dtCreated.ToShortDateString());

                // The footer reuses the header's renderer and is drawn 10.5 inches down in a
                // 7.5-inch-wide block.
                HeaderRenderer.RenderObject(gfx, XUnit.FromInch(0.5), XUnit.FromInch(10.5), XUnit.FromInch(7.5), footer);
            }
        }

        /// <summary>
        /// Converts the entry's one-based page to an index and fills a missing font with the
        /// manual's font and a missing alignment with "LEFT".
        /// </summary>
        public void AddManualEntry(PdfDocument document, ManualEntry entry)
        {
            AddText(entry.Text, 
                document.Pages[entry.Page - 1], 
                entry.X, 
                entry.Y, 
                entry.Font ?? CurrentManual.GetValidFontName(), 
                entry.Size, 
                entry.Alignment ?? "LEFT"
                );
        }

        /// <summary>
        /// Coordinates are in inches and converted to points, so x = 1.5 draws 108 points from the
        /// left edge.
        /// </summary>
        public void AddText(string strData, PdfPage page, float x, float y, string fontName, int fontSize, string alignment)
        {
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                ParagraphAlignment paragraphalignment = ParagraphAlignment.Left;
                // Alignment matching ignores case; any value other than "RIGHT" or "CENTER" stays
                // left-aligned.
                if (alignment.ToUpper() == "RIGHT")
                {
                    paragraphalignment = ParagraphAlignment.Right;
                }
                if (alignment.ToUpper() == "CENTER")
                {
                    paragraphalignment = ParagraphAlignment.Center;
                }

                // A size of zero or less falls back to 10pt.
                int size = fontSize <= 0 ? 10 : fontSize;
                Font font = new Font(fontName, size) { Color = Colors.Black };

                // The render box is made as wide as the text measured on one line in the same font
                // and size.
                double width = gfx.MeasureString(strData, new XFont(fontName, size)).Width;

                Document doc = new Document();
                MigraDoc.DocumentObjectModel.Paragraph paragraph = doc.AddSection().AddParagraph();
                paragraph.Format.Alignment = paragraphalignment;
                paragraph.AddFormattedText(strData, font);

                DocumentRenderer renderer = new DocumentRenderer(doc);
                renderer.PrepareDocument();
                renderer.RenderObject(gfx, XUnit.FromInch(x).Point, XUnit.FromInch(y).Point, width, paragraph);
            }
        }

        /// <summary>
        /// Draws a 20pt heading, then one line per material with a bullet at the 0.5-inch tab and
        /// the name at 0.75 inches; a null name prints as an empty line, and the block starts 6
        /// inches down the page.
        /// </summary>
        public void AddMaterialsAndSuppliesSection(InstructionSet set, PdfPage page, string fontName)
        {
            Color heading = new Color(51, 69, 108);
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                Document doc = new Document();
                MigraDoc.DocumentObjectModel.Paragraph paragraph = doc.AddSection().AddParagraph();
                paragraph.Format.Font = new Font(fontName, 12) { Color = Colors.Black };
                // Fixed 18-point spacing keeps each bullet line the same height whatever the font.
                paragraph.Format.LineSpacing = 18;
                paragraph.Format.AddTabStop(Unit.FromInch(0.5));
                paragraph.Format.AddTabStop(Unit.FromInch(0.75));

                paragraph.AddFormattedText("Materials & Supplies", new Font(fontName, 20) { Color = heading });

                foreach (Material material in set.Materials)
                {
                    paragraph.AddLineBreak();
                    paragraph.AddTab();
                    paragraph.AddText("•");
                    paragraph.AddTab();
                    paragraph.AddText(material.Name ?? "");
                }

                DocumentRenderer renderer = new DocumentRenderer(doc);
                renderer.PrepareDocument();
                renderer.RenderObject(gfx, XUnit.FromInch(0.5), XUnit.FromInch(6), XUnit.FromInch(7.5), paragraph);
            }
        }

        /// <summary>
        /// Draws horizontal then vertical lines every half inch across the whole page; whole-inch
        /// lines use the darker solid pen and half-inch lines the lighter dashed one.
        /// </summary>
        public void AddAlignmentGrid(PdfPage page)
        {
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                XPen penBlue = new XPen(XColor.FromArgb(255, 179, 179, 179), 0.2);
                XPen penLightGray = new XPen(XColor.FromArgb(255, 224, 224, 224), 0.1) { DashStyle = XDashStyle.Dash };

                double dMaxWidth = page.Width.Inch;
                double dMaxHeight = page.Height.Inch;

                for (double x = 0; x < dMaxHeight; x += 0.5)
                {
                    // Steps of 0.5 are exact in binary, so the Round comparison reliably separates
                    // whole inches. On an 8.5 by 11 inch page this gives 22 horizontal and 17
                    // vertical lines.
                    XPen pen = x == System.Math.Round(x) ? penBlue : penLightGray;
                    gfx.DrawLine(pen, new XPoint(XUnit.FromInch(0).Point, XUnit.FromInch(x).Point), new XPoint(XUnit.FromInch(dMaxWidth).Point, XUnit.FromInch(x).Point));
                }

                for (double x = 0; x < dMaxWidth; x += 0.5)
                {
                    XPen pen = x == System.Math.Round(x) ? penBlue : penLightGray;
                    gfx.DrawLine(pen, new XPoint(XUnit.FromInch(x).Point, XUnit.FromInch(0).Point), new XPoint(XUnit.FromInch(x).Point, XUnit.FromInch(dMaxHeight).Point));
                }
            }
        }

        #endregion
    }
}
