namespace A
{
    using System;

    /// <summary>
    /// A file that can't be opened as a document: missing, or not of the document type.
    /// </summary>
    internal class YE : Exception
    {
        public YE(string message) : base(message) { }
    }
}
