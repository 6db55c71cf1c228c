/*
 * Three indicator states, with Blinking as the default zero value.
 */
namespace Brarozo.Shell.Views.Controls
{
    public enum IndicatorStatus
    {
        Blinking,
        Stop,
        Pause
    }
}
