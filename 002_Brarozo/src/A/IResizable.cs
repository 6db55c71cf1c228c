/*
 * Exposes bounds and minimum sizes; Resize takes new left, top, width and height together, plus a
 * resizing flag.
 */
using System.Windows;

namespace A {
    internal interface IResizable {
        double Left { get; }
        double Top { get; }
        double Width { get; }
        double Height { get; }
        double MinHeight { get; }
        double MinWidth { get; }
        bool IsBeingResized { get; set; }
        void Resize(double left, double top, double width, double height);
    }
}
