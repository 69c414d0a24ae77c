/*
 * Builds a PDF report with PDFsharp, one page per analyte, and reads back the sequence it embeds.
 * The constructor chooses a font family and builds the fonts. SavePdfReportAsync runs the save on
 * a worker task and checks that the results hold one item per spectrum per analyte. For each
 * analyte it then draws a header band, an optional logo, acquisition settings, a results table, an
 * optional spectrum image and a footer. Each region takes the previous region's end position in
 * inches and returns its own, so a page is laid out top to bottom. GetSequenceXml and GetSequence
 * read the embedded XML back.
 */
using WelnoRio.Analysis.Analytes;
using WelnoRio.Base;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PS = PdfSharp;

namespace WelnoRio.Serialization.Reports
{
    public class Report
    {
        #region Properties:
        // Font Sizes
        int FontSectionHeaderSize { get { return 16; } }
        /// <summary>
        /// These fonts are built in the constructor from FontFamilyName and the size properties;
        /// any font after a failing one there stays null.
        /// </summary>
        XFont FontSectionHeader { get; set; }
        int FontTableSize { get { return 10; } }
        XFont FontTable { get; set; }
        int FontPageHeaderSize { get { return 10; } }
        XFont FontPageHeader { get; set; }
        XFont FontRegularText { get; set; }
        XFont FontSmallText { get; set; }

        /// <summary>
        /// The constructor switches this to Arial when a test font in this family cannot be
        /// created.
        /// </summary>
        string FontFamilyName = "Segoe UI";

        XColor HeaderColor { get; set; } = XColor.FromArgb(93, 124, 190); //light blue 
        XColor FooterColor { get; set; } = XColor.FromArgb(93, 124, 190); //light blue 
        public Color SpectrumColor { get; set; } = Color.FromArgb(93, 124, 190);//light blue 

        /// <summary>
        /// Each analyte's page takes this size when it is added, so it must be set before
        /// SavePdfReportAsync is called.
        /// </summary>
        public PS.PageSize PaperSize { get; set; } = PS.PageSize.Letter;
        /// <summary>
        /// Half-inch margin used for the left edge of the sections, the right edge of the table and
        /// logo, and the height of the footer bar.
        /// </summary>
        private XUnit Margin { get { return XUnit.FromInch(0.5); } }
        /// <summary>
        /// Fixed drawn height of the spectrum image; its width follows the page width instead.
        /// </summary>
        private XUnit SpectrumImageHeight = XUnit.FromInch(2.75);

        private string OutputFilename { get; set; }
        #endregion

