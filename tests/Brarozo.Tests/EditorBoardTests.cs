using System.Windows;
using Brarozo.Shell.Models;
using Xunit;

namespace Brarozo.Tests
{
    public class EditorBoardTests
    {
        [Fact]
        public void SnapshotCropRegionHitsItsEdgesAndRefusesAnEmptyArea()
        {
            // The snapshot window highlights a detected region under the mouse and crops only a
            // valid one; the region's edges count as inside.
            var region = new WindowRegion { Region = new AreaRegion { Left = 10, Top = 20, Width = 5, Height = 5 } };
            Assert.True(region.Contains(new Point(10, 25)));
            Assert.True(region.Contains(new Point(15, 25)));
            Assert.False(region.Contains(new Point(15.5, 25)));
            Assert.True(region.IsValid());

            region.Region.Height = 0;
            Assert.False(region.IsValid());
        }
    }
}
