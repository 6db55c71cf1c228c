/*
 * Three edit modes numbered 0 to 2, with View as zero.
 */
namespace Brarozo.Shell.ViewModels {
    internal enum EditMode : int {
        View = 0,
        Edit = 1,
        Add = 2
    }
}
