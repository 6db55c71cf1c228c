using System.Net;

namespace A {
    internal static class HtmlReplace {
        /// <summary>
        /// Turns HTML entities in a step's text back into plain characters, e.g. "a &amp;amp; b"
        /// into "a &amp; b".
        /// </summary>
        public static string DecodeText(string text) {
            return WebUtility.HtmlDecode(text);
        }
    }
}
