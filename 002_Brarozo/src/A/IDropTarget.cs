/*
 * Drop targets take a WJ on drag-over and on drop.
 */
namespace A {
    internal interface IDropTarget {
        void DragOver(WJ dropInfo);
        void Drop(WJ dropInfo);
    }
}
