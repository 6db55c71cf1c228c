/*
 * Three quality levels ordered from High down to Low.
 */
namespace Brarozo.Shell.Models
{
    public enum ImageQuality
    {
        High,
        Medium,
        Low
    }
}
