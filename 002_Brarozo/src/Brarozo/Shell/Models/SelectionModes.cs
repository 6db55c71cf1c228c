/*
 * Integer codes from zero to five, one for each mode from Editor to Dropbox.
 */
namespace Brarozo.Shell.Models {
	class SelectionModes {

		public const int Editor = 0;
		public const int Output = 1;
		public const int DefectTrackers = 2;
		public const int Hotkeys = 3;
		public const int Proxy = 4;
		public const int Dropbox = 5;

	}
}
