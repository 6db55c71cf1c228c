using System;

namespace Brarozo.Shell.Services
{
    /// <summary>
    /// Tracks whether the open document has changes not yet saved (the editor's save prompt and
    /// Save command ask it).
    /// </summary>
    internal interface IEventAggregationService
    {
        bool Changed { get; set; }

        /// <summary>
        /// Raised with the new value whenever Changed flips.
        /// </summary>
        event EventHandler<bool> ChangedStateChanged;

        /// <summary>
        /// Forgets the changes of the document that is being replaced by the given one.
        /// </summary>
        void ClearHistory(object document);
    }
}
