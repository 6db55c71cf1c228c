/*
 * Exception type for publishing failures. The second constructor keeps the underlying exception as
 * InnerException.
 */
using System;

namespace solreVan.Publishing.Contracts
{
    public class PublishingException : Exception
    {
        public PublishingException(string message)
            : base(message)
        {
        }

        public PublishingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
