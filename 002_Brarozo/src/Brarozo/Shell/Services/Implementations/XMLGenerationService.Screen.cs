using System.Linq;
using Brarozo.Shell.ViewModels;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Brarozo.Shell.Services.Implementations
{
    partial class XMLGenerationService
    {
        /// <summary>
        /// The room, in points, a screenshot has in the 80% column of the landscape page: 8 of the
        /// 10 inches of text width, and 5.5 of the 6.5 inches of text height.
        /// </summary>
        private static readonly System.Windows.Size ScreenImageSize = new System.Windows.Size(576, 396);

        /// <summary>
        /// Gives an included screen a page of its own: its number and title under a bookmark named
        /// by the number (the anchor GenerateScreensCell links to), then a table with the
        /// screenshot beside the screen's steps. An excluded screen has no exported image and gets
        /// no page; the screens list shows it unlinked.
        /// </summary>
        private void GenerateScreen(MainDocumentPart mainPart, Body body, ScreenViewModel screen, int screenNumber)
        {
            if (!screen.IncludeInOutput)
            {
                return;
            }

            string anchor = screenNumber.ToString();
            Paragraph title = Converter.Paragraph(JustificationValues.Left, 0, ApplicationConstants.SubtitleSpacing,
                new BookmarkStart() { Name = anchor, Id = anchor },
                Converter.Run(ApplicationConstants.SubtitleFontSize, isBold: true, text: string.Format("{0}\t{1}", screenNumber, AppendTimestamp(screen.Timestamp, screen.Title))),
                new BookmarkEnd() { Id = anchor });

            TableCell imageCell = Converter.TableCell(new Paragraph(new Run(Converter.Image(mainPart, screen, ScreenImageSize))), ApplicationConstants.FooterRightColumnWidth);
            TableCell stepsCell = Converter.TableCell(cellWidth: ApplicationConstants.EnvironmentWidth);
            GenerateAnnotationsList(stepsCell, screen.Annotations.Where(a => IsAction(a)).Cast<ActionViewModel>().ToList());
            // Every cell must end with a paragraph, also when the screen has no steps.
            stepsCell.AppendChild<Paragraph>(Converter.Paragraph(string.Empty, isNumberedParagraph: false));

            body.Append(Converter.PageBreak(), title,
                new Table(Converter.TableGridBorders(ApplicationConstants.NoMargins), new TableRow(imageCell, stepsCell)));
        }
    }
}
