/*
 * Five capture actions numbered 0 to 4, with Record as zero.
 */
namespace Brarozo.Shell.Models {
    internal enum CaptureAction : int {
        Record = 0,
        Desktop = 1,
        Region = 2,
        LastActiveWindow = 3,
        SelectedArea = 4
    }
}
