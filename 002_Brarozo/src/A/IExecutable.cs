/*
 * A single parameterless Execute method, for runnable actions.
 */
namespace A {
    internal interface IExecutable {
        void Execute();
    }
}
