using System;

namespace A
{
    /// <summary>
    /// Raised by MEFLoader when two plug-ins export a publisher of the same name.
    /// </summary>
    internal class PublisherInitializationException : Exception
    {
        public PublisherInitializationException(string message)
            : base(message)
        {
        }
    }
}
