/*
 * Holds the options for converting a document to a PDF file: the source document, destination
 * path, resolution, image quality, and which header, footer, watermark and timestamp to include.
 * All members are plain auto-properties with no checks and no defaults beyond those of their
 * types.
 */
using Brarozo.Shell.ViewModels;
using System.Windows;
using Brarozo.Shell.Models;
using Brarozo.Shell.Services.Export;

namespace A
{
    class PdfConversionSettings : IExportService
    {
        /// <summary>
        /// The document that is being converted
        /// </summary>
        public DocumentViewModel Document { get; set; }

        /// <summary>
        /// The destination of the PDF file
        /// </summary>
        public string DestinationFile { get; set; }

        /// <summary>
        /// The dpi to use when creating the PDF (ie. the pdf resolution)
        /// </summary>
        public Size Dpi { get; set; }

        /// <summary>
        /// The ImageQuality to use when creating the PDF
        /// </summary>
        public ImageQuality ImageQuality { get; set; }

        /// <summary>
        /// Each of these flags stays false until it is set.
        /// </summary>
        public bool IncludeHeader { get; set; }
        public bool IncludeFooter { get; set; }
        public bool IncludeWaterMark { get; set; }
        public bool IncludeTimestamp { get; set; }
    }
}
