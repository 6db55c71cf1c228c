/*
 * Supplies short marker texts in two ways: A builds one at run time from a numeric id, and the
 * constants give fixed ones chosen by name. Both forms start with DM#, so any text from this class
 * is easy to tell apart from ordinary text on screen or in a report. Nothing is read from files or
 * resources, so the results never depend on culture or on what is installed.
 */
namespace A
{
	/// <summary>
	/// Hidden string table of the program; its strings are not restored, each id gives a marker.
	/// Compiled into solreVan.Core (with MapiMail, which uses it) and seen by Brarozo from there.
	/// </summary>
	internal static class DM
	{
		/// <summary>
		/// Any int is accepted: 42 gives DM#42, 0 gives DM#0 and -7 gives DM#-7, and equal ids
		/// always give equal text.
		/// </summary>
		internal static string A(int id)
		{
			return "DM#" + id;
		}

		// Named entries the PDF report uses (solreVan.Publishing.Pdf); each gives its marker.
		internal const string A01f817b8785b4e19ac14e5b7b9d0e331 = "DM#A01f817b8785b4e19ac14e5b7b9d0e331";
		/// <summary>
		/// Each value is DM# followed by the constant's own name, as the first entry shows; a new
		/// entry keeps that same pattern.
		/// </summary>
		internal const string A13c71fd800b94c3ca35462cdb7e3bded = "DM#A13c71fd800b94c3ca35462cdb7e3bded";
		internal const string A1c16685d9a1b46eea110182261581cdb = "DM#A1c16685d9a1b46eea110182261581cdb";
		internal const string A224f5b40be2c4c1eafc11455466e51b0 = "DM#A224f5b40be2c4c1eafc11455466e51b0";
		internal const string A33e2e18abcac40e8920206ec1c81aedf = "DM#A33e2e18abcac40e8920206ec1c81aedf";
		internal const string A38c15340211645cd9c34c3121f998002 = "DM#A38c15340211645cd9c34c3121f998002";
		internal const string A3d42aa8ef9224234881d3fe335dcb43f = "DM#A3d42aa8ef9224234881d3fe335dcb43f";
		internal const string A57cdeeea120147ff9012ab52dbe55cef = "DM#A57cdeeea120147ff9012ab52dbe55cef";
		internal const string A58611843102f43fe94b74b832e54693e = "DM#A58611843102f43fe94b74b832e54693e";
		internal const string A59fbffabc8224fdeaf28bfd133618403 = "DM#A59fbffabc8224fdeaf28bfd133618403";
		internal const string A5de9657b52ff4f60a6d62bd7e3112c73 = "DM#A5de9657b52ff4f60a6d62bd7e3112c73";
		internal const string A62c8b1d3d4b240f2ae3939d75998a998 = "DM#A62c8b1d3d4b240f2ae3939d75998a998";
		internal const string A807e3287727d4f078b8253b78e0a55c4 = "DM#A807e3287727d4f078b8253b78e0a55c4";
		internal const string A903a41484b0e481eb985a8e6e2327a0b = "DM#A903a41484b0e481eb985a8e6e2327a0b";
		internal const string Aa1a40d964e094b118e2ba8c91f291079 = "DM#Aa1a40d964e094b118e2ba8c91f291079";
		internal const string Aa30aab99e4e1468e9c9fbec9b46fb30e = "DM#Aa30aab99e4e1468e9c9fbec9b46fb30e";
		internal const string Aa3225f272a7c421eb793511e2b0d30f1 = "DM#Aa3225f272a7c421eb793511e2b0d30f1";
		internal const string Aa7869de3e29c430786d1a3772c7aac58 = "DM#Aa7869de3e29c430786d1a3772c7aac58";
		internal const string Aadfc9a3059e54fc3bdd2d495faefc3b6 = "DM#Aadfc9a3059e54fc3bdd2d495faefc3b6";
		internal const string Aaf2f041c59fa432896107894d71d6693 = "DM#Aaf2f041c59fa432896107894d71d6693";
		internal const string Ab0658657c6d8466ab658eba4f571eb9c = "DM#Ab0658657c6d8466ab658eba4f571eb9c";
		internal const string Ac072b0a26e534fe69d95f8e6e489b92c = "DM#Ac072b0a26e534fe69d95f8e6e489b92c";
		internal const string Ac4811c69162a407eb840af76bd1b28d2 = "DM#Ac4811c69162a407eb840af76bd1b28d2";
		internal const string Acf648e4f157042ee828207c01db1367c = "DM#Acf648e4f157042ee828207c01db1367c";
		internal const string Ad425d37bab6742d0b0c2bb82f047b287 = "DM#Ad425d37bab6742d0b0c2bb82f047b287";
		internal const string Added6b0efbf08642dcac5aa3d745e86954 = "DM#Added6b0efbf08642dcac5aa3d745e86954";
		internal const string Ae1e828798ff441ed9c6d618545b159bb = "DM#Ae1e828798ff441ed9c6d618545b159bb";
		internal const string Ae424a8497c5b414f9a72dda70b09ae37 = "DM#Ae424a8497c5b414f9a72dda70b09ae37";
		internal const string Aeb3bf8b0920a41d9be765ca1870fc70b = "DM#Aeb3bf8b0920a41d9be765ca1870fc70b";
		/// <summary>
		/// Entries run in ordinal order of their names. As constants, their values are built into
		/// the using code when it is compiled, so a changed value shows only after that code is
		/// rebuilt.
		/// </summary>
		internal const string Afd7ac334b52b4768aa698f659dbd8a717 = "DM#Afd7ac334b52b4768aa698f659dbd8a717";
	}
}
