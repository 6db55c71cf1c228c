/*
 * Places a control template over an arrow annotation so its start and end handles can be shown and
 * dragged. ArrowPointAdorner hosts one ArrowPointChrome as its only visual child, gives it the
 * adorned control as DataContext and arranges it over the whole adorned area. When the chrome's
 * template is applied, it looks up the two ProxyThumb parts and the two Ellipse parts and stores
 * them on the A.ArrowAnnotation taken from its DataContext. Only after that does it call
 * SetThumbs, so that call sees the new parts.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.ViewModels;

namespace Brarozo.Shell.Views.Editor
{
    public class ArrowPointAdorner: System.Windows.Documents.Adorner
    {  
        private readonly VisualCollection visualChildren;
        private readonly ArrowPointChrome chrome;

        public ArrowPointAdorner(Control adornedElement): base(adornedElement)
        {
            this.SnapsToDevicePixels = true;

            // Instantiate the visual child and set its data context.
            chrome = new ArrowPointChrome();
            // OnApplyTemplate of the chrome casts this DataContext to A.ArrowAnnotation, so the
            // adorned control must be of that type or the cast throws.
            chrome.DataContext = adornedElement;

            // Add the visual child to the visual collection.
            visualChildren = new VisualCollection(this);
            visualChildren.Add(chrome);
        }

        protected override int VisualChildrenCount
        {
            get { return visualChildren.Count; }
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size arrangeBounds)
        {
            // The chrome is stretched over the whole adorner area rather than measured to its own
            // size.
            chrome.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override Visual GetVisualChild(int index)
        {
            return visualChildren[index];
        }
    }

    public class ArrowPointChrome : Control
    {  
        static ArrowPointChrome()
        {           
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ArrowPointChrome), new FrameworkPropertyMetadata(typeof(ArrowPointChrome)));
        }

        public ArrowPointChrome()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var startThumb = (ProxyThumb)this.Template.FindName("PART_StartThumb", this);
            var endThumb = (ProxyThumb)this.Template.FindName("PART_EndThumb", this);
            var startThumbEllipse = (Ellipse)this.Template.FindName("PART_StartThumbEllipse", this);
            var endThumbEllipse = (Ellipse)this.Template.FindName("PART_EndThumbEllipse", this);

            var model = (A.ArrowAnnotation)this.DataContext;

            model.StartThumb = startThumb;
            model.EndThumb = endThumb;
            model.StartThumbEllipse = startThumbEllipse;
            model.EndThumbEllipse = endThumbEllipse;

            model.SetThumbs();
        }
    }
}
