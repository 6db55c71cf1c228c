/*
 * Hook callback taking a code, wParam and lParam, returning an int.
 */
namespace Brarozo.Shell.Views.Support
{
    public delegate int LowLevelKeyboardDelegate(int nCode, int wParam, int lParam);
}
