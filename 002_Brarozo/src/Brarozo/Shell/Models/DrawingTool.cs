/*
 * Drawing tools numbered 0 to 7, with None as zero.
 */
namespace Brarozo.Shell.Models {
    internal enum DrawingTool : int {
        None = 0,
        Callout = 1,
        Rectangle = 2,
        Text = 3,
        Ellipse = 4,
        Arrow = 5,
        Blackout = 6,
        Crop = 7
    }
}
