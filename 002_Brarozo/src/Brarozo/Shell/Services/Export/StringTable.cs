namespace Brarozo.Shell.Services.Export
{
    /// <summary>
    /// Hidden string table of the export; its strings are not restored, each id gives a marker.
    /// </summary>
    internal static class StringTable
    {
        internal static string Get(int id)
        {
            return "StringTable#" + id;
        }
    }
}
