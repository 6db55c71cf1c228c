/*
 * Two tasks, pinned to the values ImportLicense 0 and DeactivateOffline 1.
 */
namespace Brarozo.LicenseUtils.Models
{
    public enum TaskEnum
    {
        ImportLicense = 0,
        DeactivateOffline = 1
    }
}
