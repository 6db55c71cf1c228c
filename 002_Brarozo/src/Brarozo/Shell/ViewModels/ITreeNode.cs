/*
 * Tree node contract: selected, editing and expanded state, adding a child, editing, deleting and
 * moving up or down, each move and the add paired with a Can property, plus PropertyChanged.
 */
using System.ComponentModel;

namespace Brarozo.Shell.ViewModels {
    internal interface ITreeNode {
        bool IsSelected { get; set; }
        bool IsEditing { get; set; }
        bool IsExpanded { get; set; }
        bool CanAddChild { get; }
        void AddChild();
        void Edit();
        void Delete();
        bool CanBeMovedUp { get; }
        bool CanBeMovedDown { get; }
        void MoveUp();
        void MoveDown();
        event PropertyChangedEventHandler PropertyChanged;
    }
}
