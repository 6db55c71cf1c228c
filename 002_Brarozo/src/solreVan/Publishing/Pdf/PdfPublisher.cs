/*
 * Builds a landscape Letter PDF from the service's document view model with MigraDocCore and saves
 * it to the service's destination file. Export calls CreateDocument, writes a DDL copy of the
 * model to the temp folder, renders it with PdfDocumentRenderer and saves the result.
 * CreateDocument fills a single section in a fixed order: title, a bordered properties table
 * (description, screen list with actions and alerts, environment details), the optional header and
 * footer, then one page-broken block per screen with its image and annotation column. The row
 * helpers return row counts that size the SetEdge boxes drawn around each block of the properties
 * table. The screen list links to the screen blocks through bookmarks named by screen number.
 */
using solreVan.Core;
using solreVan.Publishing.Contracts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using A;
using Brarozo.Shell.Services;
using Brarozo.Shell.Services.Export;
using Brarozo.Shell.ViewModels;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.IO;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;
using Font = MigraDocCore.DocumentObjectModel.Font;
using PageOrientation = MigraDocCore.DocumentObjectModel.Orientation;

namespace solreVan.Publishing.Pdf
{
    /// <summary>
    /// Reads every export setting (document, destination file, header and footer flags, Dpi) from
    /// Service, which it gets from the ExportResult base; Export is its override of the base export
    /// step.
    /// </summary>
    internal class PdfPublisher : ExportResult
    {
        /// <summary>
        /// Letter size given in portrait terms; with the landscape orientation set in
        /// CreateDocument and half-inch margins, the usable line is 11 − 0.5 − 0.5 = 10 inches,
        /// which is the total width of every two-column table built below.
        /// </summary>
        private const double PageWidthInches = 8.5;
        private const double PageHeightInches = 11;
        private const double LeftMarginInches = .5;
        private const double RightMarginInches = .5;
        /// <summary>
        /// Width of the label column in the properties table; together with its 8-inch value column
        /// it fills the 10-inch usable width.
        /// </summary>
        private const double PropertyColumnWidthInches = 2;
        private const double ValueColumnWidthInches = 8;
        private const double ScreenColumnWidthInches = 8;
        private const double AnnotationColumnWidthInches = 2;
        private const double EnvironmentTableWidthInches = 10;
        private const double ScreenTableWidthInches = 10;

        /// <summary>
        /// ImageSource.ImageSourceImpl is a static, process-wide setting, so each construction
        /// replaces it for every MigraDocCore document in the process; it has to be in place before
        /// AddScreenTable calls ImageSource.FromFile and before rendering.
        /// </summary>
        public PdfPublisher(IExportService relation) : base(relation)
        {
            // MigraDocCore loads the screen images through ImageSharp.
            ImageSource.ImageSourceImpl = new ImageSharpImageSource<Rgba32>();
        }

        #region Implementation of IProcessSolreVanArtifacts

        /// <summary>
        /// Exports the artifacts to PDF.
        /// </summary>
        /// <returns>A string[].</returns>
        protected override string[] Export()
        {
            //MigraDoc document
            var document = CreateDocument(Service.Document);

            // persist tmp doc for debugging
            DdlWriter.WriteToFile(document, Path.Combine(solreVan.Core.AppContext.TempFolder, DM.Added6b0efbf08642dcac5aa3d745e86954));

            //create the renderer
            var renderer = new PdfDocumentRenderer(true) { Document = document };

            //render the document
            renderer.RenderDocument();

            //save it
            renderer.PdfDocument.Save(Service.DestinationFile);

            // Returns a one-element array with the saved path; if building, rendering or saving
            // throws, no path is returned.
            return new[] { Service.DestinationFile };
        }

