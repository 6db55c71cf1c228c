namespace solreVan.Publishing.Jira
{
    /// <summary>
    /// Publisher texts shown by the host.
    /// </summary>
    internal static class LocalizedRes
    {
        public const string PublisherDisplayName = "JIRA";
        public const string CheckingConnectionProgress = "Checking connection to ";
    }
}
