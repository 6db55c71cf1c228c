using System.Windows;
using System.Windows.Controls;

namespace Brarozo.Shell.Views.Controls
{
    /// <summary>
    /// The 160 x 60 watermark block a free version shows in the screenshot's bottom-right corner.
    /// </summary>
    internal class WatermarkOffset : Control
    {
        static WatermarkOffset()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WatermarkOffset), new FrameworkPropertyMetadata(typeof(WatermarkOffset)));
        }

        public WatermarkOffset()
        {
            Width = 160;
            Height = 60;
            IsHitTestVisible = false;
        }

        public double Left
        {
            get { return Canvas.GetLeft(this); }
            set { Canvas.SetLeft(this, value); }
        }

        public double Top
        {
            get { return Canvas.GetTop(this); }
            set { Canvas.SetTop(this, value); }
        }
    }
}
