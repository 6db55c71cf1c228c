namespace solreVan.Publishing.Tfs {
    /// <summary>
    /// Plain-text marks that StringUtils.FormatForTfs puts in place of the record's heading and
    /// note markers.
    /// </summary>
    public static class ButtonUtils {
        public const string LEVEL1A_BUTTON = "#";
        public const string LEVEL2A_BUTTON = "- ";
        public const string NOTE_BUTTON = "Note:";
    }
}
