using A;

namespace Brarozo.Shell.App
{
    internal static partial class Global
    {
        /// <summary>
        /// The one undo stack every edit is recorded on.
        /// </summary>
        public static UndoStack Undo { get; } = new UndoStack();
    }
}
