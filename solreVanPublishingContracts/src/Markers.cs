namespace solreVan.Publishing.Contracts
{
    /// <summary>
    /// Format marks inside PublishingRecord texts; each publisher replaces them with its tracker's
    /// own markup.
    /// </summary>
    public static class Markers
    {
        public const string Heading1 = "[[H1]]";
        public const string Heading2 = "[[H2]]";
        public const string Heading3 = "[[H3]]";
        public const string Note = "[[NOTE]]";
        public const string NewLine = "[[BR]]";
    }
}
