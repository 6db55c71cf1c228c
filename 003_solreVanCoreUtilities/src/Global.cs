namespace solreVan.Core
{
    public static class Global
    {
        /// <summary>
        /// The product's site, linked from the exported reports.
        /// </summary>
        public const string SOLREVAN_URL = "http://www.capturetool.example";
    }
}