        /// <summary>
        /// Creates the MigraDoc document.
        /// </summary>
        /// <param name="artifact">The artifact.</param>
        /// <returns>A Document.</returns>
        private Document CreateDocument(DocumentViewModel artifact)
        {
            // Title and Subject both take the artifact title, and Author is the current OS user
            // name.
            var document = new Document();
            document.Info.Title = artifact.Title;
            document.Info.Subject = artifact.Title;
            document.Info.Author = Environment.UserName;

            // set the page size and margins to be consistent for pdf size
            document.DefaultPageSetup.PageFormat = PageFormat.Letter;
            // These explicit sizes replace the ones PageFormat.Letter implies; they stay in
            // portrait terms and the Landscape setting below turns the page, giving the 10-inch
            // usable width the tables rely on.
            document.DefaultPageSetup.PageWidth = new Unit(PageWidthInches, UnitType.Inch);
            document.DefaultPageSetup.PageHeight = new Unit(PageHeightInches, UnitType.Inch);
            document.DefaultPageSetup.LeftMargin = new Unit(LeftMarginInches, UnitType.Inch);
            document.DefaultPageSetup.RightMargin = new Unit(RightMarginInches, UnitType.Inch);
            document.DefaultPageSetup.Orientation = PageOrientation.Landscape;

            // Runs on the document before any section or paragraph exists.
            PDFColorPicker.Set(document);

            // add document title
            var headingParagraph = AddTitle(document, artifact);

            //add properties table
            AddPropertiesTable(document, artifact);

            // start new section for pdf screen pages
            var section = document.LastSection;
            // LastSection is the one section AddTitle created, which also holds the properties
            // table; the screen blocks are appended to it after page breaks, so page numbering
            // starts at 1 on the title page and runs through the screens.
            section.PageSetup.StartingNumber = 1;

            // add the header if specified
            if (Service.IncludeHeader)
            {
                // The header goes into the section's primary header, so it repeats on every page
                // of the section, the title page included; AddTitle must already have created the
                // section.
                AddHeader(document, artifact);
            }

            // add the footer if specified
            if (Service.IncludeFooter)
            {
                // Same placement as the header: the primary footer of the single section, shown on
                // every page.
                AddFooter(document);
            }

            // loop through all the state (screen) object
            // starting w/ 1 becasue that is page 1 and 
            // each iteration will increment page Number
            // setup bookmark field
            var pageNo = 1;

            // Each screen starts on a new page, so the title and properties pages end before the
            // first screen block; pageNo becomes the bookmark name that the screen list's
            // hyperlinks point to.
            foreach (var screen in artifact.Screens)
            {
                // force a page break
                section.AddPageBreak();

                // add the screen
                Table screenTable = AddScreenTable(document, screen, pageNo);
                // pageNo counts screens, not rendered PDF pages, because a screen block can run
                // over more than one page; it counts every screen in the same order as
                // AddScreenListRows, so link "3" reaches the third screen's bookmark "3".
                pageNo++;
            }

            // The document is returned unrendered; Export does the rendering and saving.
            return document;
        }

        /// <summary>
        /// Adds the header.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="artifact">The artifact.</param>
        private void AddHeader(Document document, DocumentViewModel artifact)
        {
            // A one-row table in the primary header; of its borders only the bottom is set to a
            // width, giving a 0.75 pt rule under the header.
            var headingTable = document.LastSection.Headers.Primary.AddTable();
            headingTable.Borders.Bottom.Width = 0.75;
            headingTable.Borders.Top.Width = 0;
            headingTable.Borders.Left.Width = 0;
            headingTable.Borders.Right.Width = 0;

            // Two 5-inch columns fill the 10-inch usable width: the left one holds the link text
            // and the right one the export date.
            var firstColumn = headingTable.AddColumn();
            firstColumn.Format.Alignment = ParagraphAlignment.Left;
            firstColumn.Width = new Unit(5, UnitType.Inch);

            var secondColumn = headingTable.AddColumn();
            secondColumn.Format.Alignment = ParagraphAlignment.Right;
            secondColumn.Width = new Unit(5, UnitType.Inch);

            // Both cells are centered vertically so the two texts line up even when one of them
            // wraps.
            Row headerRow = headingTable.AddRow();
            headerRow.Cells[0].VerticalAlignment = VerticalAlignment.Center;
            headerRow.Cells[1].VerticalAlignment = VerticalAlignment.Center;

            //first cell
            var headerParagraph = headerRow.Cells[0].AddParagraph();
            // The left cell is one paragraph made of plain text and two web hyperlinks added one
            // after another.
            Text HedaderText1 = headerParagraph.AddText("Generated from ");

            // The first link uses Global.SOLREVAN_URL and is shown bold in RGB(0, 155, 255) with
            // its underline removed.
            var headerHyperLinkText = headerParagraph.AddHyperlink(Global.SOLREVAN_URL, HyperlinkType.Web);
            FormattedText headerHyperLinkFormattedText = headerHyperLinkText.AddFormattedText("solreVan");
            headerHyperLinkFormattedText.Font.Color = new Color(0, 155, 255);
            headerHyperLinkFormattedText.Underline = Underline.None;
            headerHyperLinkFormattedText.Font.Bold = true;
            Text HedaderText2 = headerParagraph.AddText(" by ");

            // The second link's target and text both come from ConstantText; it is shown blue with
            // a single underline.
            var headerHyperLinkText2 = headerParagraph.AddHyperlink(ConstantText.QualaVioUrl, HyperlinkType.Web);
            FormattedText headerHyperLinkFormattedText2 = headerHyperLinkText2.AddFormattedText(ConstantText.QualaVio);

            headerHyperLinkFormattedText2.Font.Color = MigraDocCore.DocumentObjectModel.Colors.Blue;
            headerHyperLinkFormattedText2.Underline = Underline.Single;

            //second cell
            var headerParagraph2 = headerRow.Cells[1].AddParagraph();
            // CapturedDate is formatted by string interpolation, so its text is whatever that
            // value's default string form gives.
            Text HedaderText3 = headerParagraph2.AddText($"Exported {artifact.CapturedDate}");
            headerParagraph2.Format.Alignment = ParagraphAlignment.Right;
        }

