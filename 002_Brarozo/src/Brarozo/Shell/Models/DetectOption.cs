/*
 * Two detection options, Auto first and HTTP second.
 */
namespace Brarozo.Shell.Models
{
    public enum DetectOption
    {
        Auto,
        HTTP
    }
}
