/*
 * Constant texts for the VersionOne field dialogs: titles, validation prompts and load messages.
 * The using brings in the view models whose FieldsSettingsEndpoint constant supplies the settings
 * key below.
 */
using solreVan.Publishing.VersionOne.ViewModels;

namespace solreVan.Publishing.VersionOne
{
    /// <summary>
    /// Texts of the field dialogs.
    /// </summary>
    internal static class Messages
    {
        public const string CustomFieldViewModel_Title_AddField = "Add Custom Field";
        /// <summary>
        /// These validation texts are plain sentences with no placeholders, unlike the reload
        /// message below.
        /// </summary>
        public const string AddCustomField_Validation_EmptyName = "Please enter the field name.";
        public const string AddCustomField_Validation_EmptySystemName = "Please enter the field's system name.";
        public const string AddCustomField_Validation_EmptyListType = "Please enter the list type of the drop-down.";
        public const string AddCustomField_Validation_DuplicateField = "A field with this name and system name already exists.";
        public const string ManageFieldsViewModel_Title = "Manage Fields";
        public const string ManageFieldsViewModel_LoadField_Excception = "The fields of this project could not be loaded.";
        /// <summary>
        /// A composite format string; the caller supplies {0}, which the sentence names as what was
        /// reloaded.
        /// </summary>
        public const string Reload_LoadingComplete = "The values of {0} were reloaded from VersionOne.";
        // The key BuildFieldViewModels reads the project's fields from.
        public const string ManageFieldsViewModel_Settings_Key = FieldViewModelUtils.FieldsSettingsEndpoint;
    }
}
