/*
 * Holds the shell's user-interface texts as compile-time constants. Most are shown as they stand,
 * some are composite format strings whose placeholders are filled by string.Format, and two are
 * fragments that go around a server message.
 */
namespace Brarozo.Shell
{
    /// <summary>
    /// User-interface texts of the shell.
    /// </summary>
    internal static class Strings
    {
        public const string ProductActivationView_DisplayName = "Product Activation";
        public const string ProductActivationRequired = "This copy needs to be activated before it can be used.";
        public const string ProductActivationMessage = "Activating, please wait...";
        public const string FreeActivationSucceeded = "Thank you for activating your copy.";
        /// <summary>
        /// The {0:MM/dd/yyyy} placeholder expects a DateTime and prints it month first, with a
        /// two-digit month and day and a four-digit year, whatever order the culture uses.
        /// </summary>
        public const string Message_Expire_Date_Text = "Thank you for activating your copy. The licence will expire on {0:MM/dd/yyyy}.";
        /// <summary>
        /// {0} takes the number of days and {1} the plural suffix, so 1 with an empty suffix reads
        /// "within 1 day" and 3 with "s" reads "within 3 days".
        /// </summary>
        public const string ExpirationReminder_Text = "Your licence will expire within {0} day{1}.";
        /// <summary>
        /// Its trailing colon and space, and the leading period of Error_Content, let the two wrap
        /// a server message: this text, then the message, then Error_Content, read as one sentence.
        /// </summary>
        public const string Connection_Server_Error = "The licence server reported an error: ";
        public const string Error_Content = ". Please contact customer support.";
        public const string Register_Activation_Error_Code_Not_Found_Text = "The activation code was not found. Please check it and try again.";
        public const string Register_Activation_Error_Code_Expired_Text = "This activation code has expired.";
        public const string Register_Activation_MaxInstall_Fail_Text = "This activation code has reached its limit of activated computers.";
        public const string Register_Activation_Already_Used_Text = "This activation code is in use. Please register an account to activate another computer with it.";
        public const string WarningDialog_DisplayName = "Warning";
        public const string WarningView_DisplayName = "Deactivate Licence";
        public const string GoLiteFailView_DisplayName = "Internet Connection Problem";
        public const string ForgotPasswordView_DisplayName = "Forgot Password";
        public const string PleaseWait = "Please wait...";
        /// <summary>
        /// {0} takes the e-mail address, as it does in AccountNotFound.
        /// </summary>
        public const string PasswordSent = "A new password has been sent to {0}.";
        public const string AccountNotFound = "There is no account for {0}.";
        public const string OfflineActivationView_DisplayName = "Offline Activation";
        public const string OfflineActivationMailBody = "Please activate the computer described in the attached request.";
        public const string UpdateFailed = "The update could not be downloaded.";
        public const string SnapshotView_ImageCapture_Region_NameValue = "Region";
        public const string SnapshotView_ImageCapture_SelectedArea_NameValue = "Selected area";
        public const string DisplayName_Text = "Save Document";
        public const string DiscardString = "Discard changes";
        public const string DiscardAddition = "Replace";
    }
}