        /// <summary>
        /// Adds the footer.
        /// </summary>
        /// <param name="document">The document.</param>
        private void AddFooter(Document document)
        {
            // Footer table mirrors the header: the top border gets the 0.75 pt width, so the rule
            // sits above the footer text.
            var footerTable = document.LastSection.Footers.Primary.AddTable();
            footerTable.Borders.Bottom.Width = 0;
            footerTable.Borders.Top.Width = .75;
            footerTable.Borders.Left.Width = 0;
            footerTable.Borders.Right.Width = 0;

            // Same 5 + 5 inch split as the header, so the footer spans the full usable width.
            var firstColumn = footerTable.AddColumn();
            firstColumn.Format.Alignment = ParagraphAlignment.Left;
            firstColumn.Width = new Unit(5, UnitType.Inch);

            var secondColumn = footerTable.AddColumn();
            secondColumn.Format.Alignment = ParagraphAlignment.Right;
            secondColumn.Width = new Unit(5, UnitType.Inch);

            // A single row; the left cell gets only an empty paragraph and the right cell gets the
            // page counter.
            Row footerRow = footerTable.AddRow();

            //first cell
            footerRow.Cells[0].AddParagraph();

            // Page and NumPages are fields filled in when the document renders, giving for example
            // "Page 3 of 12"; counting starts at the StartingNumber of 1 set in CreateDocument.
            var footerParagraph2 = footerRow.Cells[1].AddParagraph("Page ");
            footerParagraph2.AddPageField();
            footerParagraph2.AddText(" of ");
            footerParagraph2.AddNumPagesField();

            footerParagraph2.Format.Alignment = ParagraphAlignment.Right;
        }

        /// <summary>
        /// Adds the document title in a new section.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="artifact">The artifact.</param>
        /// <returns>A Paragraph.</returns>
        private Paragraph AddTitle(Document document, DocumentViewModel artifact)
        {
            // Creates the document's only section; the paragraph text is a DM value followed by
            // the title, and the second argument is the style name applied to it.
            var headingParagraph = document.AddSection()
                                .AddParagraph(DM.Aa3225f272a7c421eb793511e2b0d30f1 + artifact.Title,
                                              DM.Acf648e4f157042ee828207c01db1367c);
            // Inserts a bookmark field.
            var bookmarkField = headingParagraph.AddBookmark(artifact.Title);
            // Three line breaks leave space between the title and the properties heading that
            // follows.
            headingParagraph.AddLineBreak();
            headingParagraph.AddLineBreak();
            headingParagraph.AddLineBreak();
            return headingParagraph;
        }

        /// <summary>
        /// Adds the properties table.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="artifact">The artifact.</param>
        /// <returns>A Table.</returns>
        private Table AddPropertiesTable(Document document, DocumentViewModel artifact)
        {
            // AddParagraph takes text and then a style name, and here one DM value fills both.
            var properties = document.LastSection.AddParagraph(DM.A59fbffabc8224fdeaf28bfd133618403, DM.A59fbffabc8224fdeaf28bfd133618403);
            properties.AddLineBreak();
            properties.AddLineBreak();

            // The table is built detached and added to the section only after every row exists, so
            // all the row indexes given to SetEdge count from this table's row 0.
            var environmentTable = new Table();
            // Borders are on but 0 wide, so the only visible lines are the 0.75 pt boxes that
            // SetEdge draws around each block.
            environmentTable.Borders.Visible = true;
            environmentTable.Borders.Width = 0;
            environmentTable.TopPadding = 5;
            environmentTable.BottomPadding = 5;

            // The 2-inch label column plus the 8-inch value column fill the 10-inch usable width.
            var propertyColumn = environmentTable.AddColumn();
            propertyColumn.Format.Alignment = ParagraphAlignment.Left;
            propertyColumn.Width = new Unit(PropertyColumnWidthInches, UnitType.Inch);

            var valueColumn = environmentTable.AddColumn();
            valueColumn.Format.Alignment = ParagraphAlignment.Left;
            valueColumn.Width = new Unit(8, UnitType.Inch);

            // Row 0 holds the bold label and the description, which becomes an empty paragraph
            // when Description is null.
            var propertyRow = environmentTable.AddRow();
            propertyRow.VerticalAlignment = VerticalAlignment.Top;
            var titleParagraph = propertyRow.Cells[0].AddParagraph(DM.A903a41484b0e481eb985a8e6e2327a0b);
            titleParagraph.Format.Font.Bold = true;
            propertyRow.Cells[1].AddParagraph(artifact.Description ?? string.Empty);

            //Title Border
            environmentTable.SetEdge(0, 0, 1, 1, Edge.Box, BorderStyle.Single, 0.75, MigraDocCore.DocumentObjectModel.Colors.Black);

            //Property border
            environmentTable.SetEdge(1, 0, 1, 1, Edge.Box, BorderStyle.Single, 0.75, MigraDocCore.DocumentObjectModel.Colors.Black);

            // The screen list starts at row 1 and reports how many rows it covers; with two
            // screens of one action each and no alerts it adds rows 1 to 4 and returns 4, so the
            // environment block starts at row 5.
            var rowCount = AddScreenListRows(environmentTable, document, artifact, 1);

            // Environment border
            AddEnvironmentRows(environmentTable, document, artifact, rowCount + 1);

            // Adds the finished table after the properties heading, in the same section.
            document.LastSection.Add(environmentTable);

            return environmentTable;
        }

