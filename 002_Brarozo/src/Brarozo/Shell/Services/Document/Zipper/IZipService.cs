namespace Brarozo.Shell.Services.Document.Zipper
{
    /// <summary>
    /// Packs and unpacks document archives (solreVan.ZipService).
    /// </summary>
    internal interface IZipService
    {
        /// <summary>
        /// Packs the contents of the folder filePath into the archive sourcePath.
        /// </summary>
        void Zip(string sourcePath, string filePath);

        /// <summary>
        /// Extracts the archive zipPath into the folder output.
        /// </summary>
        void UnZip(string zipPath, string output);
    }
}
