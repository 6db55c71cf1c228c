namespace A
{
    using System;

    /// <summary>
    /// A file that can't be opened as a document: missing, or not of the document type.
    /// </summary>
    internal class InvalidDocumentException : Exception
    {
        public InvalidDocumentException(string message) : base(message) { }
    }
}