        /// <summary>
        /// Adds the environment rows.
        /// </summary>
        /// <param name="environmentTable">The table.</param>
        /// <param name="document">Document.</param>
        /// <param name="artifact">The artifact.</param>
        /// <param name="environmentRowStart">The first row of the environment block.</param>
        /// <returns>System.Int32.</returns>
        private int AddEnvironmentRows(Table environmentTable, Document document, DocumentViewModel artifact, int environmentRowStart)
        {
            // rowCount counts the environment label row itself, so 1 means no row has been added
            // yet; the SetEdge calls below box rows environmentRowStart to environmentRowStart +
            // rowCount − 1.
            var rowCount = 1;
            // When there is no environment or nothing in it is included, no row and no border is
            // added.
            if (artifact.Environment == null || !artifact.Environment.IsIncludedAny)
            {
                return rowCount;
            }

            // Column 0 of this first row holds the bold label, and its column 1 takes the first
            // heading written below.
            var environmentRow = environmentTable.AddRow();
            environmentRow.VerticalAlignment = VerticalAlignment.Top;
            environmentRow.Cells[0].AddParagraph(DM.Aeb3bf8b0920a41d9be765ca1870fc70b).Format.Font.Bold = true;
            // The system information heading always goes into the label row; each included field
            // then adds its own row.
            if (artifact.Environment.SystemInformation != null && artifact.Environment.SystemInformation.IsIncludedAny)
            {
                var systemInformation = artifact.Environment.SystemInformation;

                // DM.A is called with a number here, unlike the DM fields used elsewhere.
                environmentRow.Cells[1].AddParagraph(DM.A(16082)).Format.Font.Bold = true;
                if (systemInformation.IncludeOs)
                {
                    // Each included system field follows the same pattern: a new row whose value
                    // cell holds one bullet line, then one more in rowCount.
                    var lineParagraph = environmentTable.AddRow().Cells[1].AddParagraph();
                    var lines = new List<string>
                    {
                        systemInformation.Os
                    };
                    AddBulletLines(lineParagraph, lines);
                    rowCount = rowCount + 1;
                }

                if (systemInformation.IncludeSolreVanVersion)
                {
                    var lineParagraph = environmentTable.AddRow().Cells[1].AddParagraph();
                    var lines = new List<string>
                            {
                                DM.A62c8b1d3d4b240f2ae3939d75998a998 + systemInformation.solreVanVersion
                            };
                    AddBulletLines(lineParagraph, lines);
                    rowCount = rowCount + 1;
                }
                if (systemInformation.IncludeIe)
                {
                    var lineParagraph = environmentTable.AddRow().Cells[1].AddParagraph();
                    var lines = new List<string>
                            {
                                DM.A57cdeeea120147ff9012ab52dbe55cef + systemInformation.Ie
                            };
                    AddBulletLines(lineParagraph, lines);
                    rowCount = rowCount + 1;
                }
                if (systemInformation.IncludeAdo)
                {
                    var lineParagraph = environmentTable.AddRow().Cells[1].AddParagraph();
                    var lines = new List<string>
                            {
                                 DM.A3d42aa8ef9224234881d3fe335dcb43f + systemInformation.Ado
                            };
                    AddBulletLines(lineParagraph, lines);
                    rowCount = rowCount + 1;
                }
                if (systemInformation.IncludeCpu)
                {
                    var lineParagraph = environmentTable.AddRow().Cells[1].AddParagraph();
                    var lines = new List<string>
                            {
                                DM.A33e2e18abcac40e8920206ec1c81aedf + systemInformation.Cpu
                            };
                    AddBulletLines(lineParagraph, lines);
                    rowCount = rowCount + 1;
                }
                if (systemInformation.IncludeRam)
                {
                    var lineParagraph = environmentTable.AddRow().Cells[1].AddParagraph();
                    var lines = new List<string>
                            {
                                DM.Ac4811c69162a407eb840af76bd1b28d2 + systemInformation.Ram
                            };
                    AddBulletLines(lineParagraph, lines);
                    rowCount = rowCount + 1;
                }
                if (systemInformation.IncludeAvailableRam)
                {
                    var lineParagraph = environmentTable.AddRow().Cells[1].AddParagraph();
                    var lines = new List<string>
                            {
                                DM.Aa7869de3e29c430786d1a3772c7aac58 + systemInformation.AvailableRam
                            };
                    AddBulletLines(lineParagraph, lines);
                    rowCount = rowCount + 1;
                }
                if (systemInformation.IncludeUser)
                {
                    var lineParagraph = environmentTable.AddRow().Cells[1].AddParagraph();
                    var lines = new List<string>
                    {
                        DM.Ac072b0a26e534fe69d95f8e6e489b92c + systemInformation.User
                    };
                    AddBulletLines(lineParagraph, lines);
                    rowCount = rowCount + 1;
                }
            }
            // Applications are numbered only among those that pass the IsIncludedAny filter, so
            // with an excluded first entry and an included second, the second is shown as number
            // 1.
            if (artifact.Environment.ApplicationInformations != null)
            {
                if (artifact.Environment.ApplicationInformations.Count > 0)
                {
                    var applicationNumber = 1;
                    foreach (var application in artifact.Environment.ApplicationInformations.Where(info => info.IsIncludedAny))
                    {
                        // While rowCount is still 1, nothing has been added below the label row,
                        // so the application heading shares the label row's value cell; otherwise
                        // it gets its own row, which is counted.
                        if (rowCount == 1)
                        {
                            environmentRow.Cells[1].AddParagraph(DM.A38c15340211645cd9c34c3121f998002 + applicationNumber + DM.A224f5b40be2c4c1eafc11455466e51b0 + application.Name).Format.Font.Bold = true;
                        }
                        else
                        {
                            var lineParagraph = environmentTable.AddRow().Cells[1].AddParagraph(DM.A38c15340211645cd9c34c3121f998002 + applicationNumber + DM.A224f5b40be2c4c1eafc11455466e51b0 + application.Name);
                            lineParagraph.Format.Font.Bold = true;
                            rowCount = rowCount + 1;
                        }

                        // Each included application field adds one bullet row, using the same
                        // pattern as the system fields.
                        if (application.IncludeVersion)
                        {
                            var lineParagraph = environmentTable.AddRow().Cells[1].AddParagraph();
                            var lines = new List<string>
                                    {
                                        DM.A13c71fd800b94c3ca35462cdb7e3bded + application.Version
                                    };
                            AddBulletLines(lineParagraph, lines);
                            rowCount = rowCount + 1;
                        }
                        if (application.IncludePath)
                        {
                            var lineParagraph = environmentTable.AddRow().Cells[1].AddParagraph();
                            var lines = new List<string>
                                    {
                                        DM.A807e3287727d4f078b8253b78e0a55c4 + application.Path
                                    };
                            AddBulletLines(lineParagraph, lines);
                            rowCount = rowCount + 1;
                        }
                        if (application.IncludeFileVersion)
                        {
                            var lineParagraph = environmentTable.AddRow().Cells[1].AddParagraph();
                            var lines = new List<string>
                                    {
                                        DM.Ab0658657c6d8466ab658eba4f571eb9c + application.FileVersion
                                    };
                            AddBulletLines(lineParagraph, lines);
                            rowCount = rowCount + 1;
                        }
                        if (application.IncludeFileSize)
                        {
                            var lineParagraph = environmentTable.AddRow().Cells[1].AddParagraph();
                            var lines = new List<string>
                                    {
                                        DM.Ae1e828798ff441ed9c6d618545b159bb + application.FileSize
                                    };
                            AddBulletLines(lineParagraph, lines);
                            rowCount = rowCount + 1;
                        }
                        if (application.IncludeFileLastModified)
                        {
                            var lineParagraph = environmentTable.AddRow().Cells[1].AddParagraph();
                            var lines = new List<string>
                                    {
                                        DM.A58611843102f43fe94b74b832e54693e + application.FileLastModified
                                    };
                            AddBulletLines(lineParagraph, lines);
                            rowCount = rowCount + 1;
                        }
                        applicationNumber++;
                    }
                }
            }

            //check for additional information
            if (!string.IsNullOrEmpty(artifact.Environment.OtherInformation.AdditionalInformation))
            {
                // Same rule as the application heading: it shares the label row only when no row
                // has been added since that row.
                if (rowCount == 1)
                {
                    environmentRow.Cells[1].AddParagraph(DM.A5de9657b52ff4f60a6d62bd7e3112c73).Format.Font.Bold = true;
                }
                else
                {
                    environmentTable.AddRow().Cells[1].AddParagraph(DM.A5de9657b52ff4f60a6d62bd7e3112c73).Format.Font.Bold = true;
                    rowCount = rowCount + 1;
                }
                // The additional information text always takes a new row of its own, which is
                // counted. For example, OS and CPU included plus one application with its version
                // gives the label row, OS, CPU, the application heading and version, and a
                // rowCount of 5.
                environmentTable.AddRow().Cells[1].AddParagraph(artifact.Environment.OtherInformation.AdditionalInformation);
                rowCount = rowCount + 1;
            }

            // Environment Border
            environmentTable.SetEdge(0, environmentRowStart, 1, rowCount, Edge.Box, BorderStyle.Single, 0.75, MigraDocCore.DocumentObjectModel.Colors.Black);

            //property border
            environmentTable.SetEdge(1, environmentRowStart, 1, rowCount, Edge.Box, BorderStyle.Single, 0.75, MigraDocCore.DocumentObjectModel.Colors.Black);

            return rowCount;
        }

