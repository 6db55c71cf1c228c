/*
 * Three recording states, with Stop as the default zero value.
 */
namespace Brarozo.Shell.ViewModels
{
    public enum RecordStatus
    {
        Stop,
        Recording,
        Pause
    }
}
