/*
 * Integer rectangle with a title and a scroll flag for each axis; WindowRegion reads it for point
 * tests and size checks.
 */
using System.Windows;

using Brarozo.Shell.Infrastructure.Utilities;

namespace Brarozo.Shell.Models {
	class AreaRegion {

		/// <summary>
		/// Starts as an empty rectangle at the origin with both scroll flags off; Title stays null.
		/// </summary>
		public AreaRegion () {

			Left = 0;
			Top = 0;
			Width = 0;
			Height = 0;
			IsHorizontalScrollable = false;
			IsVerticalScrollable = false;
		}
		public string Title { get; set; }
		public int Left { get; set; }
		public int Top { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public bool IsHorizontalScrollable { get; set; }
		public bool IsVerticalScrollable { get; set; }	
	}
}
