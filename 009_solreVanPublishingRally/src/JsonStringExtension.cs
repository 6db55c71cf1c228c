namespace solreVan.Publishing.Rally
{
    using System;

    /// <summary>
    /// Custom extension to fix up the JSON string to handle a few unhandled characters.
    /// </summary>
    internal static class JsonStringExtension
    {
        #region Public methods
        public static string FixJsonString(this string json)
        {
            return json.Replace("\\", "\\u005c").Replace("\"", "\\u0022");                
        }
        #endregion
    }
}
