/*
 * LicenseValidator.Validate switches on Status, shows Message for unlisted statuses and reads
 * LicenseInfo.DaysToExpiration.
 */
using A;
namespace A
{
    internal class LicenseValidationResult
    {
        public LicenseValidationResult()
        {
        }

        public SF Status { get; set; }
        public string Message { get; set; }
        public AccountLicense LicenseInfo { get; set; }
    }
}
