using Brarozo.Shell.Services.Undo;

namespace A {
    /// <summary>
    /// An entry on the undo or redo stack: a single Change or a Checkpoint batch of them.
    /// </summary>
    internal interface IChange {
        ChangeType ChangeType { get; }
    }
}
