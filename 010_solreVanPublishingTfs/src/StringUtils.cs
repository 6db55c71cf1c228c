/*
 * Extension that rewrites publishing markers into ButtonUtils values and replaces some typographic
 * characters before the text is stored on a work item.
 */
using System;
using solreVan.Publishing.Contracts;

namespace solreVan.Publishing.Tfs {
    public static class StringUtils {
        public static string FormatForTfs(this string text) {
            // Replacements run in order: Heading3 markers are dropped, NewLine markers become
            // Environment.NewLine, and the en dash, bullet, right single quote and non-breaking
            // space become ASCII characters.
            return text.Replace(Markers.Heading1, ButtonUtils.LEVEL1A_BUTTON)
                       .Replace(Markers.Heading2, ButtonUtils.LEVEL2A_BUTTON)
                       .Replace(Markers.Heading3, "")
                       .Replace(Markers.Note, ButtonUtils.NOTE_BUTTON)
                       .Replace(Markers.NewLine, Environment.NewLine).Replace('–', '-')
                       .Replace('•', '*')
                       .Replace('’', '\'')
                       .Replace('\u00A0', ' ');
        }
    }
}
