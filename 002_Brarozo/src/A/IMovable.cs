/*
 * Moves by an X and Y offset, and flags when moving.
 */
namespace A {
    internal interface IMovable {
        bool IsBeingMoved { get; set; }
        void Move(double offsetX, double offsetY);

    }
}
