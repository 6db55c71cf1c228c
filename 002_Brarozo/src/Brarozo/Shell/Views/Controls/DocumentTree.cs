/*
 * A tree view of a document's screens. Each top-level item is wrapped in a ScreenTree container,
 * and the tree's selection is copied into the bindable SelectedObject property. Setting IsHadFocus
 * to true pulls keyboard focus into the tree. Up, Down, Home and End are forwarded to the
 * DocumentViewModel in DataContext so that it reselects a screen. TraceStepsTree only loads its
 * XAML.
 */
namespace Brarozo.Shell.Views.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Brarozo.Shell.ViewModels;
    using Caliburn.PresentationFramework;
	using System.Windows.Controls.Primitives;
    using System.Linq.Expressions;
    using Brarozo.Shell.App;
    
    /// <summary>
    /// Interaction logic for TraceStepsTree.xaml
    /// </summary>
    public partial class TraceStepsTree : UserControl
    {
        public TraceStepsTree()
        {
            this.InitializeComponent();
        }
    }
    /*
     + Vertical Step Tree
     */
    class DocumentTree : TreeView
    {
        /// <summary>
        /// Backs IsHadFocus. Its change callback runs only when the value actually changes, and
        /// only a change to true moves focus.
        /// </summary>
        public static readonly DependencyProperty IsHadFocusProperty;
        /// <summary>
        /// Direct cast: the key handlers below need DataContext to be a DocumentViewModel, and any
        /// other non-null type throws InvalidCastException here.
        /// </summary>
        public DocumentViewModel Document
        {
            get { return (DocumentViewModel)DataContext; }
        }
        public static readonly DependencyProperty SelectedObjectProperty;

        public object SelectedObject 
        { 
            get { return base.GetValue(SelectedObjectProperty); }
            set { base.SetValue(SelectedObjectProperty, value); }
        }

        static DocumentTree()
        {
            // On a change to true, the tree focuses itself unless it already has keyboard focus. A
            // change to false does nothing here.
            IsHadFocusProperty = DependencyProperty.Register("IsHadFocus", typeof(bool), typeof(DocumentTree), new UIPropertyMetadata(false, delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
            {
                DocumentTree tree =(DocumentTree) sender;
                if ((bool)e.NewValue)
                {
                    if (!tree.IsKeyboardFocused)
                    {
                        tree.Focus();
                    }
                }
            }));
            SelectedObjectProperty = DependencyProperty.Register("SelectedObject", typeof(object), typeof(DocumentTree), new UIPropertyMetadata(null));
            // Makes WPF look up the default style keyed by DocumentTree instead of the one for
            // TreeView.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DocumentTree),new FrameworkPropertyMetadata(typeof(DocumentTree)));
        }

        public bool IsHadFocus
        {
            get { return (bool)GetValue(IsHadFocusProperty); }
            set { this.SetValue(IsHadFocusProperty, value); }
        }
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ScreenTree();
        }
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ScreenTree;
        }
        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            // ContainerFromItem only resolves items of this tree's own generator, meaning
            // top-level screens. It returns null for nested steps or containers not yet generated,
            // and then nothing is scrolled.
            FrameworkElement frameworkElement = this.ItemContainerGenerator.ContainerFromItem(e.NewValue) as FrameworkElement;
            if (frameworkElement!=null)
            {
                frameworkElement.BringIntoView();
            }
            // Reference comparison on object, so re-selecting the same instance does not write
            // SelectedObject again or notify its bindings.
            if (e.NewValue != SelectedObject)
            {
                SelectedObject = e.NewValue;
            }
        }
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Resetting to false while the tree element itself still holds logical focus lets a
            // later set to true fire the change callback again.
            if (this.IsFocused)
                this.IsHadFocus = false;
        }
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
         
            // Handled on key up, after the arrow key has already moved the tree's selection. The
            // document then works from the new position when reselecting.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                this.Document.FilterActiveScreensAll(false);
                this.Document.SelectScreen(this.Document.GetSelectedScreen());
            }
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Home and End are handled after the base TreeView handling and jump to the document's
            // first or last active screen.
            if (e.Key == Key.Home)
            {
                this.Document.SelectFirstActiveScreen();
            }
            else if (e.Key == Key.End)
            {
                this.Document.SelectLastActiveScreen();
            }             
        }
    }
}
