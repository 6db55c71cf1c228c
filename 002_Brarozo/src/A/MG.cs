namespace A
{
    using System;

    /// <summary>
    /// The mail client could not take the message.
    /// </summary>
    internal class MG : Exception
    {
        public MG(string message) : base(message) { }
    }
}
