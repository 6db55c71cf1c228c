/*
 * Four capture scopes as unsigned values, with Default as zero.
 */
namespace Brarozo.Shell.Services.Capturing
{
    public enum ScreenCaptureMode : uint
    {
        Default,
        ActiveWindow,
        ApplicationWindows,
        WholeDekstop
    }
}
