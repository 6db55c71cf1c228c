using System;
using System.ComponentModel;
using System.Windows;
using Caliburn.PresentationFramework.Screens;

namespace Brarozo.Shell.Infrastructure.CaliburnExtensions
{
    /// <summary>
    /// A screen shown in a window of type TView. OnClosing runs when the window is about to close
    /// and may cancel it; OnClosed runs once it has closed.
    /// </summary>
    public class BaseWindowViewModel<TView> : Screen where TView : Window
    {
        public TView View { get; private set; }

        /// <summary>
        /// The window that owns this one, if any.
        /// </summary>
        public Window Owner
        {
            get { return View == null ? null : View.Owner; }
            set { if (View != null) View.Owner = value; }
        }

        protected override void OnViewAttached(object view, object context)
        {
            View = (TView)view;
            base.OnViewAttached(view, context);
        }

        protected override void OnViewClosing(object sender, CancelEventArgs e)
        {
            base.OnViewClosing(sender, e);
            if (!e.Cancel) OnClosing(sender, e);
        }

        protected override void OnViewClosed(object sender, EventArgs e)
        {
            OnClosed(sender, e);
            Dispose();
        }

        /// <summary>
        /// Releases what the model holds for its view, once the window has closed.
        /// </summary>
        public virtual void Dispose()
        {
        }

        protected virtual void OnClosing(object sender, CancelEventArgs e)
        {
        }

        protected virtual void OnClosed(object sender, EventArgs e)
        {
            base.OnViewClosed(sender, e);
        }
    }
}
