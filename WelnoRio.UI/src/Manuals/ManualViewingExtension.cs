/*
 * Produces a filled-in copy of a manual's PDF template and opens it. ProcessDocumentFields loads
 * the template bytes with PdfSharp and draws each entry's text onto its page. It then adds cover
 * text to the first page, plus header, footer and an optional inch grid to the pages between the
 * first and last, and returns the result as a stream. Each drawing helper builds a one-paragraph
 * MigraDoc document, prepares a renderer for it and renders that paragraph onto an XGraphics taken
 * from the page. Display saves the stream as a randomly named PDF in the temp folder and passes
 * that path to Process.Start.
 */
using System;
using System.Diagnostics;
using System.IO;
using MigraDoc.DocumentObjectModel;
using MigraDoc.Rendering;
using WelnoRio.Base;
using WelnoRio.Base.Manuals;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using XUnit = PdfSharp.Drawing.XUnit;

namespace WelnoRio.UI.Manuals
{
    public static class ManualViewingExtension
    {
        public static void Display(this Manual manual, String strPartNumber, DateTime dtCreated, bool bGrid = false)
        {
            // Path.GetRandomFileName gives a fresh name on each call, and its extension is swapped
            // to .pdf for the file passed to Process.Start.
            string tempFileName = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Path.GetRandomFileName(), "pdf"));

            if (manual.PdfTemplate == null)
            {
                Console.WriteLine("Pdf template DNE");
                return;
            }

