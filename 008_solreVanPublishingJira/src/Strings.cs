namespace solreVan.Publishing.Jira
{
    /// <summary>
    /// Dialog titles.
    /// </summary>
    internal static class Strings
    {
        public const string ManageFields = "Manage Fields";
    }
}
