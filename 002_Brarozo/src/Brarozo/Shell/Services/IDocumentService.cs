namespace Brarozo.Shell.Services
{

    /// <summary>
    /// Opens and saves document files (A.DocumentService).
    /// </summary>
    internal interface IDocumentService
    {
        /// <summary>
        /// Unpacks the file into a new working folder and reads its document.
        /// </summary>
        Models.Document Open(string path);

        /// <summary>
        /// Writes the document into its working folder and packs that folder to path.
        /// </summary>
        void Save(Models.Document document, string path);
    }
}
