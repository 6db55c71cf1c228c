/*
 * Three picker targets: fill, border and text, Fill as zero.
 */
namespace Brarozo.Shell.Views.Controls
{
    public enum PickerType
    {
        Fill,
        Border,
        Text
    }
}
