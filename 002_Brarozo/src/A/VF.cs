/*
 * Callback that receives an AccountLicense and returns nothing.
 */
namespace A {
    internal delegate void LicenseInfoHandler(AccountLicense licenseInfo);
}
