/*
 * Raisable event source with an on/off switch; it is disposable.
 */
using System;

namespace A {
    internal interface IEventSource : IDisposable {
        void Raise(params object[] args);
        bool IsEnabled { get; set; }
        event ChangeHandler Raised;
    }
}