        //Public methods to create the Report:
        private Report() { }
        /// <summary>
        /// Only stores the output path; nothing is written until a report is saved. The font
        /// resolver is installed before the first XFont below is built.
        /// </summary>
        public Report(string strFilename)
        {
            OutputFilename = strFilename;
            ReportFontResolver.Install();

            try
            {
                // Trial font: if building it throws, the family falls back to Arial for every font
                // below.
                var Test = new XFont(FontFamilyName, 12.0);
            }
            catch
            {
                FontFamilyName = "Arial";
            }

            // Errors here are only written to the console; fonts assigned before the failing line
            // keep their values and the rest stay null.
            try
            {
                //Fonts
                FontTable = new XFont(FontFamilyName, FontTableSize);
                FontSectionHeader = new XFont(FontFamilyName, FontSectionHeaderSize, XFontStyleEx.Bold);
                FontPageHeader = new XFont(FontFamilyName, FontPageHeaderSize, XFontStyleEx.Italic);
                FontRegularText = new XFont(FontFamilyName, 12.0);
                FontSmallText = new XFont(FontFamilyName, 10.0);
            }
            catch (Exception Ex)
            {
                Console.WriteLine(Ex.ToString());
            }
        }
        /// <summary>
        /// A null seq is rejected here, on the calling thread, so the caller gets the exception
        /// directly rather than through the task. Every other invalid input makes the background
        /// save return without writing a file.
        /// </summary>
        public Task SavePdfReportAsync(Sequence seq, Results re, Dictionary<string, Image> dictImgSpectrum, Image imgLogo)
        {
            if (seq == null) { throw new ArgumentNullException("seq"); }

            return Task.Run(() => { SavePdfReport(seq, re, dictImgSpectrum, imgLogo); });
        }
        /// <summary>
        /// Lays out every page first and writes the document in one save at the end, so the output
        /// file is written only once all pages have been built.
        /// </summary>
        private void SavePdfReport(Sequence seq, Results re, Dictionary<string, Image> dictImgSpectrum, Image imgLogo)
        {
            var AnalyteList = re?.GetAnalyteList();
            // When re is null, AnalyteList is null and this comparison is false, so the null check
            // below handles that case.
            if (AnalyteList?.Count == 0) { return; }

            if (seq == null || re == null) { return; }
            // Results must hold exactly one item per spectrum per analyte: for 3 spectra and 2
            // analytes, re.Items.Count must be 6, otherwise no report is written.
            if (seq.Count == 0 || re.Items.Count != (seq.Count * AnalyteList.Count)) { return; }


            // The logo is converted once through a BMP stream and drawn on every page; unlike the
            // spectrum images, the caller's logo Image is not disposed here.
            XImage xiLogo = null;
            if (imgLogo != null)
            {
                MemoryStream ms = new MemoryStream();
                imgLogo.Save(ms, ImageFormat.Bmp);
                xiLogo = XImage.FromStream(ms);
            }

            PdfDocument doc = new PdfDocument();
            doc.Info.Title = Reports_Resources.ReportTitle;
            doc.Info.Author = Environment.UserName;
            doc.Info.Creator = Reports_Resources.ReportCreator;
            doc.Info.CreationDate = DateTime.Now;
            // The whole sequence is embedded as XML under the custom /Sequence info key, which
            // GetSequenceXml reads back from a saved report.
            doc.Info.Elements.Add(new System.Collections.Generic.KeyValuePair<string, PdfItem>("/Sequence", new PdfString(seq.ToXml())));

            foreach (var strAnalyteName in AnalyteList)
            {
                PdfPage page = new PdfPage() { Size = this.PaperSize };
                doc.Pages.Add(page);

                // Each page works only from this analyte's results, so its table rows and final
                // result come from the filtered set.
                Results reSingleAnalyte = re.GetSingleAnalyteResults(strAnalyteName);
                // An analyte with no entry in the dictionary, or a null dictionary, gets a page
                // without the spectrum section.
                Image imgSpectrum = dictImgSpectrum != null && dictImgSpectrum.ContainsKey(strAnalyteName) ? dictImgSpectrum[strAnalyteName] : null;

                //convert the image if it is there
                XImage xiSpectrum = null;
                if (imgSpectrum != null)
                {
                    MemoryStream ms2 = new MemoryStream();
                    imgSpectrum.Save(ms2, ImageFormat.Bmp);
                    xiSpectrum = XImage.FromStream(ms2);
                }

                CreatePdfReportPage(page: page, seq: seq, re: reSingleAnalyte, imgSpectrum: xiSpectrum, logo: xiLogo);
                // Pages.Count right after this page is added is its 1-based number, e.g. 2 for the
                // second analyte.
                DrawFooterSection(page, doc.Pages.Count);
                // The caller's Image for this analyte is disposed once it is drawn, so the caller
                // must not use these images after the save.
                imgSpectrum?.Dispose();
            }
            try
            {
                // A failed save is written to the console and rethrown, so the returned task
                // faults.
                doc.Save(OutputFilename);
            }
            catch
            {
                Console.WriteLine("There was an error saving the report");
                throw;
            }
        }
        /// <summary>
        /// Draws the regions top to bottom. The acquisition region starts 1.5 inches down, the
        /// table 0.25 inches below it and the spectrum below the table, each start taken from the
        /// end in inches that the previous region returns.
        /// </summary>
        private void CreatePdfReportPage(PdfPage page, Sequence seq, Results re, XImage imgSpectrum = null, XImage logo = null)
        {
            DrawHeaderSection(page, seq);
            DrawLogoSection(page, logo);


            //Start of acquisition region
            float AcquisitionRegionStartY = 1.5F;//in inches        
            float AcquisitionRegionEndY = DrawAcquisitionSettingsRegion(page, seq, re, AcquisitionRegionStartY);
            float TableStartY = AcquisitionRegionEndY + 0.25F;

            float TableRegionEndY = DrawTableRegion(page, seq, re, TableStartY);
            DrawSpectralImageSection(page, imgSpectrum, TableRegionEndY);
        }

