/*
 * Exposes a read-only string icon URI and nothing else.
 */
namespace A {
    internal interface IHasIconUri {
        string IconUri { get; }
    }
}
