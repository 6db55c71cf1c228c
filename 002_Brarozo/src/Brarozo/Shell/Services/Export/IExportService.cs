using System.Windows;
using Brarozo.Shell.Models;
using Brarozo.Shell.ViewModels;

namespace Brarozo.Shell.Services.Export
{
    /// <summary>
    /// What an export reads: the document, the target file and the output options. The editor
    /// fills them in an A.PdfConversionSettings.
    /// </summary>
    internal interface IExportService
    {
        DocumentViewModel Document { get; }
        string DestinationFile { get; }
        Size Dpi { get; }
        ImageQuality ImageQuality { get; }
        bool IncludeHeader { get; }
        bool IncludeFooter { get; }
        bool IncludeWaterMark { get; }
        bool IncludeTimestamp { get; }
    }
}
