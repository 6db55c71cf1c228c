using Caliburn.PresentationFramework.RoutedMessaging;

namespace Brarozo.Shell.Services
{
    /// <summary>
    /// An export as the editor runs it: Prepare on the UI thread renders the screens, Execute
    /// writes the files and raises Completed, and OutputFiles then lists them. ExportResult is
    /// the one implementation, under the Word, PDF and image writers.
    /// </summary>
    internal interface IExporter : IResult
    {
        string[] OutputFiles { get; }

        void Prepare();
    }
}
