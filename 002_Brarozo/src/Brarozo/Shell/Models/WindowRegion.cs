/*
 * A window handle paired with its screen rectangle and a list of child regions, forming a tree.
 * Contains tests a point against the rectangle, edges included. IsValid rejects a missing
 * rectangle or one with zero width or height.
 */
using System;
using System.Windows;
using System.Collections.Generic;

using Brarozo.Shell.Infrastructure.Utilities;

namespace Brarozo.Shell.Models {

	class WindowRegion {
		
		public WindowRegion () {
			// Created here so children can be added at once without a null check.
			ChildrenWindowRegions = new List<WindowRegion> ();
		}

		public IntPtr Handle { get; set; }
		public AreaRegion Region { get; set; }
		public List<WindowRegion> ChildrenWindowRegions { get; set; }

		public bool Contains (Point point) {

			// point is valid only when x and y are contained in the region
			if (Region.Left <= point.X && Region.Left + Region.Width >= point.X) {
				if (Region.Top <= point.Y && Region.Top + Region.Height >= point.Y)
					return true;
			}

			return false;
		}

		public bool IsValid () {

			return Region != null &&
				!DoubleUtils.AreClose (Region.Width, 0) &&
				!DoubleUtils.AreClose (Region.Height,0);
		}
	}
}
