using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace Brarozo.Shell.Views.Editor
{
    /// <summary>
    /// This type is a replacement to the Grid type.
    ///    The original Grid type applies a clip geometry which prevents the annotations'
    /// elements from rendering outside the clip gemoetry.
    ///    We apply no clip geometry here to ensure that the elements are able to render regardless
    /// of their relative position to the base image.
    /// </summary>
    internal class Group : Grid
    {

        /// <summary>
        /// A null clip holds for every slot size, so children extending past the grid's bounds,
        /// such as those with negative margins, stay visible.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            // Suppress the default behavior - by not clipping the group
            return null;
        }
    }
}
