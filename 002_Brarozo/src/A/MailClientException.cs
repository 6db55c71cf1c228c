namespace A
{
    using System;

    /// <summary>
    /// The mail client could not take the message.
    /// </summary>
    internal class MailClientException : Exception
    {
        public MailClientException(string message) : base(message) { }
    }
}
