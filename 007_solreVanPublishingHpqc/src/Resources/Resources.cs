/*
 * Constant texts for the dependent lists dialog: its title and the messages for rules that fail a
 * check. Those with placeholders are composite format strings whose {0} and {1} take values the
 * caller supplies.
 */
namespace solreVan.Publishing.Hpqc.Resources
{
    /// <summary>
    /// Texts of the dependent lists dialog.
    /// </summary>
    internal static class Resources
    {
        public const string ManageDependentListsVM_TitleFormat = "Dependent Lists of {0}";
        public const string ManageDependentListsVM_EmptyFields = "Rule {0}: choose both a primary and a secondary field.";
        public const string ManageDependentListsVM_DuplicateFields = "Rule {0}: the primary and the secondary field must differ.";
        public const string ManageDependentListsVM_EmptyMatchingRule = "Rule {0}: choose a list for every value of the primary field.";
        /// <summary>
        /// Takes two arguments, one for each rule in the clashing pair.
        /// </summary>
        public const string AddDependentListsVM_InvalidRule = "Rules {0} and {1} link the same pair of fields.";
    }
}