        /// <summary>
        /// Adds the screen list rows.
        /// </summary>
        /// <param name="screenListTable">The screenListTable.</param>
        /// <param name="document">The document.</param>
        /// <param name="artifact">The artifact.</param>
        /// <param name="screenListRowStart">The first row of the screen list.</param>
        /// <returns>System.Int32.</returns>
        private int AddScreenListRows(Table screenListTable, Document document, DocumentViewModel artifact, int screenListRowStart)
        {
            // The first screen-list row carries the bold label in column 0, and its column 1 takes
            // the first screen entry.
            var screenListRow = screenListTable.AddRow();
            var firstCell = screenListRow.Cells[0];
            var titleParagraph = firstCell.AddParagraph(DM.Aa30aab99e4e1468e9c9fbec9b46fb30e);
            // Bold is set on the cell's format, so it applies to all of that cell's content.
            firstCell.Format.Font.Bold = true;

            // As in AddEnvironmentRows, rowCount 1 means only the first row exists; while that
            // holds, each screen's paragraph goes into the first row's value cell, so leading
            // screens that have no actions share that cell.
            var rowCount = 1;
            var screenNumber = 1;
            var annotationNumber = 0;

            //loop thru all the stateViewModels to create a list
            foreach (ScreenViewModel stateViewModel in artifact.Screens)
            {
                if (rowCount != 1)
                {
                    screenListRow = screenListTable.AddRow();
                    rowCount = rowCount + 1;
                }
                var screenParagraph = screenListRow.Cells[1].AddParagraph();
                // Screens are numbered from 1 in list order, including screens that are left out
                // of the output, which keeps the numbers in step with AddScreenTable's pageNo.
                var stringValue = DM.Aa1a40d964e094b118e2ba8c91f291079 + screenNumber;
                // Only screens included in the output get a link, and it points to the bookmark
                // named by the screen number that AddScreenTable creates.
                if (stateViewModel.IncludeInOutput)
                {
                    var hyperlink = screenParagraph.AddHyperlink(screenNumber.ToString(), HyperlinkType.Bookmark);
                    hyperlink.AddText(stringValue);
                }
                else
                {
                    screenParagraph.AddText(stringValue);
                }
                // A DM value separates the number from the title text that AppendTimestamp
                // returns.
                screenParagraph.AddText(DM.A224f5b40be2c4c1eafc11455466e51b0 + AppendTimestamp(stateViewModel.Timestamp, stateViewModel.Title));
                screenParagraph.Format.Font.Bold = true;
                screenNumber = screenNumber + 1;
                // The filter matches the exact type, so subclasses of ActionViewModel are skipped
                // here and in AddScreenTable alike.
                foreach (var annotation in stateViewModel.Annotations.Where(item => item.GetType() == typeof(ActionViewModel)))
                {
                    annotationNumber++;
                    var actionViewModel = (ActionViewModel)annotation;
                    // Each action takes a row of its own under its screen, with white top and
                    // bottom borders set on the row's paragraph format.
                    var actionRow = screenListTable.AddRow();
                    actionRow.Format.Borders.Top.Color = MigraDocCore.DocumentObjectModel.Colors.White;
                    actionRow.Format.Borders.Bottom.Color = MigraDocCore.DocumentObjectModel.Colors.White;

                    var paragraph = actionRow.Cells[1].AddParagraph();
                    // A bold label with the action's DisplayOrderNumber is followed by the
                    // timestamped description, styled as a bullet line.
                    paragraph.AddFormattedText(DM.Aaf2f041c59fa432896107894d71d6693 + actionViewModel.DisplayOrderNumber + DM.A224f5b40be2c4c1eafc11455466e51b0, new Font() { Bold = true });
                    var lines = new List<string>() { AppendTimestamp(actionViewModel.Timestamp, actionViewModel.ActionDescription) };
                    AddBulletLines(paragraph, lines);
                    // An alert adds one more row with a named style and red text, and it is
                    // counted.
                    if (actionViewModel.HasAlert)
                    {
                        var alertRow = screenListTable.AddRow();
                        var alertCell = alertRow.Cells[1];
                        var alertParagraph = alertCell.AddParagraph();
                        alertParagraph.Style = DM.Afd7ac334b52b4768aa698f659dbd8a717;
                        alertParagraph.AddFormattedText(DM.Ae424a8497c5b414f9a72dda70b09ae37 + actionViewModel.AlertText).Font.Color = MigraDocCore.DocumentObjectModel.Colors.Red;
                        rowCount = rowCount + 1;
                    }

                    rowCount = rowCount + 1;
                }
            }

            // Screen List Border
            screenListTable.SetEdge(0, screenListRowStart, 1, rowCount, Edge.Box, BorderStyle.Single, 0.75, MigraDocCore.DocumentObjectModel.Colors.Black);

            //property border
            screenListTable.SetEdge(1, screenListRowStart, 1, rowCount, Edge.Box, BorderStyle.Single, 0.75, MigraDocCore.DocumentObjectModel.Colors.Black);

            // The count covers screen rows after the first, action rows and alert rows, and gives
            // the height of the SetEdge boxes above.
            return rowCount;
        }

