// Stand-in for Caliburn v1 (Caliburn.PresentationFramework.ApplicationModel): window manager and
// event aggregator.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Caliburn.PresentationFramework.Invocation;
using Caliburn.PresentationFramework.Screens;
using Caliburn.PresentationFramework.ViewModels;
using Caliburn.PresentationFramework.Views;

namespace Caliburn.PresentationFramework.ApplicationModel
{
    public interface IWindowManager
    {
        void Show(object rootModel);
        void Show(object rootModel, object context);
        bool? ShowDialog(object rootModel);
        bool? ShowDialog(object rootModel, object context);
    }

    /// <summary>Shows a model in its located view, in a window of its own when the view is not one.</summary>
    public class DefaultWindowManager : IWindowManager
    {
        private readonly IViewLocator _viewLocator;
        private readonly IViewModelBinder _binder;

        public DefaultWindowManager(IViewLocator viewLocator, IViewModelBinder viewModelBinder)
        {
            _viewLocator = viewLocator;
            _binder = viewModelBinder;
        }

        public void Show(object rootModel) { ShowWindow(rootModel, null); }
        public void Show(object rootModel, object context) { ShowWindow(rootModel, context); }
        public bool? ShowDialog(object rootModel) { return ShowDialog(rootModel, null); }

        public virtual void ShowWindow(object rootModel, object context)
        {
            CreateWindow(rootModel, false, context).Show();
        }

        public virtual bool? ShowDialog(object rootModel, object context)
        {
            return CreateWindow(rootModel, true, context).ShowDialog();
        }

        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context)
        {
            var view = _viewLocator.Locate(rootModel, null, context);
            var window = view as Window ?? new Window
            {
                Content = view,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            if (!(view is Window) && rootModel is IHaveDisplayName)
                window.SetBinding(Window.TitleProperty, new Binding("DisplayName") { Source = rootModel });
            if (Application.Current != null && Application.Current.MainWindow != window)
            {
                var owner = InferOwnerOf(window);
                if (owner != null && owner != window && owner.IsLoaded) window.Owner = owner;
            }

            var screen = rootModel as Screen;
            if (screen != null)
            {
                screen.IsDialog = isDialog;
                window.Closing += screen.ViewClosing;
                window.Closed += screen.ViewClosed;
            }
            Bind(rootModel, view, context);
            return window;
        }

        protected virtual Page CreatePage(object rootModel, object context)
        {
            var view = _viewLocator.Locate(rootModel, null, context);
            var page = view as Page ?? new Page { Content = view };
            if (rootModel is IHaveDisplayName)
                page.SetBinding(Page.TitleProperty, new Binding("DisplayName") { Source = rootModel });
            Bind(rootModel, view, context);
            return page;
        }

        /// <summary>
        /// Initializes and activates a screen before its view is bound, so that the view's bindings
        /// read the members the screen makes in OnInitialize.
        /// </summary>
        protected void Bind(object rootModel, DependencyObject view, object context)
        {
            var screen = rootModel as Screen;
            if (screen != null) screen.Activate();
            _binder.Bind(rootModel, view, context);
        }

        /// <summary>The active window of the application, else its main window.</summary>
        protected virtual Window InferOwnerOf(Window window)
        {
            if (Application.Current == null) return null;
            return Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w != window)
                ?? Application.Current.MainWindow;
        }
    }

    public interface IHandle<TMessage>
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);
        void Unsubscribe(object subscriber);
        void Publish<TMessage>(TMessage message);
    }

    /// <summary>Sends each published message, on the UI thread, to every subscriber handling its type.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<WeakReference> _subscribers = new List<WeakReference>();

        public void Subscribe(object subscriber)
        {
            lock (_subscribers)
                if (!_subscribers.Any(r => r.Target == subscriber)) _subscribers.Add(new WeakReference(subscriber));
        }

        public void Unsubscribe(object subscriber)
        {
            lock (_subscribers) _subscribers.RemoveAll(r => r.Target == subscriber || !r.IsAlive);
        }

        public void Publish<TMessage>(TMessage message)
        {
            List<IHandle<TMessage>> handlers;
            lock (_subscribers) handlers = _subscribers.Select(r => r.Target).OfType<IHandle<TMessage>>().ToList();
            Execute.OnUIThread(() => handlers.ForEach(h => h.Handle(message)));
        }
    }
}
