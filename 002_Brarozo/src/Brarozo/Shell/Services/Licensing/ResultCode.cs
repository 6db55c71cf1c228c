/*
 * Result codes for licensing, account registration and e-mail resending. 200, 407 and 500 match
 * the HTTP numbers for OK, Proxy Authentication Required and Internal Server Error. Most other
 * codes fall in the 500 and 600 ranges, and each code holds a fixed number, so they must not be
 * renumbered.
 */
namespace Brarozo.Shell.Services.Licensing {
    internal enum ResultCode : int {
        Success = 200,
        ServerError = 500,
        UnAuthorized = 501,
        MissingCustomerID = 502,
        MissingEmail = 503,
        MissingPassword = 504,
        MissingSaleOrderNumber = 505,
        MissingNumberOfActivationCode = 506,
        MissingProductName = 507,
        MissingStartDate = 508,
        MissingEndDate = 509,
        InvalidExpirationDate = 510,
        ActivationCodeNotFound = 600,
        TrialLicenseExpired = 601,
        ExceedsInstallationLimit = 602,
        NeedAccountRegistrationToInstallAnotherCopy = 603,
        MissingComputerID = 604,
        MissingActivationCode = 605,
        PasswordNotMatched = 606,
        ProductNotFound = 607,
        LicenseExpired = 608,
        AccountExists = 609,
        AccountNotFound = 610,
        ProductActivationNotFound = 611,
        MissingAccountInformationWhenActivatingOnAnotherMachine = 612,
        ActivationCodeHasBeenAssociatedWithAnotherAccount = 613,
        /// <summary>
        /// The number 700 is also held by ResendingEmail_ErrorEmailNotExisted below, so a code of
        /// 700 compares equal to both names.
        /// </summary>
        SubscriptionLicenseGonnaBeExpired = 700,
        CannotConnectToLicensingServer = 9999,
        ProxyAuthenticationRequired = 407,
        Deactivated = 614,
        LicenseValid = 615,
        Registration_ErrorInvalidPassword = 616,
        Registration_ErrorInvalidEmail = 617,
        Registration_ErrorRegisteredButNotActivated = 618,
        Registration_ErrorUserExists = 619,
        Registration_SucceededRegisteringNewAccount = 620,
        /// <summary>
        /// Because two names share 700, converting 700 to text may give either name, so callers
        /// should compare values, not names.
        /// </summary>
        ResendingEmail_ErrorEmailNotExisted = 700,
        ResendingEmail_ErrorSendingFailed = 800,
    }
}
