namespace A
{
	/// <summary>
	/// Hidden string table of the program; its strings are not restored, each id gives a marker.
	/// Compiled into solreVan.Core (with MapiMail, which uses it) and seen by Brarozo from there.
	/// </summary>
	internal static class DM
	{
		internal static string A(int id)
		{
			return "DM#" + id;
		}
	}
}
