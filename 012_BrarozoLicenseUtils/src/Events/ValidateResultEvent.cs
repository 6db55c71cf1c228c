/*
 * Declares an empty internal event class with no members.
 */
namespace Brarozo.LicenseUtils.Events
{
    internal class ValidateResultEvent
    {
    }
}
