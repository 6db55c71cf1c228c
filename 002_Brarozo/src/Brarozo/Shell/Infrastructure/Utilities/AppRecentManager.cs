using System.Windows;
using System.Windows.Shell;

namespace Brarozo.Shell.Infrastructure.Utilities
{
    /// <summary>
    /// Keeps the document open in the editor on the program's jump list: a saved document is put
    /// there when it becomes current, and taken off when the editor holds an unsaved one or closes.
    /// </summary>
    internal static class AppRecentManager
    {
        private const string Category = "Open document";

        public static void Register(string path)
        {
            var jumpList = GetJumpList();
            jumpList.JumpItems.Clear();
            jumpList.JumpItems.Add(new JumpPath { Path = path, CustomCategory = Category });
            jumpList.Apply();
        }

        public static void Unregister()
        {
            var jumpList = GetJumpList();
            jumpList.JumpItems.Clear();
            jumpList.Apply();
        }

        private static JumpList GetJumpList()
        {
            var jumpList = JumpList.GetJumpList(Application.Current);
            if (jumpList == null)
            {
                jumpList = new JumpList();
                JumpList.SetJumpList(Application.Current, jumpList);
            }

            return jumpList;
        }
    }
}
