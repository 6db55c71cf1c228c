/*
 * Four edges numbered 0 to 3, with Unknown set to -1.
 */
namespace A {
    internal enum DockEdge : int {
        Unknown = -1,
        Left = 0,
        Top = 1,
        Right = 2,
        Bottom = 3
    }
}
