namespace Brarozo.Shell
{
    /// <summary>
    /// Hidden string tables of the shell; their strings are not restored, each id gives a marker.
    /// </summary>
    internal static class MultiLanguageString
    {
        public static string GetString(int id)
        {
            return "MLS#" + id;
        }
    }

    internal static class solrevan
    {
        public static string Get(string id)
        {
            return "solrevan#" + id;
        }
    }
}