        /// <summary>
        /// Adds the state table.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="stateViewModel">The state view model.</param>
        /// <param name="pageNumber">The page number.</param>
        private Table AddScreenTable(Document document, ScreenViewModel stateViewModel, int pageNumber)
        {
            // add the bookmark 
            var titleParagraph = document.LastSection.AddParagraph();
            // The bookmark name is the screen number as a string, the target of the matching
            // hyperlink in the screen list.
            var bookmarkField = titleParagraph.AddBookmark(pageNumber.ToString());

            // add the state title
            titleParagraph.Format.LeftIndent = new Unit(0.2, UnitType.Centimeter);
            // A 0.2 cm indent on both sides; the title is bold 12 pt, and a null Title becomes an
            // empty string before AppendTimestamp.
            titleParagraph.Format.RightIndent = new Unit(0.2, UnitType.Centimeter);
            titleParagraph.AddFormattedText(DM.Aa1a40d964e094b118e2ba8c91f291079 + pageNumber + DM.A224f5b40be2c4c1eafc11455466e51b0 + AppendTimestamp(stateViewModel.Timestamp, stateViewModel.Title ?? string.Empty), TextFormat.Bold).Font.Size = 12;
            titleParagraph.AddLineBreak();
            titleParagraph.AddLineBreak();
            // create the table
            var screenTable = new Table();

            // Unlike the properties table, this table shows single 1 pt borders on every cell,
            // with 0.5 pt padding.
            screenTable.Borders.Style = BorderStyle.Single;
            screenTable.Borders.Visible = true;
            screenTable.Borders.Width = 1;
            screenTable.LeftPadding = 0.5;
            screenTable.TopPadding = 0.5;
            screenTable.RightPadding = 0.5;
            screenTable.BottomPadding = 0.5;

            // Before you can add a row, you must define the columns
            var screenColumn = screenTable.AddColumn();
            // The 8-inch image column plus the 2-inch annotation column fill the 10-inch usable
            // width.
            screenColumn.Format.Alignment = ParagraphAlignment.Center;
            screenColumn.Width = new Unit(8, UnitType.Inch);

            var annotationColumn = screenTable.AddColumn();
            annotationColumn.Format.Alignment = ParagraphAlignment.Left;
            annotationColumn.Width = new Unit(2, UnitType.Inch);

            // Create the header of the table
            var headerRow = screenTable.AddRow();
            // Only screens included in the output get an image; it is loaded from
            // ExportedScreenPath through the ImageSharp source set in the constructor.
            if (stateViewModel.IncludeInOutput)
            {
                // Add the screen
                var screenImage = headerRow.Cells[0].AddImage(ImageSource.FromFile(stateViewModel.ExportedScreenPath));
                // The exported pixel size is scaled with Service.Dpi, and both width and height
                // are then set in points, so the result fixes the printed size.
                var screenSize = new System.Windows.Size(stateViewModel.ExportedScreenWidth, stateViewModel.ExportedScreenHeight).GetScaledDimensions(Service.Dpi);
                screenImage.Width = new Unit(screenSize.Width, UnitType.Point);
                screenImage.Height = new Unit(screenSize.Height, UnitType.Point);
            }
            else
            {
                // Alignment is set on the column format, so it affects the whole column and not
                // only this placeholder paragraph.
                screenColumn.Format.Alignment = ParagraphAlignment.Left;
                var titleParagraph1 = headerRow.Cells[0].AddParagraph(DM.A01f817b8785b4e19ac14e5b7b9d0e331);
                titleParagraph1.Format.SpaceAfter = new Unit(10, UnitType.Point);
            }
            // Every action of the screen goes into this one paragraph in the annotation cell, and
            // each action after the first is set off by two line breaks.
            var annotationParagraph1 = headerRow.Cells[1].AddParagraph();
            var annotationIndex = 1;
            foreach (var annotation in stateViewModel.Annotations.Where(item => item.GetType() == typeof(ActionViewModel)))
            {
                if (annotationIndex > 1)
                {
                    annotationParagraph1.AddLineBreak();
                    annotationParagraph1.AddLineBreak();
                }
                var actionViewModel = (ActionViewModel)annotation;
                // The DM value is a composite format string with the DisplayOrderNumber as its
                // argument, written bold.
                annotationParagraph1.AddFormattedText(string.Format(DM.Aadfc9a3059e54fc3bdd2d495faefc3b6, actionViewModel.DisplayOrderNumber), new Font() { Bold = true });

                var annotationText = AppendTimestamp(actionViewModel.Timestamp, actionViewModel.ActionDescription ?? string.Empty);
                // The length test uses the bare description, but what gets written is the
                // timestamped text; descriptions up to 18 characters are added whole, and longer
                // ones are chunked 18 characters first, then 25 per chunk.
                if ((actionViewModel.ActionDescription ?? string.Empty).Length <= 18)
                {
                    // add title text
                    Text text = annotationParagraph1.AddText(annotationText);
                }
                else
                {
                    AddStyledText(annotationParagraph1, annotationText, 18, 25);
                }

                // handle an alert
                if (!string.IsNullOrWhiteSpace(actionViewModel.AlertText))
                {
                    // An alert starts on a new line with a red DM prefix; alert texts up to 20
                    // characters are added whole, and longer ones are chunked 20 first, then 25
                    // per chunk.
                    annotationParagraph1.AddLineBreak();
                    var alertFormattedText = annotationParagraph1.AddFormattedText(DM.Ae424a8497c5b414f9a72dda70b09ae37);
                    alertFormattedText.Font.Color = new MigraDocCore.DocumentObjectModel.Color(255, 0, 0);
                    if (actionViewModel.AlertText.Length <= 20)
                    {
                        annotationParagraph1.AddText(actionViewModel.AlertText);
                    }
                    else
                    {
                        AddStyledText(annotationParagraph1, actionViewModel.AlertText, 20, 25);
                    }
                }
                annotationIndex++;
            }

            // Add the table to the section
            document.LastSection.Add(screenTable);

            // CreateDocument does not use the returned table; the table has already been added to
            // the section.
            return screenTable;
        }

