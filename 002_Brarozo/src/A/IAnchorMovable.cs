/*
 * Anchor moves take the anchor and an X and Y offset.
 */
namespace A {
    internal interface IAnchorMovable {
        void MoveAnchor(object anchor, double offsetX, double offsetY);
        bool IsAnchorBeingMoved { get; set; }
    }
}