            // The using disposes the stream returned by ProcessDocumentFields, which leaves it
            // open for its caller.
            using (MemoryStream ms = ProcessDocumentFields(manual, strPartNumber, dtCreated, bGrid) )
            {
                PdfDocument document = PdfReader.Open(ms);
                document.Save(tempFileName);
                try
                {
                    Process.Start(tempFileName);
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    // No viewer could be started (under Linux: no xdg-open); the user is told where
                    // the manual is instead of the window ending on the exception.
                    System.Windows.Forms.MessageBox.Show(WelnoRio.Helpers.Messages.Error(ex.Message + Environment.NewLine + tempFileName));
                }
            };
        }
        
        public static MemoryStream ProcessDocumentFields(this Manual manual, String strPartNumber, DateTime dtCreated, bool bGrid)
        {
            if (manual.PdfTemplate == null) 
            {
                throw new ArgumentNullException("Manual contains no template");
            }

            PdfDocument document = PdfReader.Open(new MemoryStream(manual.PdfTemplate));

            bool bEntriesPresent = false;
            if (manual.Entries != null)
            {
                foreach (ManualEntry entry in manual.Entries)
                {
                    // Entry pages are 1-based, so page 1 maps to Pages[0]. Entries with a page of
                    // zero or less, or past the last page, are skipped.
                    if (entry.Page > 0 && entry.Page <= document.Pages.Count)
                    {
                        AddText(manual, entry.Text, document.Pages[entry.Page - 1], entry.X, entry.Y);
                    }
                }

                // This is set whenever Entries exists, even when it is empty or every entry was
                // skipped; with a null Entries the cover, header and grid steps are skipped too.
                bEntriesPresent = true;
            }

            if (bEntriesPresent)
            {
                AddCoverPageText(manual, strPartNumber, document.Pages[0]);
                // Pages from the second to the next-to-last get a header and footer. With five
                // pages k runs from 1 to 3, printing "Page 2" to "Page 4"; documents of two pages
                // or fewer get none.
                for (int k = 1; k < document.Pages.Count - 1; ++k)
                {
                    AddPageHeaderAndFooterText(manual, strPartNumber, dtCreated, document.Pages[k], k);
                    if (bGrid)
                    {
                        AddAlignmentGrid(document.Pages[k]);
                    }

                }
            }

            MemoryStream msx = new MemoryStream();
            // Passing false keeps the stream open after saving so it can be returned; the caller
            // owns it and must dispose it.
            document.Save(msx, false);
            return msx;
        }

        public static void AddCoverPageText(this Manual manual, String strPartNumber, PdfPage page)
        {
            using (XGraphics graphics = XGraphics.FromPdfPage(page))
            {

                // Create an empty MigraDoc document
                Document doc = new Document();

                // A white 36-point title, a blank line, then the part number in 18 points. It is
                // rendered in a 6-inch-wide box whose top left corner sits half an inch in from
                // the page's top left.
                Paragraph paragraph = doc.AddSection().AddParagraph();
                paragraph.Format.Alignment = ParagraphAlignment.Left;
                paragraph.Format.Font.Name = Manual.FontName;
                paragraph.Format.Font.Size = 36;
                paragraph.Format.Font.Color = Colors.White;

                paragraph.AddText(manual.Title);
                paragraph.AddLineBreak();
                paragraph.AddLineBreak();

                Font font = new Font(Manual.FontName, 18);
                paragraph.AddFormattedText(strPartNumber, font);

                DocumentRenderer renderer = new DocumentRenderer(doc);
                // PrepareDocument lays out the MigraDoc document before RenderObject draws a
                // paragraph from it.
                renderer.PrepareDocument();

                renderer.RenderObject(graphics, XUnit.FromInch(0.5),
                    XUnit.FromInch(0.5),
                    "6in",
                    paragraph);

            }
        }

        public static void AddPageHeaderAndFooterText(this Manual manual, String strPartNumber, DateTime dtCreated, PdfPage page, int i)
        {
            using (XGraphics graphics = XGraphics.FromPdfPage(page))
            {
                // Create an empty MigraDoc document
                Document doc = new Document();

                Section section = doc.AddSection();
                Paragraph paragraph = section.AddParagraph();
                paragraph.Format.Alignment = ParagraphAlignment.Right;
                paragraph.AddFormattedText(manual.Title + Environment.NewLine + strPartNumber, new Font(Manual.FontName, 12) { Color = Colors.Gray });

                DocumentRenderer renderer = new DocumentRenderer(doc);
                renderer.PrepareDocument();

                // The header box starts 3 inches in and is 5 inches wide, so the right-aligned
                // title and part number end 8 inches from the left edge.
                renderer.RenderObject(graphics, XUnit.FromInch(3),
                    XUnit.FromInch(0.5),
                    XUnit.FromInch(5),
                    paragraph);
   
                // The footer paragraph is added to the same section and drawn with the same
                // renderer, half an inch in and 10.5 inches down.
                Paragraph paragraph2 = section.AddParagraph();
                paragraph2.Format.TabStops.ClearAll();
                paragraph2.Format.Font = new Font(Manual.FontName, 8) { Color = Colors.Gray };
                paragraph2.Format.AddTabStop(Unit.FromInch(0.5), TabAlignment.Left);
                paragraph2.Format.AddTabStop(Unit.FromInch(4), TabAlignment.Center);
                paragraph2.Format.AddTabStop(Unit.FromInch(7.5), TabAlignment.Right);

                paragraph2.AddText(string.Format("Copyright © {0}", dtCreated.Year));
                paragraph2.AddTab();
                paragraph2.AddText(string.Format("Page {0}", i + 1));
                paragraph2.AddTab();
                paragraph2.AddText(dtCreated.ToLongDateString());

                renderer.RenderObject(graphics, XUnit.FromInch(0.5),
                    XUnit.FromInch(10.5),
                    XUnit.FromInch(7.5),
                    paragraph2);

            }
        }

        public static void AddText(this Manual manual, String strData, PdfPage page, float x, float y)
        {
            using (XGraphics graphics = XGraphics.FromPdfPage(page))
            {

                // Create an empty MigraDoc document
                Document doc = new Document();

                Paragraph paragraph = doc.AddSection().AddParagraph();
                paragraph.Format.Alignment = ParagraphAlignment.Left;
                paragraph.AddFormattedText(strData, new Font(Manual.FontName, 10) { Color = Colors.Black });

                DocumentRenderer renderer = new DocumentRenderer(doc);
                renderer.PrepareDocument();

                // x and y are inches from the page's top left corner, and the text wraps within a
                // 5-inch width.
                renderer.RenderObject(graphics, 
                    XUnit.FromInch(x),
                    XUnit.FromInch(y),
                    XUnit.FromInch(5),
                    paragraph);
            }
        }

        public static void AddMaterialsAndSuppliesSection(InstructionSet set, PdfPage page)
        {
            Color colorTitleText = new Color(51, 69, 108);

            using (XGraphics graphics = XGraphics.FromPdfPage(page))
            {
                // Create an empty MigraDoc document
                Document doc = new Document();

                Paragraph paragraph = doc.AddSection().AddParagraph();

                paragraph.Format.Font = new Font(Manual.FontName, 12) { Color = Colors.Black };
                paragraph.Format.LineSpacing = 18;

                // The two tab stops put the bullet half an inch in and the material name three
                // quarters of an inch in; a null name prints as empty.
                paragraph.Format.AddTabStop(Unit.FromInch(0.5));
                paragraph.Format.AddTabStop(Unit.FromInch(0.75));
                paragraph.AddFormattedText("Materials & Supplies", new Font("Segoe UI", 24) { Color = colorTitleText });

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

                // The section starts 6 inches down the page and spans 7.5 inches.
                renderer.RenderObject(graphics, XUnit.FromInch(0.5),
                    XUnit.FromInch(6),
                    XUnit.FromInch(7.5),
                    paragraph);
            }
        }

        public static void AddAlignmentGrid(PdfPage page)
        {
            using (XGraphics graphics = XGraphics.FromPdfPage(page))
            {
                XUnit pageWidth = page.Width;
                XUnit pageHeight = page.Height;

                XColor strokeColor = XColor.FromArgb(255, 211, 211, 211);

                XPen pen = new XPen(strokeColor, 0.1);

                // Grid Lines
                for (XUnit y = 0; y < page.Height; y += XUnit.FromInch(1))
                {
                    graphics.DrawLine(pen, new XPoint(0, y), new XPoint(pageWidth, y));
                }

                for (XUnit x = 0; x < page.Width; x += XUnit.FromInch(1))
                {
                    graphics.DrawLine(pen, new XPoint(x, 0), new XPoint(x, pageHeight));
                }
            }
        }
    }
}
