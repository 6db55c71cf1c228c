namespace solreVan.Publishing.Pdf
{
    /// <summary>
    /// The maker's name and site, as the report's header links them.
    /// </summary>
    internal static class ConstantText
    {
        public const string QualaVio = "QualaVio";
        public const string QualaVioUrl = "http://www.tracevendor.example";
    }
}
