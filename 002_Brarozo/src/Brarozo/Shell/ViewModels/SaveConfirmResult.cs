/*
 * Save prompt answers numbered 0 to 3, with Save as zero.
 */
namespace Brarozo.Shell.ViewModels {
    public enum SaveConfirmResult : int {
        Save = 0,
        Discard = 1,
        Append = 2,
        Cancel = 3
    }
}
