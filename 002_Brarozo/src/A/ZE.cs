namespace A
{
    using System;

    /// <summary>
    /// A document whose version can't be read here: newer than the program, or failing to migrate.
    /// </summary>
    internal class ZE : Exception
    {
        public ZE(string message) : base(message) { }

        public ZE(string message, Exception innerException) : base(message, innerException) { }
    }
}
