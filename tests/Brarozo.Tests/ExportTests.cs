/*
 * Builds a three-screen document in a temporary folder, passes it through PdfConversionSettings to
 * XMLGenerationService and to PdfPublisher, then opens each output with OpenXml or PdfPig to check
 * what was written. MakeExport writes a real JPEG for each included screen and records its path
 * and size, which the writers read in place of screens rendered by Prepare. Run subscribes to
 * Completed before calling Execute, asserts that no error came back and returns OutputFiles, so
 * each test can compare that list with the destination file before it inspects the contents.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using A;
using Brarozo.Shell.Services;
using Brarozo.Shell.Services.Implementations;
using Brarozo.Shell.ViewModels;
using Caliburn.PresentationFramework.RoutedMessaging;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using solreVan.Core.Utilities;
using solreVan.Publishing.Pdf;
using Xunit;

namespace Brarozo.Tests
{
    /// <summary>
    /// The Word and PDF writers, run as the editor runs an exporter after Prepare: the screens
    /// carry their exported images (here JPEG files the test writes, where Prepare renders them
    /// through WPF).
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// Step descriptions of screens 1 and 3 only; the excluded screen 2 adds Clicked2a and
        /// Typed2b, which no assertion looks for.
        /// </summary>
        private static readonly string[] IncludedSteps = { "Clicked1a", "Typed1b", "Clicked3a", "Typed3b" };

        /// <summary>
        /// Three screens of two steps each; the second is excluded from output.
        /// </summary>
        private static PdfConversionSettings MakeExport(string extension)
        {
            // The images and the destination file share this folder.
            string folder = AppUtils.CreateTempFolder();
            var document = new DocumentViewModel { Title = "Checkout", Description = "Paying by card" };
            document.Environment.SystemInformation.Os = "Linux";
            for (int number = 1; number <= 3; number++)
            {
                // IncludeInOutput is false only when number is 2; for example, number 2 gives
                // Title Screen2 and IncludeInOutput false.
                var screen = new ScreenViewModel { Parent = document, Title = "Screen" + number, IncludeInOutput = number != 2 };
                screen.Annotations.Add(new ActionViewModel { ActionDescription = "Clicked" + number + "a" });
                screen.Annotations.Add(new ActionViewModel { ActionDescription = "Typed" + number + "b" });
                // Only included screens get an image path and size, so screen 2 reaches the
                // writers with ExportedScreenPath and both dimensions unset.
                if (screen.IncludeInOutput)
                {
                    screen.ExportedScreenPath = Path.Combine(folder, number + ".jpg");
                    // A blank 64×48 bitmap is enough to embed, and the using block disposes it
                    // once it is saved; the width and height set below match it in pixels.
                    using (var image = new Bitmap(64, 48))
                    {
                        image.Save(screen.ExportedScreenPath, ImageFormat.Jpeg);
                    }
                    screen.ExportedScreenWidth = 64;
                    screen.ExportedScreenHeight = 48;
                }
                document.Screens.Add(screen);
            }
            // The extension only names the file, because each test picks its writer itself; the
            // DPI is 96 on both axes, and header and footer are on.
            return new PdfConversionSettings { Document = document, DestinationFile = Path.Combine(folder, "Checkout" + extension), Dpi = new System.Windows.Size(96, 96), IncludeHeader = true, IncludeFooter = true };
        }

        private static string[] Run(IExporter exporter)
        {
            // This is read right after Execute returns, so Completed has to fire during Execute or
            // the Error check has nothing to read.
            ResultCompletionEventArgs completion = null;
            exporter.Completed += (sender, args) => completion = args;
            exporter.Execute(null);
            Assert.Null(completion.Error);
            return exporter.OutputFiles;
        }

        [Fact]
        public void WordWriterWritesTitleStepsAndAnImagePagePerIncludedScreen()
        {
            PdfConversionSettings settings = MakeExport(".docx");

            // The writer must report exactly one output file, and it must be the destination path
            // from the settings.
            Assert.Equal(new[] { settings.DestinationFile }, Run(new XMLGenerationService(settings)));

            using (WordprocessingDocument word = WordprocessingDocument.Open(settings.DestinationFile, false))
            {
                Body body = word.MainDocumentPart.Document.Body;
                Assert.Contains("Checkout", body.InnerText);
                Assert.All(IncludedSteps, step => Assert.Contains(step, body.InnerText));
                // Exactly one image part for each included screen, so two parts, for screens 1 and
                // 3.
                Assert.Equal(2, word.MainDocumentPart.ImageParts.Count());
                // Pages are bookmarked by screen number; the excluded screen gets no page and is
                // only listed, unlinked, among the screens.
                Assert.Equal(new[] { "1", "3" }, body.Descendants<BookmarkStart>().Select(b => b.Name.Value));
                // The hyperlink anchors equal the bookmark names, so every linked entry in the
                // list of screens points at a page that exists.
                Assert.Equal(new[] { "1", "3" }, body.Descendants<Hyperlink>().Select(l => l.Anchor.Value));
            }
        }

        [Fact]
        public void PdfWriterWritesTitleStepsAndTheIncludedScreensImages()
        {
            PdfConversionSettings settings = MakeExport(".pdf");

            Assert.Equal(new[] { settings.DestinationFile }, Run(new PdfPublisher(settings)));

            using (var pdf = UglyToad.PdfPig.PdfDocument.Open(settings.DestinationFile))
            {
                // The texts of all pages are joined with no separator, so each name is searched
                // for across the whole document at once.
                string text = string.Concat(pdf.GetPages().Select(page => page.Text));
                Assert.Contains("Checkout", text);
                Assert.All(IncludedSteps, step => Assert.Contains(step, text));
                // The excluded screen keeps a page, with a placeholder instead of its image.
                Assert.Equal(2, pdf.GetPages().Sum(page => page.GetImages().Count()));
            }
        }
    }
}
