namespace solreVan.Publishing.Contracts
{
    /// <summary>
    /// Exports the document and returns the written files. A null parameter exports to a temp
    /// path; a folder or file path exports there, in the given format and image quality.
    /// </summary>
    public delegate string[] AttachmentFunc(string parameter, AttachmentFormat? format = null, AttachmentImageQuality? imageQuality = null);

    public enum AttachmentFormat
    {
        Document,
        Pdf,
        Image
    }

    /// <summary>
    /// Names match the image quality the save-as dialog returns as text.
    /// </summary>
    public enum AttachmentImageQuality
    {
        High,
        Medium,
        Low
    }
}
