namespace A
{
    using System;

    /// <summary>
    /// Hooks around saving a document: A() before it is written, A(path) once it is saved there.
    /// </summary>
    internal static class EH
    {
        public static event System.Action Saving;

        public static event Action<string> Saved;

        public static void A()
        {
            Saving?.Invoke();
        }

        public static void A(string path)
        {
            Saved?.Invoke(path);
        }
    }
}
