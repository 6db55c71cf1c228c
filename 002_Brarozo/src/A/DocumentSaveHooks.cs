namespace A
{
    using System;

    /// <summary>
    /// Hooks around saving a document: OnSaving() before it is written, OnSaved(path) once it is saved there.
    /// </summary>
    internal static class DocumentSaveHooks
    {
        public static event System.Action Saving;

        public static event Action<string> Saved;

        public static void OnSaving()
        {
            Saving?.Invoke();
        }

        public static void OnSaved(string path)
        {
            Saved?.Invoke(path);
        }
    }
}
