/*
 * Shows, inside a bordered annotation, the part of another visual that lies under the annotation's
 * own rectangle. The constructor stores that visual and sets the VisualBrush to aliased, cached
 * rendering with absolute Viewbox units and a Viewport covering the whole target. After the
 * template is applied, the brush becomes the background of the PART_VisualBrush border and its
 * Viewbox is set from Left, Top, Width and Height. A LayoutUpdated handler repeats that step after
 * each layout pass, so the shown region follows moves and resizes.
 */
using System;
using Brarozo.Shell.Views.Editor;
using Brarozo.Shell.ViewModels;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Brarozo.Shell.Infrastructure.Utilities;

namespace Brarozo.Shell.Views.Editor
{
    internal class BlackoutView : Brarozo.Shell.Views.Editor.AnnotationView
    {
        #region Properties

      
        public static readonly DependencyProperty VisualProperty = DependencyProperty.Register("Visual", typeof(Visual), typeof(BlackoutView), new UIPropertyMetadata(null));
        public static readonly DependencyProperty IsDrawingProperty = DependencyProperty.Register("IsDrawing", typeof(Boolean), typeof(BlackoutView), new UIPropertyMetadata(false));
        #endregion

        static BlackoutView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BlackoutView), new FrameworkPropertyMetadata(typeof(BlackoutView)));
        }

        #region Constructor & Destructor

        private readonly VisualBrush _visualBrush = new VisualBrush();

        public BlackoutView(BlackoutViewModel vm, Visual visual)
            : base(vm)
        {
            Visual = visual;

            RenderOptions.SetEdgeMode(_visualBrush, EdgeMode.Aliased);
            RenderOptions.SetCachingHint(_visualBrush, CachingHint.Cache);
            // Absolute units mean the Viewbox is given in the source visual's own coordinates, so
            // the view's Left and Top can be used as they are.
            _visualBrush.ViewboxUnits = BrushMappingMode.Absolute;
            _visualBrush.ViewportUnits = BrushMappingMode.RelativeToBoundingBox;
            // A Viewport of 0,0,1,1 relative to the bounding box stretches the Viewbox contents
            // over the whole border.
            _visualBrush.Viewport = new Rect(0, 0, 1, 1);
        }

        #endregion

        #region Visual

        public Visual Visual
        {
            get { return (Visual)GetValue(VisualProperty); }
            set { SetValue(VisualProperty, value); }
        }

        #endregion

        #region IsDrawing

        public bool IsDrawing
        {
            get { return (bool)GetValue(IsDrawingProperty); }
            set { SetValue(IsDrawingProperty, value); }
        }

        #endregion

        #region Private

        private Border _visualBrushBoarder;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _visualBrushBoarder = (Border)Template.FindName("PART_VisualBrush", this);

            UpdateBoarder();

            this.LayoutUpdated += delegate { UpdateViewBoxAndRect(); };
        }

        private void UpdateBoarder()
        {
            // A Visual that is null or not a FrameworkElement leaves the border's template
            // background in place.
            if (!(Visual is FrameworkElement)) return;

            _visualBrush.Visual = (FrameworkElement)Visual;
            _visualBrushBoarder.Background = _visualBrush;

            UpdateViewBoxAndRect();
        }

        private void UpdateViewBoxAndRect()
        {
            if (Visual == null) return;

            // Example: Left 10, Top 20, Width 100, Height 50 give Viewbox (10, 20, 100, 50), so
            // that 100 by 50 area of the source fills the border.
            _visualBrush.Viewbox = new Rect { X = Left, Y = Top, Width = Width, Height = Height };
        }

        #endregion
    }
}
