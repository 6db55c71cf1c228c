/*
 * Six bit flags from 1 to 32; All is 63, every flag combined.
 */
namespace A {
    internal enum SettingsSections : int {
        Editor = 1,
        Output = 2,
        DefectTrackers = 4,
        Hotkeys = 8,
        Proxy = 16,
        Dropbox = 32,
        All = 63
    }
}
