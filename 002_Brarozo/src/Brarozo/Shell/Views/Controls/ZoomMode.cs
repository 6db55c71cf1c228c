/*
 * Three zoom modes numbered 0 to 2, with Normal as zero.
 */
namespace Brarozo.Shell.Views.Controls {
    internal enum ZoomMode : int {
        Normal = 0,
        Fit = 1,
        Full = 2
    }
}
