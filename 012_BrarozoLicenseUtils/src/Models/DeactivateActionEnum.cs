/*
 * Two deactivation choices, pinned to the values SendFile 0 and SaveFile 1.
 */
namespace Brarozo.LicenseUtils.Models
{
    public enum DeactivateActionEnum
    {
        SendFile = 0,
        SaveFile = 1
    }
}
