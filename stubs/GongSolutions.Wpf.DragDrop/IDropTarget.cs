// Stand-in for GongSolutions.Wpf.DragDrop's IDropTarget and IDropInfo: the handler a drop target
// asks while items are dragged over it and when they are dropped.
using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        /// <summary>Sets Effects (and an adorner) when the drop is accepted; None refuses it.</summary>
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    public interface IDropInfo
    {
        /// <summary>The index in the target's items before which the dragged items go.</summary>
        int InsertIndex { get; }

        DragDropEffects Effects { get; set; }

        /// <summary>An Adorner type with a (UIElement, IDropInfo) constructor, e.g. DropTargetAdorners.Insert.</summary>
        Type DropTargetAdorner { get; set; }
    }
}