        /// <summary>
        /// Fills a full-width band 1.125 inches tall with HeaderColor. On it, the first spectrum's
        /// timestamp and, when present, the cartridge number are written in white, right-aligned so
        /// both end 8 inches from the left edge.
        /// </summary>
        private void DrawHeaderSection(PdfPage page, Sequence seq)
        {
            // Get an XGraphics object for drawing
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                //get info from spectral data
                var sd = seq.m_spectraData.First();


                XRect Theader = new XRect(
                XUnit.FromInch(0).Point,//left
                XUnit.FromInch(0.0).Point,//top
                page.Width.Point,//widh
                XUnit.FromInch(1.125).Point
                );
                gfx.DrawRectangle(new XSolidBrush(HeaderColor), Theader);

                //Header - timestamp
                var gfx_textFormatter = new XTextFormatter(gfx) { Alignment = XParagraphAlignment.Right };
                // The timestamp sits at 0.7 inches, below the cartridge number at 0.5 inches.
                XRect HeaderTextRect = new XRect(
                XUnit.FromInch(1).Point,//left
                XUnit.FromInch(0.7).Point,//top
                XUnit.FromInch(7).Point,//widh
                XUnit.FromInch(0.25).Point//height
                );
                gfx_textFormatter.DrawString(sd.m_dtTimestamp.ToString(), FontPageHeader, XBrushes.White, HeaderTextRect);


                //Header - Lot Number
                HeaderTextRect = new XRect(
                    XUnit.FromInch(1).Point,//left
                    XUnit.FromInch(0.5).Point,//top
                    XUnit.FromInch(7).Point,//widh
                    XUnit.FromInch(0.25).Point//height
                    );
                if (seq.m_strCartridgeNum != null)
                {
                    gfx_textFormatter.DrawString(seq.m_strCartridgeNum, FontPageHeader, XBrushes.White, HeaderTextRect);
                }
            }
        }
        private float DrawNotesSection(PdfPage page, Sequence seq, float y_region_end)
        {
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                float NotesTextStartY = 2.0f;//in inches
                float NotesTextEndY = y_region_end - NotesTextStartY;
                float NotesTextStartX = 4.5f;//in inches
                float NotesTextWidth = 3.5f;

                if (NotesTextEndY > 0)
                {
                    gfx.DrawString(Reports_Resources.Notes, FontRegularText, XBrushes.Black,
                        NotesTextStartX,
                        XUnit.FromInch(NotesTextStartY - 0.25f).Point);

                    XRect NotesRect = new XRect(
                    XUnit.FromInch(NotesTextStartX).Point,//left
                    XUnit.FromInch(NotesTextStartY).Point,//top
                    XUnit.FromInch(NotesTextWidth).Point,//widh
                    XUnit.FromInch(NotesTextEndY).Point//height
                    );
                    var textFormatter = new XTextFormatter(gfx)
                    {
                        Alignment = XParagraphAlignment.Left
                    };
                    textFormatter.DrawString(seq.m_strNotes ?? "",
                        FontSmallText, XBrushes.Black, NotesRect);
                }
            }
            return y_region_end;
        }
        /// <summary>
        /// Draws nothing, not even the heading, when there is no image. Otherwise the heading goes
        /// 0.5 inches below the table's end and the image 0.25 inches below that, sized to the page
        /// width less both margins and to SpectrumImageHeight. Example: a table ending at 6.875
        /// inches puts the heading at 7.375 and the image from 7.625 to 10.375 inches, above the
        /// footer bar that starts at 10.5 inches on an 11-inch Letter page.
        /// </summary>
        private void DrawSpectralImageSection(PdfPage page, XImage imgSpectrum, float y_end_table_region)
        {
            if (imgSpectrum == null) return;

            // Get an XGraphics object for drawing
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {

                //Spectra Section

                double YSpectrum = XUnit.FromInch(y_end_table_region + 0.5F).Point;
                double SpectrumImageWidth = (page.Width.Point - (Margin.Point * 2));
                double XSpectrum = Margin.Point + XUnit.FromInch(0.125).Point;
                double YImage = YSpectrum + XUnit.FromInch(0.25).Point;

                gfx.DrawString(Reports_Resources.Spectra, FontSectionHeader,
                    XBrushes.Black, Margin.Point, YSpectrum);

                gfx.DrawImage(imgSpectrum, XSpectrum, YImage,
                SpectrumImageWidth,//width
                SpectrumImageHeight.Point);
            }
        }

        private float DrawAcquisitionSettingsRegion(PdfPage page, Sequence seq, Results re, float StartY)
        {
            XUnit StartYPoints = XUnit.FromInch(StartY);
            XUnit StartX = Margin;
            XUnit TextX = Margin + XUnit.FromInch(0.125);
            var spectra = seq.m_spectraData.Count;

            var analyte = re.Items.First().analyte;

            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                var sd = seq.m_spectraData.First();

                gfx.DrawString(Reports_Resources.DataAquisitionSettings, FontSectionHeader,
                    XBrushes.Black, StartX.Point, StartYPoints.Point);
                StartYPoints += XUnit.FromInch(0.375);

                StartYPoints = DrawSingleAcquisitionRegionLine(gfx, Reports_Resources.Analyte, analyte.Name, TextX, StartYPoints);
                StartYPoints = DrawSingleAcquisitionRegionLine(gfx, Reports_Resources.LaserPower, sd.m_nPower.ToString(), TextX, StartYPoints);
                StartYPoints = DrawSingleAcquisitionRegionLine(gfx, Reports_Resources.IntegrationTime, sd.m_nIntegrationTime.ToString(), TextX, StartYPoints);
                StartYPoints = DrawSingleAcquisitionRegionLine(gfx, Reports_Resources.SpectralCount, spectra.ToString(), TextX, StartYPoints);
                StartYPoints = DrawSingleAcquisitionRegionLine(gfx, Reports_Resources.Instrument, seq.m_strSerialNumber ?? string.Empty, TextX, StartYPoints);
                StartYPoints = DrawSingleAcquisitionRegionLine(gfx, Reports_Resources.SoftwareVersion, "ORC " + (seq.m_strOrcRev ?? string.Empty), TextX, StartYPoints);
                StartYPoints = DrawSingleAcquisitionRegionLine(gfx, Reports_Resources.AnalyteVersion, analyte?.Version ?? string.Empty, TextX, StartYPoints);
            }
            return (float)StartYPoints.Inch;
        }
        /// <summary>
        /// Draws the label at x and the value 1.5 inches to its right on the same baseline, and
        /// returns y moved down one 0.25-inch line so that calls can be chained.
        /// </summary>
        private XUnit DrawSingleAcquisitionRegionLine(XGraphics g, string Header, string Text,
            XUnit x, XUnit y)
        {

            g.DrawString(Header, FontRegularText, XBrushes.Black, x.Point, y.Point);
            g.DrawString(Text, FontSmallText, XBrushes.Black, (x + XUnit.FromInch(1.5)).Point, y.Point);
            y += XUnit.FromInch(0.25);
            return y;
        }

        /// <summary>
        /// Draws a heading, up to MaxTableRows rows of analyte name, scaled value and any error,
        /// and a bold final result row, all inside gray grid lines. Returns the y in inches at
        /// which the final result row is placed; the table's bottom border lies 0.125 inches below
        /// it.
        /// </summary>
        private float DrawTableRegion(PdfPage page, Sequence seq, Results re, float y = 3.75F)
        {
            var spectra = seq.m_spectraData.Count;
            XUnit StartYPoints = XUnit.FromInch(y);
            XUnit StartX = Margin;

            // Get an XGraphics object for drawing
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                gfx.DrawString(Reports_Resources.SampleResults, FontSectionHeader,
                    XBrushes.Black, StartX.Point, StartYPoints.Point);

                // TableRowHeight serves only as the 1-inch width of the value column (ColumnThreeX
                // minus ColumnTwoX); the rows themselves advance by TableRowTextOffset, 0.25
                // inches.
                XUnit TableRowHeight = XUnit.FromInch(1.0F);
                XUnit TableRowTextOffset = XUnit.FromInch(0.25);
                // Each row's text box spans from this many inches above the row's gray line to
                // 0.03125 inches below it, since the box is 0.25 inches tall.
                float TablRowTextOffsetF = 0.21875f;
                StartX += XUnit.FromInch(0.125);

                var analyte = re.Items.First().analyte;
                var AnalyteNameTextSize = gfx.MeasureString(re.Items[0].analyte.Name, FontTable);
                // The column boundary depends on the first item's analyte name measured in
                // FontTable plus 0.5 inches, so a longer name widens the name column for every
                // row.
                XUnit ColumnTwoX = StartX + XUnit.FromPoint(AnalyteNameTextSize.Width) + XUnit.FromInch(0.5);
                XUnit ColumnThreeX = ColumnTwoX + TableRowHeight;
                XUnit TableEndX = page.Width - Margin;

                StartYPoints += XUnit.FromInch(0.5);

                // Top border of the table, 0.25 inches below the heading and 0.25 inches above the
                // first row's line.
                XUnit EndOfTableRowsY = StartYPoints - TableRowTextOffset;
                int MaxTableRows = 10;
                // Rows are capped at 10: with 4 spectra only 4 rows are drawn, and with 25 only
                // the first 10 items are listed.
                int NumTableRows = MaxTableRows;
                if (spectra < MaxTableRows)
                {
                    NumTableRows = spectra;
                }
                XPen GrayPen = new XPen(XColors.Gray, 0);
                // Example: starting at y = 3.875 with 10 rows, the row lines fall at 4.375, 4.625
                // and so on up to 6.625, and the loop ends with StartYPoints at 6.875, where the
                // final result row goes.
                for (int i = 0; i < NumTableRows; i++)
                {
                    var anl = re.Items[i].analyte;
                    // The user factor is applied to the analyte object's own ScalingFactor for its
                    // row and taken off again after the row is drawn.
                    var OriginalScalingFactor = anl.ScalingFactor;
                    anl.ScalingFactor *= re.UserScalingFactor;

                    var error = re.Items[i].error;

                    DrawTableRow(gfx, StartX, StartYPoints, ColumnTwoX, ColumnThreeX, TableEndX, TableRowTextOffset, TablRowTextOffsetF, anl, error);
                    // Restores the factor so that the Analyte object is left as it was; if the
                    // same object backs more than one row, this also keeps the factor from
                    // compounding.
                    anl.ScalingFactor = OriginalScalingFactor;
                    gfx.DrawLine(GrayPen, StartX.Point, StartYPoints.Point, TableEndX.Point, StartYPoints.Point);
                    StartYPoints += TableRowTextOffset;

                } //foreach row

                float FinalResultTextOffsetF = 0.15625f;
                // Bold copy of the table font for the final result row; DrawStringScaleFont drops
                // the bold style if it has to shrink the text.
                XFont xf1 = new XFont(FontTable.Name2, FontTable.Size, XFontStyleEx.Bold);
                XRect xra1 = new XRect(StartX.Point + XUnit.FromInch(0.0625).Point, (StartYPoints.Point - XUnit.FromInch(FinalResultTextOffsetF).Point),
                    ColumnTwoX.Point - StartX.Point - XUnit.FromInch(0.125).Point, XUnit.FromInch(TableRowTextOffset.Inch + 0.0625).Point);
                gfx.DrawStringScaleFont(Reports_Resources.FinalResult, xra1, xf1, XParagraphAlignment.Left);
                XRect xra2 = new XRect(ColumnTwoX.Point, (StartYPoints.Point - XUnit.FromInch(FinalResultTextOffsetF).Point),
                    ColumnThreeX.Point - ColumnTwoX.Point, XUnit.FromInch(TableRowTextOffset.Inch + 0.0625).Point);

                // The Results object formats the value with the first item's units and name, and
                // the units are appended after a space.
                gfx.DrawStringScaleFont(re.ToString(analyte.Units, analyte.Name) + " " + analyte.Units, xra2, xf1, XParagraphAlignment.Center);


                var FinalResultByHeight = StartYPoints + XUnit.FromInch(0.125);

                // Draw the border of the table
                gfx.DrawLine(GrayPen, StartX.Point, EndOfTableRowsY.Point, TableEndX.Point, EndOfTableRowsY.Point);
                gfx.DrawLine(GrayPen, StartX.Point, FinalResultByHeight.Point, TableEndX.Point, FinalResultByHeight.Point);
                // Vertical lines run from the top border to 0.125 inches below the final result
                // line, at the table's left edge, at both column boundaries and at the right
                // margin.
                gfx.DrawLine(GrayPen, StartX.Point, EndOfTableRowsY.Point, StartX.Point, FinalResultByHeight.Point);
                gfx.DrawLine(GrayPen, ColumnTwoX.Point, EndOfTableRowsY.Point, ColumnTwoX.Point, FinalResultByHeight.Point);
                gfx.DrawLine(GrayPen, ColumnThreeX.Point, EndOfTableRowsY.Point, ColumnThreeX.Point, FinalResultByHeight.Point);
                gfx.DrawLine(GrayPen, TableEndX.Point, EndOfTableRowsY.Point, TableEndX.Point, FinalResultByHeight.Point);
            }
            return (float)StartYPoints.Inch;
        }
        /// <summary>
        /// Draws the analyte name left-aligned in the first column, its value formatted with "R"
        /// centered in the second, and any error text in the third with 1/16-inch padding on each
        /// side. DrawStringScaleFont shrinks or cuts each text to fit. Any exception is written to
        /// the console and the rest of that row is skipped, while the table goes on with the next
        /// row.
        /// </summary>
        private void DrawTableRow(XGraphics g, XUnit x_table, XUnit y_table,
            XUnit x_table_col1, XUnit x_table_col2, XUnit x_table_end, XUnit RowHeight,
            float row_text_offset, Analyte an, string error)
        {

            try
            {
                XRect rct1 = new XRect(x_table.Point + XUnit.FromInch(0.0625).Point,
                    y_table.Point - XUnit.FromInch(row_text_offset).Point,
                    x_table_col1.Point - x_table.Point,
                    RowHeight.Point);

                g.DrawStringScaleFont(an.Name, rct1, FontTable, XParagraphAlignment.Left);

                XRect rct2 = new XRect(x_table_col1.Point, y_table.Point - XUnit.FromInch(row_text_offset).Point,
                    x_table_col2.Point - x_table_col1.Point,
                    RowHeight.Point);

                g.DrawStringScaleFont(an.ToString("R", true), rct2, FontTable, XParagraphAlignment.Center);

                //draw the error if it is there
                if (!string.IsNullOrEmpty(error))
                {
                    var len = x_table_end - x_table_col2 - XUnit.FromInch(0.125);

                    XRect errRect = new XRect(x_table_col2.Point + XUnit.FromInch(0.0625).Point,
                        y_table.Point - XUnit.FromInch(row_text_offset).Point,
                        len.Point,
                        RowHeight.Point);

                    g.DrawStringScaleFont(error, errRect, FontTable, XParagraphAlignment.Left);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Draws the logo 1.25 inches from the top and 0.75 inches tall, keeping its pixel aspect
        /// ratio and aligning its right edge with the right margin. Example: a 400×100 pixel logo
        /// is 54 points tall and 216 points wide, so on a 612-point Letter page its left edge falls
        /// at 612 - 36 - 216 = 360 points.
        /// </summary>
        private void DrawLogoSection(PdfPage page, XImage image = null)
        {
            if (image == null) return;

            using (XGraphics g = XGraphics.FromPdfPage(page))
            {
                using (var ms = new System.IO.MemoryStream())
                {
                    var ratio = (double)image.PixelWidth / image.PixelHeight;
                    var height = XUnit.FromInch(0.75).Point;
                    var top = XUnit.FromInch(1.25).Point;
                    var width = ratio * height;
                    var right = page.Width.Point - Margin.Point - width;
                    g.DrawImage(image, right, top, width, height);
                }
            }
        }
        /// <summary>
        /// Fills the bottom margin, 0.5 inches tall, with FooterColor and centers "Page n" in white
        /// in a 0.25-inch box whose top is 0.375 inches above the bottom of the page.
        /// </summary>
        private void DrawFooterSection(PdfPage page, int PageNumber)
        {
            using (XGraphics g = XGraphics.FromPdfPage(page))
            {
                XRect footerRectangle = new XRect(XUnit.FromInch(0).Point, page.Height.Point - Margin.Point,
                   page.Width.Point, Margin.Point);
                g.DrawRectangle(new XSolidBrush(FooterColor), footerRectangle);

                XTextFormatter tf = new XTextFormatter(g);
                tf.Alignment = XParagraphAlignment.Center;
                XRect rect = new XRect(XUnit.FromInch(0).Point,
                    page.Height.Point - (Margin / 2 + XUnit.FromInch(0.125)).Point,
                    page.Width.Point, Margin.Point / 2);
                tf.DrawString(string.Format("Page {0}", PageNumber), FontPageHeader, XBrushes.White, rect);
            }
        }

        //functions that can safely be called even for reports that do not have a sequence
        public static string GetSequenceXml(string filename)
        {
            // Returns an empty string when the file has no /Sequence info entry or the entry is
            // not a PDF string.
            string SeqXmlString = string.Empty;

            // The cast selects the Open overload that takes reader options; the document is
            // disposed after the string has been copied out.
            using (PdfDocument doc = PdfReader.Open(filename, (PdfReaderOptions)null))
            {
                if (doc.Info.Elements.ContainsKey("/Sequence"))
                {
                    var SeqElement = doc.Info.Elements["/Sequence"] as PdfString;
                    if (SeqElement != null)
                    {
                        SeqXmlString = SeqElement.Value;
                    }
                }
            }
            return SeqXmlString;
        }
        public static Sequence GetSequence(string filename)
        {
            string SeqXmlString = GetSequenceXml(filename);
            // A file without an embedded sequence passes an empty string on to Sequence.FromXml.
            return Sequence.FromXml(SeqXmlString);
        }
    }
}
