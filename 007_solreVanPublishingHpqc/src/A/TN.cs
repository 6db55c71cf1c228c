namespace A
{
    /// <summary>
    /// Hidden string table of this assembly; its strings are not restored, each id gives a marker.
    /// </summary>
    internal static class TN
    {
        internal static string A(int id)
        {
            return "TN#" + id;
        }
    }
}
