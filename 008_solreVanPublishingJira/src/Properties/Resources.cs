/*
 * Constant texts for the custom field dialog: titles, a progress line and error messages. Those
 * containing {0} are composite format strings that take the field name.
 */
namespace solreVan.Publishing.Jira.Properties
{
    /// <summary>
    /// Texts of the custom field dialog.
    /// </summary>
    internal static class Resources
    {
        public const string FIELD_NEW_DLG_TITLE = "Add Custom Field";
        public const string FIELD_EDIT_DLG_TITLE = "Edit Custom Field";
        public const string VALIDATE_CUSTOMFIELD_PROGRESS = "Looking up the custom field...";
        /// <summary>
        /// The escaped quotes make the field name appear inside double quotes in the shown text.
        /// </summary>
        public const string VALIDATE_CUSTOMFIELD_FAILED = "JIRA has no field named \"{0}\" for this project and issue type.";
        public const string FIELD_EXISTS_ERROR = "A field with this name already exists.";
        public const string FIELD_RESERVED_ERROR = "\"{0}\" is the name of a standard field.";
    }
}
