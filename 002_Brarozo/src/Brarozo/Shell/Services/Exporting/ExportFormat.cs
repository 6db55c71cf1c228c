namespace Brarozo.Shell.Services.Exporting
{
    /// <summary>
    /// Word2007 is 0 and is the default. Inserting a member renumbers the members after it.
    /// </summary>
    public enum ExportFormat
    {
        Word2007,
        Pdf,
        Jpg
    }
}
