/*
 * Three parameterless event delegates, for events, screens and steps arriving.
 */
namespace Brarozo.Shell.Services.Capturing
{
    public delegate void EventArrivedEventHandler();

    public delegate void ScreenArrivedEventHandler();

    public delegate void StepArrivedEventHandler();
}