        /// <summary>
        /// Adds the lines to a paragraph as a bullet list.
        /// </summary>
        /// <param name="paragraph">The paragraph.</param>
        /// <param name="LineText">The line text.</param>
        private void AddBulletLines(Paragraph paragraph, List<string> LineText)
        {
            // Every line goes into the same paragraph with no separator, and Style and ListInfo
            // are reassigned each time, so the last assignment wins and the paragraph forms one
            // bullet item; every caller passes a one-element list, so the loop runs once with
            // ContinuePreviousList false.
            var Index = 0;
            while (Index < LineText.Count)
            {
                var newList = new ListInfo();
                newList.ContinuePreviousList = Index > 0;
                newList.ListType = ListType.BulletList1;

                paragraph.AddText(LineText[Index]);
                paragraph.Style = DM.Ad425d37bab6742d0b0c2bb82f047b287;
                paragraph.Format.ListInfo = newList;

                Index = Index + 1;
            }
        }

        /// <summary>
        /// Splits text on a DM value and drops empty pieces, then writes each piece in chunks: the
        /// first chunk of the whole text holds at most initialCharacterCount characters and every
        /// later one at most newCharacterCount, each later chunk prefixed with that same DM value.
        /// </summary>
        private void AddStyledText(Paragraph paragraph, string text, int initialCharacterCount, int newCharacterCount)
        {
            var rows = text.Split(new[] { DM.A1c16685d9a1b46eea110182261581cdb }, StringSplitOptions.RemoveEmptyEntries);
            var isFirstRow = true;
            foreach (var row in rows)
            {
                // Whitespace-only pieces are skipped and do not use up the first-chunk length.
                if (!string.IsNullOrEmpty(row.Trim()))
                {
                    var maxCharacters = isFirstRow ? initialCharacterCount : newCharacterCount;
                    if (row.Length <= maxCharacters)
                    {
                        paragraph.AddText(isFirstRow ? row : DM.A1c16685d9a1b46eea110182261581cdb + row);
                    }
                    else
                    {
                        var firstText = row.Substring(0, maxCharacters);
                        paragraph.AddText(isFirstRow ? firstText : DM.A1c16685d9a1b46eea110182261581cdb + firstText);
                        // Replace removes the first chunk's text from row; for a 30-character row
                        // with an 18-character first chunk, the 12 characters left are under 25
                        // and are written as one chunk.
                        var remainingText = row.Replace(firstText, string.Empty);
                        if (remainingText.Length < newCharacterCount)
                        {
                            paragraph.AddText(DM.A1c16685d9a1b46eea110182261581cdb + remainingText);
                            isFirstRow = false;
                            continue;
                        }
                        // Otherwise the rest is cut by position: for a 70-character row with
                        // limits 18 and 25, the chunks run 18, 25, 25 and 2 characters long.
                        remainingText = row.Substring(maxCharacters, newCharacterCount);
                        var characterCount = maxCharacters;
                        // The loop ends when characterCount reaches row.Length, since
                        // Substring(row.Length, 0) returns an empty string.
                        while (remainingText.Length > 0)
                        {
                            paragraph.AddText(DM.A1c16685d9a1b46eea110182261581cdb + remainingText);
                            characterCount += remainingText.Length;
                            remainingText = row.Substring(characterCount, (row.Length - characterCount) >= newCharacterCount ? newCharacterCount : row.Length - characterCount);
                        }
                    }
                    // Set after the whole piece is written, so only the first non-blank piece uses
                    // initialCharacterCount.
                    isFirstRow = false;
                }
            }
        }
        #endregion

    }
}
