// Stand-in for Caliburn v1 (Caliburn.PresentationFramework.Screens): screens, their lifecycle
// and conductors. Views are held as object so view models load without WPF.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Caliburn.PresentationFramework;
using Caliburn.PresentationFramework.Views;

namespace Caliburn.PresentationFramework.Screens
{
    public interface IHaveDisplayName
    {
        string DisplayName { get; set; }
    }

    public interface IScreen : IHaveDisplayName, INotifyPropertyChanged
    {
        bool IsActive { get; }
        object Parent { get; set; }
        void Activate();
        void Deactivate(bool close);
        bool CanClose();
        void TryClose();
    }

    public interface IConductor
    {
        void CloseItem(object item);
    }

    public class Screen : PropertyChangedBase, IScreen
    {
        private static readonly object DefaultContext = new object();
        private readonly Dictionary<object, object> _views = new Dictionary<object, object>();
        private string _displayName;

        /// <summary>Set by the window manager when the view is a modal window.</summary>
        internal bool IsDialog;

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; NotifyOfPropertyChange("DisplayName"); }
        }

        public bool IsActive { get; private set; }
        public bool IsInitialized { get; private set; }
        public object Parent { get; set; }

        public void Activate()
        {
            if (IsActive) return;
            if (!IsInitialized)
            {
                IsInitialized = true;
                OnInitialize();
            }
            IsActive = true;
            OnActivate();
        }

        public void Deactivate(bool close)
        {
            if (!IsActive && !close) return;
            IsActive = false;
            OnDeactivate(close);
        }

        public virtual bool CanClose()
        {
            return true;
        }

        protected virtual void OnInitialize() { }
        protected virtual void OnActivate() { }
        protected virtual void OnDeactivate(bool close) { }

        public void AttachView(object view, object context)
        {
            _views[context ?? DefaultContext] = view;
            OnViewAttached(view, context);
        }

        public object GetView(object context)
        {
            object view;
            _views.TryGetValue(context ?? DefaultContext, out view);
            return view;
        }

        protected virtual void OnViewAttached(object view, object context) { }
        protected virtual void OnViewLoaded(object view) { }

        protected virtual void OnViewClosing(object sender, CancelEventArgs e)
        {
            if (!CanClose()) e.Cancel = true;
        }

        protected virtual void OnViewClosed(object sender, EventArgs e)
        {
            Deactivate(true);
        }

        internal void ViewLoaded(object view) { OnViewLoaded(view); }
        internal void ViewClosing(object sender, CancelEventArgs e) { OnViewClosing(sender, e); }
        internal void ViewClosed(object sender, EventArgs e) { OnViewClosed(sender, e); }

        public void TryClose()
        {
            TryClose(null);
        }

        /// <summary>Closes this screen in its conductor, or closes its window (as a dialog, with the result).</summary>
        public void TryClose(bool? dialogResult)
        {
            var conductor = Parent as IConductor;
            if (conductor != null)
            {
                conductor.CloseItem(this);
                return;
            }
            var view = GetView(null);
            if (view != null)
                ViewHelper.Close(view, IsDialog ? dialogResult : null);
        }
    }

    public abstract class ConductorBase<T> : Screen, IConductor where T : class
    {
        public abstract void ActivateItem(T item);
        public abstract void CloseItem(T item);

        void IConductor.CloseItem(object item)
        {
            CloseItem((T)item);
        }
    }

    public abstract class ConductorBaseWithActiveItem<T> : ConductorBase<T> where T : class
    {
        private T _activeItem;

        public T ActiveItem
        {
            get { return _activeItem; }
            set { ActivateItem(value); }
        }

        /// <summary>
        /// Replaces the active item without calling the outgoing item's CanClose, so neither
        /// ActivateItem nor CloseItem in this stub can be refused; Caliburn's conductors ask
        /// CanClose first and keep the item when it refuses.
        /// </summary>
        protected virtual void ChangeActiveItem(T newItem, bool closePrevious)
        {
            var previous = _activeItem as IScreen;
            if (previous != null && !ReferenceEquals(previous, newItem))
                previous.Deactivate(closePrevious);
            _activeItem = newItem;
            var screen = newItem as IScreen;
            if (screen != null)
            {
                screen.Parent = this;
                screen.Activate();
            }
            NotifyOfPropertyChange("ActiveItem");
        }
    }

    public class Conductor<T> : ConductorBaseWithActiveItem<T> where T : class
    {
        public override void ActivateItem(T item)
        {
            ChangeActiveItem(item, true);
        }

        public override void CloseItem(T item)
        {
            if (ReferenceEquals(item, ActiveItem)) ChangeActiveItem(null, true);
        }

        public static class Collection
        {
            /// <summary>Holds many items, of which one is active; the others stay open.</summary>
            public class OneActive : ConductorBaseWithActiveItem<T>
            {
                private readonly ObservableCollection<T> _items = new ObservableCollection<T>();

                public ObservableCollection<T> Items { get { return _items; } }

                public override void ActivateItem(T item)
                {
                    if (item != null && !_items.Contains(item)) _items.Add(item);
                    ChangeActiveItem(item, false);
                }

                public override void CloseItem(T item)
                {
                    var index = _items.IndexOf(item);
                    if (index < 0) return;
                    _items.RemoveAt(index);
                    var screen = item as IScreen;
                    if (ReferenceEquals(item, ActiveItem))
                        ChangeActiveItem(_items.Count == 0 ? null : _items[Math.Min(index, _items.Count - 1)], true);
                    else if (screen != null)
                        screen.Deactivate(true);
                }
            }
        }
    }
}
