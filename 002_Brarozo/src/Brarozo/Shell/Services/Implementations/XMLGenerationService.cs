/*
 * Builds a Word (.docx) report from a DocumentViewModel and writes it to the export destination
 * path. Export creates the package, adds the main part and a one-level decimal numbering
 * definition, then GenerateDocument fills the body: a title, a subtitle, a bordered summary table
 * (description, screen list with per-screen action lists, optional environment details),
 * per-screen content, and finally section properties with optional header and footer parts and a
 * landscape page. The nested ApplicationConstants class turns sizes into Open XML units, and
 * Converter builds the paragraphs, runs, cells, links and images the generators put together.
 * Numbered paragraphs anywhere in the document all refer to the single numbering instance that
 * GenerateMainDocumentPartContent creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Wordprocessing;
using Brarozo.Shell.Services.Export;
using Brarozo.Shell.ViewModels;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using System.IO;
using System.Drawing.Imaging;
using System.Windows;

namespace Brarozo.Shell.Services.Implementations
{
    partial class XMLGenerationService : ExportResult
    {
        /// <summary>
        /// Layout sizes, font, style id and colour values shared by every generator below,
        /// converted to Open XML units once when the class is first used.
        /// </summary>
        static class ApplicationConstants
        {
            /// <summary>
            /// Units that GetMeasurement knows how to scale; any other value falls through to the
            /// default branch unchanged.
            /// </summary>
            public enum MEASUREMENT {PIXEL, POINTS, TWIP, DXA, PERCENT, EMU};
            /// <summary>
            /// Scales a value by a fixed factor per unit and truncates it to uint through the cast,
            /// so 2.5 PIXEL gives 5 and 0.99 TWIP gives 19. PIXEL doubles the value, giving the
            /// half-points that Open XML font sizes use. POINTS, TWIP and DXA all multiply by 20,
            /// PERCENT by 50 and EMU by 12700.
            /// </summary>
            public static UInt32Value GetMeasurement(MEASUREMENT MeasurementUnit, double value)
            {
                switch (MeasurementUnit)
                {
                    // Font sizes in Open XML are in half-points, so 10 becomes 20, which Word
                    // shows as a 10 pt font.
                    case MEASUREMENT.PIXEL:
                        return (UInt32Value)(uint)(value * 2);
                    // Twentieths of a point, e.g. 792 points becomes 15840 twips.
                    case MEASUREMENT.POINTS:
                        return (UInt32Value)(uint)(value * 20);
                    case MEASUREMENT.TWIP:
                        return (UInt32Value)(uint)(value * 20);
                    case MEASUREMENT.DXA:
                        return (UInt32Value)(uint)(value * 20);
                    // Open XML "pct" widths are in fiftieths of a percent, so 100 becomes 5000
                    // (full width) and 20 becomes 1000.
                    case MEASUREMENT.PERCENT:
                        return (UInt32Value)(uint)(value * 50);
                    // 12700 EMUs per point; a 400-unit width becomes 5,080,000 EMU.
                    case MEASUREMENT.EMU:
                        return (UInt32Value)(uint)(value * 12700);
                    // Unknown units are cast unchanged, e.g. 7.9 becomes 7.
                    default:
                        return (UInt32Value)(uint)value;
                }
            }

            /// <summary>
            /// 20 half-points, the default run size that Converter.Run and the footer page number
            /// use.
            /// </summary>
            public static readonly uint FontSize = (uint)GetMeasurement(MEASUREMENT.PIXEL, 10);
            /// <summary>
            /// 100 dxa of inner margin on each side of a summary-table cell, passed to
            /// TableGridBorders by GenerateHeader.
            /// </summary>
            public static readonly uint TableCellMargin = (uint)GetMeasurement(MEASUREMENT.TWIP, 5);
            /// <summary>
            /// 5000 fiftieths of a percent, so tables span the full text width between page
            /// margins.
            /// </summary>
            public static readonly uint PercentageWidth = (uint)GetMeasurement(MEASUREMENT.PERCENT, 100);
            public static readonly uint FooterSpacing = (uint)GetMeasurement(MEASUREMENT.TWIP, 2);
            public static readonly uint NoMargins = (uint)GetMeasurement(MEASUREMENT.TWIP, 0);
            /// <summary>
            /// 15840 by 12240 twips, an 11 by 8.5 inch page; width is the larger value because
            /// GetSectionProperties marks the page as landscape.
            /// </summary>
            public static readonly uint PageWidth = (uint)GetMeasurement(MEASUREMENT.POINTS, 792);
            public static readonly uint PageHeight = (uint)GetMeasurement(MEASUREMENT.POINTS, 612);
            /// <summary>
            /// 28 half-points (14 pt) for the report title line.
            /// </summary>
            public static readonly uint FontSizeLarge = (uint)GetMeasurement(MEASUREMENT.PIXEL, 14);
            /// <summary>
            /// 800 twips of space after the title paragraph; SubtitleSpacing below gives 120 after
            /// the subtitle.
            /// </summary>
            public static readonly uint BodySpacing = (uint)GetMeasurement(MEASUREMENT.TWIP, 40);
            public static readonly uint HeaderLeftColumnWidth = (uint)GetMeasurement(MEASUREMENT.PERCENT, 50);
            public static readonly uint HeaderRightColumnWidth = (uint)GetMeasurement(MEASUREMENT.PERCENT, 50);
            /// <summary>
            /// 22 half-points (11 pt) for the subtitle.
            /// </summary>
            public static readonly uint SubtitleFontSize = (uint)GetMeasurement(MEASUREMENT.PIXEL, 11);
            public static readonly uint SubtitleSpacing = (uint)GetMeasurement(MEASUREMENT.TWIP, 6);
            public static readonly uint ParagraphSpacing = (uint)GetMeasurement(MEASUREMENT.TWIP, 2);
            /// <summary>
            /// 300 twips of left indent for the numbering level that
            /// GenerateMainDocumentPartContent defines.
            /// </summary>
            public static readonly uint SectionIndentation = (uint)GetMeasurement(MEASUREMENT.TWIP, 15);
            /// <summary>
            /// 720 twips (half an inch) of left indent for alert lines under actions in the screens
            /// cell.
            /// </summary>
            public static readonly uint AnnotationAlertIndentation = (uint)GetMeasurement(MEASUREMENT.TWIP, 36);
            /// <summary>
            /// The label and value columns of the summary table get 1000 and 4000 pct, i.e. 20% and
            /// 80% of the table width.
            /// </summary>
            public static readonly uint HeaderLabelColumnWidth = (uint)GetMeasurement(MEASUREMENT.PERCENT, 20);
            public static readonly uint HeaderValueColumnWidth = (uint)GetMeasurement(MEASUREMENT.PERCENT, 80);
            public static readonly uint FooterRightColumnWidth = (uint)GetMeasurement(MEASUREMENT.PERCENT, 80);
            public static readonly uint EnvironmentWidth = (uint)GetMeasurement(MEASUREMENT.PERCENT, 20);
            /// <summary>
            /// Used as text for both the table style id and the header paragraph style id.
            /// </summary>
            public const int TableHeaderStyle = 1;
            public const string FONT = "Arial";
            public const string BLACK = "000000";
            public const string BLUE = "0000ff";
            public const string RED = "ff0000";
        }

        /// <summary>
        /// Small factory methods that build the Open XML elements the generators combine; they keep
        /// no state between calls.
        /// </summary>
        static class Converter
        {

            /// <summary>
            /// Embeds the exported screen image as a JPEG part of the main document and returns an
            /// inline Drawing that points to it through the part's relationship id.
            /// </summary>
            public static Drawing Image(MainDocumentPart mainPart, ScreenViewModel image, System.Windows.Size desiredSize)
            {
                // The image part must exist before its relationship id can be read and put into
                // the Blip's Embed attribute.
                ImagePart imagePart = mainPart.AddImagePart(ImagePartType.Jpeg);

                string relationshipId = mainPart.GetIdOfPart(imagePart);
                // FileMode.Open throws if the exported screen file is missing, and that exception
                // leaves the export method.
                using (FileStream stream = new FileStream(image.ExportedScreenPath, FileMode.Open))
                {
                    imagePart.FeedData(stream);
                }

                // The fitted width and height are truncated to uint and multiplied by 12700 EMU;
                // the same values go into both the inline Extent and the shape's Extents so the
                // frame and the picture agree in size.
                System.Windows.Size newImageDimensions = RelationshipImageContainer.ResizeImage(new System.Windows.Size(image.ExportedScreenWidth, image.ExportedScreenHeight), desiredSize);
                // Define the reference of the image.
                var element =
                     new Drawing(
                         new DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline(
                             new DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent() { Cx = (long)(uint)ApplicationConstants.GetMeasurement(ApplicationConstants.MEASUREMENT.EMU, (uint)newImageDimensions.Width), Cy = (long)(uint)ApplicationConstants.GetMeasurement(ApplicationConstants.MEASUREMENT.EMU, (uint)newImageDimensions.Height) },
                             new DocumentFormat.OpenXml.Drawing.Wordprocessing.EffectExtent()
                             {
                                 LeftEdge = 0L,
                                 TopEdge = 0L,
                                 RightEdge = 0L,
                                 BottomEdge = 0L
                             },
                             new DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties()
                             {
                                 Id = (UInt32Value)1U,
                                 Name = "Graphic 2"
                             },
                             new DocumentFormat.OpenXml.Drawing.Wordprocessing.NonVisualGraphicFrameDrawingProperties(
                                 new DocumentFormat.OpenXml.Drawing.GraphicFrameLocks() { NoChangeAspect = true }),
                             new DocumentFormat.OpenXml.Drawing.Graphic(
                                 new DocumentFormat.OpenXml.Drawing.GraphicData(
                                     new DocumentFormat.OpenXml.Drawing.Pictures.Picture(
                                         new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties(
                                             new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties()
                                             {
                                                 Id = (UInt32Value)0U,
                                                 Name = "New Bitmap Image.jpg"
                                             },
                                             new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties()),
                                         new DocumentFormat.OpenXml.Drawing.Pictures.BlipFill(
                                             new DocumentFormat.OpenXml.Drawing.Blip(
                                                 new DocumentFormat.OpenXml.Drawing.BlipExtensionList(
                                                     new DocumentFormat.OpenXml.Drawing.BlipExtension()
                                                     {
                                                         Uri =
                                                            "{28A0092B-C50C-407E-A947-70E740481C1C}"
                                                     })
                                             )
                                             {
                                                 // Links the picture fill to the image part added
                                                 // above; without this id the drawing has no image
                                                 // data.
                                                 Embed = relationshipId,
                                                 CompressionState =
                                                 DocumentFormat.OpenXml.Drawing.BlipCompressionValues.HighQualityPrint
                                             },
                                             new DocumentFormat.OpenXml.Drawing.Stretch(
                                                 new DocumentFormat.OpenXml.Drawing.FillRectangle())),
                                         new DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties(
                                             new DocumentFormat.OpenXml.Drawing.Transform2D(
                                                 new DocumentFormat.OpenXml.Drawing.Offset() { X = 0L, Y = 0L },
                                                 new DocumentFormat.OpenXml.Drawing.Extents() { Cx = (long)(uint)ApplicationConstants.GetMeasurement(ApplicationConstants.MEASUREMENT.EMU, (uint)newImageDimensions.Width), Cy = (long)(uint)ApplicationConstants.GetMeasurement(ApplicationConstants.MEASUREMENT.EMU, (uint)newImageDimensions.Height) }),
                                             new DocumentFormat.OpenXml.Drawing.PresetGeometry(
                                                 new DocumentFormat.OpenXml.Drawing.AdjustValueList()
                                             )
                                             { Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle })
                                     )
                                 )
                                 { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })
                         )
                         {
                             // Zero distances on every side keep text from being pushed away from
                             // the inline image.
                             DistanceFromTop = (UInt32Value)0U,
                             DistanceFromBottom = (UInt32Value)0U,
                             DistanceFromLeft = (UInt32Value)0U,
                             DistanceFromRight = (UInt32Value)0U
                         });
                // The caller must place this Drawing inside a Run for it to appear in the
                // document.
                return element;
            }

            /// <summary>
            /// Table properties for the summary table: style id from TableHeaderStyle, full width,
            /// the given inner margin in dxa on all four sides, and single-line outer and inside
            /// borders so every cell is outlined. With TableCellMargin the margin is 100 dxa.
            /// </summary>
            public static TableProperties TableGridBorders(uint cellMargin)
            {
                TableStyle tableStyle = new TableStyle() { Val = ApplicationConstants.TableHeaderStyle.ToString() };

                // Make the table width 100% of the page width.
                TableWidth tableWidth1 = new TableWidth() { Width = ApplicationConstants.PercentageWidth.ToString(), Type = TableWidthUnitValues.Pct };

                TableCellMarginDefault cellMargins = new TableCellMarginDefault(
                    new TopMargin() { Width = cellMargin.ToString(), Type = TableWidthUnitValues.Dxa },
                    new LeftMargin() { Width = cellMargin.ToString(), Type = TableWidthUnitValues.Dxa },
                    new BottomMargin() { Width = cellMargin.ToString(), Type = TableWidthUnitValues.Dxa },
                    new RightMargin() { Width = cellMargin.ToString(), Type = TableWidthUnitValues.Dxa });

                // Apply top, bottom, right, left and inside borders.
                TableBorders tblBorders = new TableBorders(
                    new TopBorder()
                    {
                        Val =
                            new EnumValue<BorderValues>(BorderValues.Single)
                    },
                        new LeftBorder()
                        {
                            Val =
                                new EnumValue<BorderValues>(BorderValues.Single)
                        },
                            new BottomBorder()
                            {
                                Val =
                                    new EnumValue<BorderValues>(BorderValues.Single)
                            },
                                new RightBorder()
                                {
                                    Val =
                                        new EnumValue<BorderValues>(BorderValues.Single)
                                },
                        new InsideHorizontalBorder()
                        {
                            Val =
                                new EnumValue<BorderValues>(BorderValues.Single)
                        },
                            new InsideVerticalBorder()
                            {
                                Val =
                                    new EnumValue<BorderValues>(BorderValues.Single)
                            }
                );

                return new TableProperties(tableStyle, tableWidth1, cellMargins, tblBorders);
            }

            /// <summary>
            /// Internal hyperlink: Anchor names a bookmark in the same document, so the link only
            /// jumps if a bookmark with exactly that name exists. GenerateScreensCell uses the
            /// screen number as the anchor, e.g. "3".
            /// </summary>
            public static Hyperlink Link(Run text, string anchor)
            {
                var link = new Hyperlink(text)
                {
                    Anchor = anchor
                };
                return link;
            }

            /// <summary>
            /// Paragraph with alignment, left indent and space after, each written with ToString,
            /// followed by the given elements in order. GenerateScreensCell uses it to put a link
            /// or bold number run and a title run on one line.
            /// </summary>
            public static Paragraph Paragraph(JustificationValues alignment = JustificationValues.Left, double leftIndent = 0, double bottomSpacing = 0, params OpenXmlElement[] texts)
            {
                var paragraphProperties = new ParagraphProperties();
                paragraphProperties.AppendChild<Justification>(new Justification() { Val = alignment });
                paragraphProperties.AppendChild<Indentation>(new Indentation() { Left = leftIndent.ToString() });
                paragraphProperties.AppendChild<SpacingBetweenLines>(new SpacingBetweenLines() { After = bottomSpacing.ToString() });
                Paragraph paragraph = new Paragraph(paragraphProperties);
                foreach (OpenXmlElement text in texts)
                {
                    paragraph.AppendChild<OpenXmlElement>(text);
                }

                return paragraph;
            }

            /// <summary>
            /// Overload chosen by calls that name isNumberedParagraph or the layout arguments. A
            /// numbered paragraph uses the "ListParagraph" style id and numbering instance 1 at
            /// level 0, which GenerateMainDocumentPartContent defines. Its indent then comes from
            /// that numbering level, so leftIndentation is ignored. Otherwise leftIndentation
            /// becomes the left indent.
            /// </summary>
            public static Paragraph Paragraph(string text, uint? Size = null, string fontFamily = null, bool? isBold = null, string color = null, JustificationValues alignment = JustificationValues.Left,
                double leftIndentation = 0, double bottomMargin = 0, bool isNumberedParagraph = false)
            {
                var paragraphProperties = new ParagraphProperties();
                if (isNumberedParagraph)
                {
                    paragraphProperties.AppendChild<ParagraphStyleId>(new ParagraphStyleId() { Val = "ListParagraph" });
                    paragraphProperties.AppendChild<NumberingProperties>(new NumberingProperties(new NumberingLevelReference() { Val = 0 }) { NumberingId = new NumberingId() { Val = 1 } });
                }
                else
                {
                    paragraphProperties.AppendChild<Indentation>(new Indentation() { Left = leftIndentation.ToString() });
                }
                paragraphProperties.AppendChild<Justification>(new Justification() { Val = alignment });
                paragraphProperties.AppendChild<SpacingBetweenLines>(new SpacingBetweenLines() { After = bottomMargin.ToString() });

                // Passing a ParagraphProperties as the sixth argument selects the overload below,
                // because this overload's sixth parameter is a JustificationValues.
                return Paragraph(text, Size, fontFamily, isBold, color, paragraphProperties);
            }

            /// <summary>
            /// Builds a paragraph with a single formatted run and puts the text into it. Both
            /// "&lt;br&gt;" and "\n" start a new line. "a&lt;br&gt;b" gives Text "a", Break, Text
            /// "b". An empty string gives one empty Text, and null gives a run with formatting but
            /// no text.
            /// </summary>
            public static Paragraph Paragraph(string text, uint? Size = null, string fontFamily = null, bool? isBold = null, string color = null, ParagraphProperties paragraph = null)
            {
                Paragraph p = new Paragraph();

                if (paragraph != null)
                {
                    p.AppendChild<ParagraphProperties>(paragraph);
                }

                // The run is made without text so the split lines can be appended to it; the uint
                // size is widened to double for Run.
                Run run = Run((Size == null ? null : (double?)Size.Value), colorHex: color, isBold: isBold, fontFamily: fontFamily, text: null);
                Run r = p.AppendChild<Run>(run);

                if (text != null)
                {
                    // "<br>" is turned into "\n" first so a single Split handles both line-break
                    // forms.
                    string[] lines = text.Replace("<br>", "\n").Split('\n');
                    for (int lineNumber = 0; lineNumber < lines.Length; lineNumber++)
                    {
                        string line = lines[lineNumber];
                        r.AppendChild<Text>(Text(line));

                        //put a line break between every line in the text string
                        if (lineNumber != (lines.Length - 1))
                        {
                            r.AppendChild<Break>(new Break());
                        }
                    } 
                }

                return p;
            }

            /// <summary>
            /// Any argument left null gets a default: 20 half-points, Arial, not bold, not
            /// underlined. The colour defaults to blue for an underlined run and black otherwise.
            /// An underlined run also gets the hyperlink theme colour and a single underline, which
            /// GenerateScreensCell uses for linked screen numbers.
            /// </summary>
            public static Run Run(double? size = null, string fontFamily = null, bool? isBold = null, bool? isUnderlined = null, string colorHex = null, string text = null)
            {
                size = size ?? ApplicationConstants.FontSize;
                fontFamily = fontFamily ?? ApplicationConstants.FONT;
                isBold = isBold ?? false;
                isUnderlined = isUnderlined ?? false;
                colorHex = colorHex ?? (isUnderlined.Value ? ApplicationConstants.BLUE : ApplicationConstants.BLACK);

                FontSize documentSize = new FontSize() { Val = size.Value.ToString() };
                RunFonts font = new RunFonts() { Ascii = fontFamily };
                Color runColor = isUnderlined.Value ? 
                    new Color() { Val = colorHex, ThemeColor = ThemeColorValues.Hyperlink }
                    : new Color() { Val = colorHex } ;  //Text color
                RunProperties runProperties = new RunProperties(font, documentSize, runColor);
                if (isUnderlined.Value) 
                {
                    runProperties.AppendChild<Underline>(new Underline { Val = UnderlineValues.Single });
                }
                if (isBold.Value)
                {
                    runProperties.AppendChild<Bold>(new Bold());
                }

                // With no text the run carries only properties, so callers such as the paragraph
                // builder above can append Text and Break elements to it.
                return text == null ? new Run(runProperties) : new Run(runProperties, Text(text));
            }

            /// <summary>
            /// Preserve keeps leading and trailing spaces, such as those in "    3." or " - ",
            /// which Word would otherwise drop.
            /// </summary>
            public static Text Text(string text)
            {
                return new Text()
                {
                    Space = SpaceProcessingModeValues.Preserve,
                    Text = text
                };
            }

            /// <summary>
            /// Creates a cell whose optional width is a percentage in fiftieths, e.g. 1000 for 20%.
            /// Cells made without a paragraph must have at least one paragraph appended before
            /// saving, because Word expects every table cell to contain one; the generators below
            /// add an empty paragraph in their empty cases for this reason.
            /// </summary>
            public static TableCell TableCell(Paragraph paragraph = null, uint? cellWidth = null)
            {
                var cellProperties = new TableCellProperties();
                if (cellWidth != null)
                {
                    cellProperties.AppendChild<TableCellWidth>(new TableCellWidth() { Width = cellWidth.ToString(), Type = TableWidthUnitValues.Pct });
                }

                return paragraph == null ?
                    new TableCell(cellProperties)
                    : new TableCell(cellProperties, paragraph);
            }

            /// <summary>
            /// A paragraph holding only a page-break run, so the content after it begins on a new
            /// page.
            /// </summary>
            public static Paragraph PageBreak()
            {
                return new Paragraph(
                    new Run(
                        new Break() { Type = BreakValues.Page }
                        )
                );
            }
        }

        public XMLGenerationService(IExportService settings) : base(settings)
        {
        }

        /// <summary>
        /// Creates the package, adds the main part, then the numbering part, then the body.
        /// Disposing the package at the end of the using block writes it to the destination file,
        /// and that one path is returned as the only output.
        /// </summary>
        protected override string[] Export()
        {
            using (WordprocessingDocument wordProcessingDocument = GenerateXmlOutput(this.Service.Document, this.Service.DestinationFile))
            {
                MainDocumentPart mainPart = wordProcessingDocument.AddMainDocumentPart();
                GenerateMainDocumentPartContent(mainPart);
                GenerateDocument(this.Service.Document, mainPart);
            }
            return new string[] { this.Service.DestinationFile };
        }


        /// <summary>
        /// Creates the package at outputPath and fills its core properties: author from the current
        /// OS user name, title from the document, and creation time from the local clock.
        /// </summary>
        private WordprocessingDocument GenerateXmlOutput(DocumentViewModel document, string outputPath)
        {
            WordprocessingDocument wordProcessingDocument =
                WordprocessingDocument.Create(outputPath,
                WordprocessingDocumentType.Document);
            wordProcessingDocument.PackageProperties.Creator = System.Environment.UserName;
            wordProcessingDocument.PackageProperties.Title = document.Title;
            wordProcessingDocument.PackageProperties.Created = DateTime.Now;

            return wordProcessingDocument;
        }

        /// <summary>
        /// Defines one decimal list (abstract numbering 1, instance 1, level 0, text "%1." so items
        /// read "1.", "2.", ...), with a 300-twip indent and an Arial number font. Every numbered
        /// paragraph made by Converter refers to instance 1, so all of them count in one sequence
        /// across the document.
        /// </summary>
        private void GenerateMainDocumentPartContent(MainDocumentPart mainPart)
        {
            NumberingDefinitionsPart numberingDefinitionsPart = mainPart.AddNewPart<NumberingDefinitionsPart>();
            Numbering numbering1 =
                new Numbering(
                    new AbstractNum(
                        new Level(
                            new NumberingFormat() { Val = NumberFormatValues.Decimal },
                            new LevelText() { Val = "%1." },
                            new PreviousParagraphProperties(new Indentation() { Left = ApplicationConstants.SectionIndentation.ToString() }),
                            new NumberingSymbolRunProperties(new RunFonts() { Hint = FontTypeHintValues.Default, Ascii = ApplicationConstants.FONT, HighAnsi = ApplicationConstants.FONT })
                        )
                        {
                            LevelIndex = 0
                        })
                    {
                        AbstractNumberId = 1
                    },
                    new NumberingInstance(
                        new AbstractNumId() { Val = 1 }
                    )
                    {
                        NumberID = 1
                    }
                );

            // Save new numbering part.
            numbering1.Save(numberingDefinitionsPart);
        }

        /// <summary>
        /// Builds the body, then appends the section properties as its last child. Word reads the
        /// body's final sectPr as the settings for the whole document, so it has to be added after
        /// all content. Header and footer parts are created during that step.
        /// </summary>
        public void GenerateDocument(DocumentViewModel document, MainDocumentPart mainPart)
        {
            DocumentFormat.OpenXml.Wordprocessing.Document doc = new DocumentFormat.OpenXml.Wordprocessing.Document();
            doc.Body = GenerateBodyContent(document, mainPart);

            doc.Body.AppendChild(GetSectionProperties(mainPart, document));

            // Save changes to the main document part.
            mainPart.Document = doc;
            mainPart.Document.Save();
        }

        /// <summary>
        /// The summary header comes first, then each screen in list order with a 1-based number
        /// that matches the numbers shown in the screens cell.
        /// </summary>
        private Body GenerateBodyContent(DocumentViewModel document, MainDocumentPart mainPart)
        {
            Body body = new Body();
            GenerateHeader(document, body);

            for (int i = 0; i < document.Screens.Count; i++)
            {
                var screen = document.Screens[i];
                GenerateScreen(mainPart, body, screen, i + 1);
            }

            return body;
        }

        /// <summary>
        /// Writes the title ("Ready to " followed by the document title), the "Suggested Replay
        /// Steps" subtitle, and the summary table. The table has Description and Screens rows, plus
        /// an Environment row only when the environment reports that something is included.
        /// </summary>
        private void GenerateHeader(DocumentViewModel document, Body body)
        {
            string head = "Ready to ";
            string play = document.Title;

            Paragraph t1 = Converter.Paragraph(head + play, ApplicationConstants.FontSizeLarge,
                null, true, null, JustificationValues.Left, 0, ApplicationConstants.BodySpacing, false);
            Paragraph t2 = Converter.Paragraph("Suggested Replay Steps", ApplicationConstants.SubtitleFontSize,
                null, true, null, JustificationValues.Left, 0, ApplicationConstants.SubtitleSpacing, false);

            //create header table
            TableProperties tp = Converter.TableGridBorders(ApplicationConstants.TableCellMargin);

            Paragraph p1 = Converter.Paragraph("Description", isBold: true, isNumberedParagraph: false);
            Paragraph p2 = Converter.Paragraph(document.Description, isNumberedParagraph: false);
            Paragraph p3 = Converter.Paragraph("Screens", isBold: true, isNumberedParagraph: false);

            TableCell tc1 = Converter.TableCell(p1, ApplicationConstants.HeaderLabelColumnWidth);
            TableCell tc2 = Converter.TableCell(p2, ApplicationConstants.HeaderValueColumnWidth);
            TableCell tc3 = Converter.TableCell(p3);

            // Create a new table instance
            var table = new DocumentFormat.OpenXml.Wordprocessing.Table(
                tp,
                new TableRow(tc1, tc2),
                new TableRow(tc3, GenerateScreensCell(document)));

            if (document.Environment.IsIncludedAny)
            {
                Paragraph p4 = Converter.Paragraph("Environment", isBold: true, isNumberedParagraph: false);
                table.Append(new TableRow(Converter.TableCell(p4), GenerateEnvironmentCell(document)));
            }

            // Add the header part to the body
            body.Append(t1, t2, table);
        }

        /// <summary>
        /// Returns a cell for the Environment row. If system information output is turned off, the
        /// cell holds only one empty paragraph and no application or other information is written
        /// either. Otherwise each included group starts with a bold heading and lists its chosen
        /// fields as numbered paragraphs, followed by an empty paragraph as a gap.
        /// </summary>
        private TableCell GenerateEnvironmentCell(DocumentViewModel document)
        {
            TableCell tableCell = Converter.TableCell();
            if (!document.IncludeSystemInformationToOutput)
            {
                tableCell.AppendChild<Paragraph>(Converter.Paragraph(string.Empty, isNumberedParagraph: false));
                return tableCell;
            }

            var systemInformation = document.Environment.SystemInformation;
            if (systemInformation.IsIncludedAny)
            {
                tableCell.AppendChild<Paragraph>(Converter.Paragraph("System Information", isBold: true, isNumberedParagraph: false));
                if (systemInformation.IncludeOs)
                    tableCell.AppendChild<Paragraph>(Converter.Paragraph(systemInformation.Os, isNumberedParagraph: true));
                if (systemInformation.IncludeSolreVanVersion)
                    tableCell.AppendChild<Paragraph>(Converter.Paragraph("solreVan Version: " + systemInformation.solreVanVersion, isNumberedParagraph: true));
                if (systemInformation.IncludeIe)
                    tableCell.AppendChild<Paragraph>(Converter.Paragraph("Internet Explorer: " + systemInformation.Ie, isNumberedParagraph: true));
                if (systemInformation.IncludeAdo)
                    tableCell.AppendChild<Paragraph>(Converter.Paragraph("ADO: " + systemInformation.Ado, isNumberedParagraph: true));
                if (systemInformation.IncludeCpu)
                    tableCell.AppendChild<Paragraph>(Converter.Paragraph("CPU: " + systemInformation.Cpu, isNumberedParagraph: true));
                if (systemInformation.IncludeRam)
                    tableCell.AppendChild<Paragraph>(Converter.Paragraph("RAM: " + systemInformation.Ram, isNumberedParagraph: true));
                if (systemInformation.IncludeAvailableRam)
                    tableCell.AppendChild<Paragraph>(Converter.Paragraph("Available RAM: " + systemInformation.AvailableRam, isNumberedParagraph: true));
                if (systemInformation.IncludeUser)
                    tableCell.AppendChild<Paragraph>(Converter.Paragraph("User: " + systemInformation.User, isNumberedParagraph: true));
                tableCell.AppendChild<Paragraph>(Converter.Paragraph(string.Empty, isNumberedParagraph: false));
            }

            // Application numbers come from the position in the list, not from a count of included
            // entries. If application 1 is skipped, the next heading still reads "Application 2".
            for (int i = 1; i <= document.Environment.ApplicationInformations.Count; i++)
            {
                var application = document.Environment.ApplicationInformations[i - 1];
                if (!application.IsIncludedAny)
                    continue;

                tableCell.AppendChild<Paragraph>(Converter.Paragraph(string.Format("Application {0}: {1}", i, application.Name), isBold: true, isNumberedParagraph: false));
                if (application.IncludeVersion)
                    tableCell.AppendChild<Paragraph>(Converter.Paragraph("Version: " + application.Version, isNumberedParagraph: true));
                if (application.IncludePath)
                    tableCell.AppendChild<Paragraph>(Converter.Paragraph("Path: " + application.Path, isNumberedParagraph: true));
                if (application.IncludeFileVersion)
                    tableCell.AppendChild<Paragraph>(Converter.Paragraph("File Version: " + application.FileVersion, isNumberedParagraph: true));
                if (application.IncludeFileSize)
                    tableCell.AppendChild<Paragraph>(Converter.Paragraph("File Size: " + application.FileSize, isNumberedParagraph: true));
                if (application.IncludeFileLastModified)
                    tableCell.AppendChild<Paragraph>(Converter.Paragraph("Last Modified: " + application.FileLastModified, isNumberedParagraph: true));
                tableCell.AppendChild<Paragraph>(Converter.Paragraph(string.Empty, isNumberedParagraph: false));
            }

            // Other information is written as one plain paragraph under its heading, with no
            // trailing gap because it is the last group in the cell.
            if (document.Environment.OtherInformation.IsIncludedAny)
            {
                tableCell.AppendChild<Paragraph>(Converter.Paragraph("Other Information", isBold: true, isNumberedParagraph: false));
                tableCell.AppendChild<Paragraph>(Converter.Paragraph(document.Environment.OtherInformation.AdditionalInformation, isNumberedParagraph: false));
            }

            return tableCell;
        }

        /// <summary>
        /// Lists every screen on its own line as a bold number, a tab, and the title text from
        /// AppendTimestamp, followed by that screen's actions. An empty screen list gives a cell
        /// with one empty paragraph so the cell is still valid.
        /// </summary>
        private TableCell GenerateScreensCell(DocumentViewModel document)
        {
            TableCell tableCell = Converter.TableCell();
            if (document.Screens.Count == 0)
            {
                tableCell.AppendChild<Paragraph>(Converter.Paragraph(string.Empty, isNumberedParagraph: false));
                return tableCell;
            }

            for (int screenNumber = 1; screenNumber <= document.Screens.Count; screenNumber++)
            {
                var screen = document.Screens[screenNumber - 1];

                // The number is underlined (and so blue) only for screens included in the output;
                // only those are wrapped in a link to the bookmark named after the number, e.g.
                // "2".
                Run runItemHeading = Converter.Run(isBold: true, isUnderlined: screen.IncludeInOutput, text: string.Format("{0}", screenNumber));
                Run run = Converter.Run(text: string.Format("\t{0}", base.AppendTimestamp(screen.Timestamp, screen.Title)));
                Paragraph paragraphItemHeading = screen.IncludeInOutput
                    ? Converter.Paragraph(JustificationValues.Left, 0, 0, Converter.Link(runItemHeading, screenNumber.ToString()), run)
                    : Converter.Paragraph(JustificationValues.Left, 0, 0, runItemHeading, run);
                tableCell.AppendChild<Paragraph>(paragraphItemHeading);

                // Only annotations whose runtime type is exactly ActionViewModel are kept, so the
                // Cast cannot fail. Passing true makes them numbered items with a blank paragraph
                // after the last one.
                var annotations = screen.Annotations.Where(a => IsAnnotation(a)).Cast<ActionViewModel>().ToList();
                GenerateAnnotationsList(tableCell, annotations, true);
            }

            return tableCell;
        }

        /// <summary>
        /// Builds the section properties in a fixed order: header reference and footer reference
        /// only when the service enables them, then page size, then margins. Margins are 1440 twips
        /// (1 inch) at top and bottom and 720 twips (half an inch) at left, right, header and
        /// footer.
        /// </summary>
        private SectionProperties GetSectionProperties(MainDocumentPart mainPart, DocumentViewModel document)
        {
            // Create a section properties instance
            List<OpenXmlElement> sectionElements = new List<OpenXmlElement>();
            if (Service.IncludeHeader)
                sectionElements.Add(AddHeaderPart(mainPart, document));
            if (Service.IncludeFooter)
                sectionElements.Add(AddFooterPart(mainPart));

            sectionElements.Add(new PageSize() { Width = ApplicationConstants.PageWidth, Height = ApplicationConstants.PageHeight, Orient = PageOrientationValues.Landscape });
            sectionElements.Add(new PageMargin()
            {
                Top = 1440,
                Right = 720U,
                Bottom = 1440,
                Left = 720U,
                Header = 720U,
                Footer = 720U,
                Gutter = 0U
            });

            return new SectionProperties(sectionElements.ToArray());
        }

        /// <summary>
        /// Add a HeaderPart to the document.
        /// </summary>
        /// <param name="mainPart"></param>
        /// <param name="document"></param>
        public HeaderReference AddHeaderPart(MainDocumentPart mainPart, DocumentViewModel document)
        {
            // The header part is created first because its hyperlink relationships have to be
            // added to this part; a hyperlink's Id is resolved against the relationships of the
            // part that holds it.
            HeaderPart headerPart = mainPart.AddNewPart<HeaderPart>();

            //create header table
            TableProperties tp = new TableProperties(
                new TableStyle() { Val = ApplicationConstants.TableHeaderStyle.ToString() },
                new TableWidth() { Width = ApplicationConstants.PercentageWidth.ToString(), Type = TableWidthUnitValues.Pct },
                new TableCellMarginDefault(
                    new TopMargin() { Width = "0", Type = TableWidthUnitValues.Dxa },
                    new LeftMargin() { Width = "0", Type = TableWidthUnitValues.Dxa },
                    new BottomMargin() { Width = "0", Type = TableWidthUnitValues.Dxa },
                    new RightMargin() { Width = "0", Type = TableWidthUnitValues.Dxa }),
                new TableBorders(
                    new TopBorder() { Val = BorderValues.None },
                    new LeftBorder() { Val = BorderValues.None },
                    new BottomBorder() { Val = BorderValues.None },
                    new RightBorder() { Val = BorderValues.None },
                    new InsideHorizontalBorder() { Val = BorderValues.None },
                    new InsideVerticalBorder() { Val = BorderValues.None }));

            // Both hyperlink relationships are marked external (true), and their ids are set on
            // the Hyperlink elements in p1.
            var linkToBrimeLin = headerPart.AddHyperlinkRelationship(new System.Uri("https://www.replayportal.example"), true);

            var linkToBrarozo = headerPart.AddHyperlinkRelationship(new System.Uri("http://www.capturetool.example"), true);

            // The left cell reads "Via ", a bold blue link, " - ", an underlined link and " - ".
            // Both header paragraphs carry a bottom border, so the two cells side by side draw one
            // rule under the header.
            Paragraph p1 = new Paragraph(
                new ParagraphProperties(
                    new ParagraphStyleId() { Val = ApplicationConstants.TableHeaderStyle.ToString() },
                    new ParagraphBorders(new BottomBorder() { Val = BorderValues.Single }),
                    new Justification() { Val = JustificationValues.Left }),
                new Run(
                    Converter.Text("Via ")),
                new Hyperlink(new Run(new RunProperties()
                    {
                        Color = new Color() { Val = ApplicationConstants.BLUE },
                        Bold = new Bold()
                    }, Converter.Text("Replay Portal")))
                { History = true, Id = linkToBrimeLin.Id },
                new Run(
                    Converter.Text(" - ")),
                new Hyperlink(new Run(new RunProperties()
                    {
                        Color = new Color()
                        {
                            Val = ApplicationConstants.BLUE,
                            ThemeColor = ThemeColorValues.Hyperlink
                        },
                        Underline = new Underline()
                        {
                            Val =
                                UnderlineValues.Single
                        }
                    }, Converter.Text("solreVan")))
                { History = true, Id = linkToBrarozo.Id },
                new Run(
                    Converter.Text(" - "))
                    );


            // The right cell shows the capture date using CapturedDate's default string form,
            // aligned right.
            Paragraph p2 = new Paragraph(
                new ParagraphProperties(
                    new ParagraphStyleId() { Val = ApplicationConstants.TableHeaderStyle.ToString() },
                    new ParagraphBorders(new BottomBorder() { Val = BorderValues.Single }),
                    new Justification() { Val = JustificationValues.Right }),
                new Run(
                    Converter.Text(String.Format("Date Captured: {0}", document.CapturedDate)))
            );

            // Two 2500-pct (50%) cells in a table with no borders and zero cell margins; bottom
            // vertical alignment lines both texts up on the rule.
            TableCell tc1 = Converter.TableCell(p1, ApplicationConstants.HeaderLeftColumnWidth);
            TableCell tc2 = Converter.TableCell(p2, ApplicationConstants.HeaderRightColumnWidth);
            tc1.TableCellProperties.AppendChild<TableCellVerticalAlignment>(new TableCellVerticalAlignment() { Val = TableVerticalAlignmentValues.Bottom });
            tc2.TableCellProperties.AppendChild<TableCellVerticalAlignment>(new TableCellVerticalAlignment() { Val = TableVerticalAlignmentValues.Bottom });

            // Create a new table instance
            var table = new DocumentFormat.OpenXml.Wordprocessing.Table(
                tp,
                new TableRow(tc1, tc2)
                );

            // The relationship id of the header part in the main part is what the returned
            // HeaderReference points to; GetSectionProperties puts it into the section.
            headerPart.Header = new Header(table);

            // Get the relationship ID of the header part.
            string relationshipId = mainPart.GetIdOfPart(headerPart);

            // Define a header reference.
            HeaderReference header =
                new HeaderReference() { Id = relationshipId };
            return header;
        }

        /// <summary>
        /// Add a FooterPart to the document.
        /// </summary>
        /// <param name="mainPart"></param>
        public DocumentFormat.OpenXml.Wordprocessing.FooterReference AddFooterPart(MainDocumentPart mainPart)
        {
            // An empty paragraph with a bottom border draws a rule above the page numbers, with 40
            // twips of space after it.
            Paragraph p1 = new Paragraph(
                new ParagraphProperties(
                    new ParagraphStyleId() { Val = "Footer" },
                    new ParagraphBorders(
                        new BottomBorder() { Val = BorderValues.Single }),
                    new SpacingBetweenLines() { After = ApplicationConstants.FooterSpacing.ToString() })
                );
            // Right-aligned "Page X of Y". PAGE is a complex field (begin, code, separate, cached
            // "1", end) and NUMPAGES is a simple field with a cached "1". The cached values are
            // shown until Word updates the fields.
            Paragraph p2 = new Paragraph(
                new ParagraphProperties(
                    new ParagraphStyleId() { Val = "Footer" },
                    new Justification() { Val = JustificationValues.Right }),
                new Run(
                    new RunProperties(
                        new RunFonts() { Ascii = ApplicationConstants.FONT },
                        new FontSize() { Val = ApplicationConstants.FontSize.ToString() }),
                    Converter.Text("Page "),
                    new FieldChar()
                    {
                        FieldCharType = FieldCharValues.Begin
                    },
                    new FieldCode("PAGE   \\* MERGEFORMAT"),
                    new FieldChar()
                    {
                        FieldCharType = FieldCharValues.Separate
                    },
                    Converter.Text("1"),
                    new FieldChar()
                    {
                        FieldCharType = FieldCharValues.End
                    },
                    Converter.Text(" of "),
                    new SimpleField(
                        new Run(
                            Converter.Text("1")))
                    {
                        Instruction = "NUMPAGES   \\* MERGEFORMAT "
                    }
                )
            );

            // The footer part is added to the main part and referenced by its relationship id,
            // just as the header is.
            FooterPart footerPart = mainPart.AddNewPart<FooterPart>();
            footerPart.Footer = new Footer(p1, p2);
            string relationshipId = mainPart.GetIdOfPart(footerPart);

            // Define a footer reference.
            return new DocumentFormat.OpenXml.Wordprocessing.FooterReference() { Id = relationshipId };
        }

        /// <summary>
        /// True only when the runtime type is exactly ActionViewModel; instances of derived types
        /// return false.
        /// </summary>
        private static bool IsAnnotation(AnnotationViewModel a)
        {
            if (a.GetType() == typeof(ActionViewModel))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same exact-type test: true only for an object whose runtime type is exactly
        /// ActionViewModel.
        /// </summary>
        private static bool IsAction(AnnotationViewModel a)
        {
            if (a.GetType() == typeof(ActionViewModel))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes each action as a bold "    N." prefix from DisplayOrderNumber followed by a plain
        /// run with the timestamped description. Actions with an alert get a red "*** text ***"
        /// paragraph below them. With isDisplayScreen the action lines are also numbered list items
        /// and alerts are indented 720 twips; otherwise alerts are not indented.
        /// </summary>
        private void GenerateAnnotationsList(TableCell tableCell, List<ActionViewModel> actions, bool isDisplayScreen = false)
        {
            for (int i = 1; i <= actions.Count; i++)
            {
                var annotation = actions[i - 1];
                Paragraph paragraph = Converter.Paragraph(string.Format("    {0}.", annotation.DisplayOrderNumber), isBold: true, bottomMargin: ApplicationConstants.ParagraphSpacing, isNumberedParagraph: isDisplayScreen);
                // The description run is made with defaults, so it is not bold even though the
                // prefix run in the same paragraph is.
                paragraph.AppendChild<Run>(Converter.Run(text: AppendTimestamp(annotation.Timestamp, annotation.ActionDescription)));
                tableCell.AppendChild<Paragraph>(paragraph);

                if (annotation.HasAlert)
                {
                    tableCell.AppendChild<Paragraph>(Converter.Paragraph(string.Format("*** {0} ***", annotation.AlertText),
                            color: ApplicationConstants.RED, leftIndentation: isDisplayScreen ? ApplicationConstants.AnnotationAlertIndentation : 0, isNumberedParagraph: false));
                }

                // Gap paragraphs differ by mode. With three actions in screen-list mode, one blank
                // follows action 3 only, separating this screen from the next. In the other mode,
                // blanks follow actions 1 and 2, between items but not after the last.
                if ((isDisplayScreen && i == actions.Count) || (!isDisplayScreen && i < actions.Count))
                {
                    tableCell.AppendChild<Paragraph>(Converter.Paragraph(string.Empty, isNumberedParagraph: false));
                }
            }
        }
    }
}
