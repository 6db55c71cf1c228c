/*
 * Dock to left or right, or float; Left is zero.
 */
namespace Brarozo.Shell.Views
{
    public enum DockMode
    {
        Left,
        Right,
        Floating
    }
}
