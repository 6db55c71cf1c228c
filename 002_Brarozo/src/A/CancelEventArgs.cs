using System;

namespace A {
	/// <summary>
	/// Represents CancelEventArgs for UndoStack
    /// </summary>
	internal class CancelEventArgs : Exception {
		/// <summary>
		/// Constructs a CancelEventArgs instance
		/// </summary>
		public CancelEventArgs() { }
	}
}
