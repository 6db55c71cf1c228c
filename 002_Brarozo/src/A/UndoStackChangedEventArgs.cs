namespace A {
    /// <summary>
    /// Provides data for UndoStack observer
    /// </summary>
    internal class UndoStackChangedEventArgs {
        /// <summary>
        /// Null when raised by a registration or Clear; after Undo or Redo, the restored change,
        /// for a batch a reversed copy.
        /// </summary>
        private IChange _lastRestoredChange;

        /// <summary>
        /// Constructs a UndoStackChangedEventArgs instance
        /// </summary>
        public UndoStackChangedEventArgs() { }

        /// <summary>
        /// Gets/sets the last restored change
        /// </summary>
        public IChange LastRestoredChange {
            get {
                return _lastRestoredChange;
            }
            set {
                _lastRestoredChange = value;
            }
        }
    }
}
