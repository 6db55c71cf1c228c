using Brarozo.Shell.Services.Undo;
using System.Collections.Generic;

namespace A {
    /// <summary>
    /// Represents a batch change
    /// </summary>
    internal class Checkpoint : Stack<IChange>, IChange {
        // Constructors
        /// <summary>
        /// Constructs a Checkpoint instance
        /// </summary>
        public Checkpoint() { }

        /// <summary>
        /// Constructs a Checkpoint instance
        /// </summary>
        /// <param name="collection">The collection of changes to be added</param>
        public Checkpoint(IEnumerable<IChange> collection) : base(collection) { }

        // Properties
        /// <summary>
        /// Gets change type
        /// </summary>
        public ChangeType ChangeType {
            // A batch is both a stack of changes and a change itself, so it can sit on the undo or
            // redo stack; popping yields its newest change first.
            get {
                return ChangeType.Batch;
            }
        }
    }
}
