namespace A
{
    using System;

    /// <summary>
    /// A document whose version can't be read here: newer than the program, or failing to migrate.
    /// </summary>
    internal class UnsupportedDocumentVersionException : Exception
    {
        public UnsupportedDocumentVersionException(string message) : base(message) { }

        public UnsupportedDocumentVersionException(string message, Exception innerException) : base(message, innerException) { }
    }
}
