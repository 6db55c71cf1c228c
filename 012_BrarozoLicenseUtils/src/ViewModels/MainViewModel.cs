/*
 * Hosts the wizard shell. A one-active conductor holds the current page, and a stack keeps earlier
 * pages so Previous can return to them. Next asks the active page for its successor and pushes the
 * current page only when a successor comes back. The Can* guards are re-announced on every page
 * change, and CanNext again whenever a ValidateResultEvent arrives. The first page is created when
 * the view loads, after subscribing to the aggregator. Closing the window, closing the screen,
 * Finish and Cancel all shut the application down.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Caliburn.PresentationFramework;
using Caliburn.PresentationFramework.ApplicationModel;
using Caliburn.PresentationFramework.Screens;

using Brarozo.LicenseUtils.Events;
using Brarozo.LicenseUtils.Factories;
using Brarozo.LicenseUtils.Services;

namespace Brarozo.LicenseUtils.ViewModels
{
    internal class MainViewModel : Screen, IDisposable,
        IHandle<ValidateResultEvent>
    {
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IWindowManager _windowManager;
        private readonly IDialogService _dialogService;

        private readonly ConductorBaseWithActiveItem<WizardViewModelBase> _conductor;
        private readonly Stack<WizardViewModelBase> _items;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Setting activates the page in the conductor and re-raises all four Can* guards, since
        /// each of them depends on which page is active.
        /// </summary>
        public WizardViewModelBase ActiveItem
        {
            get { return _conductor.ActiveItem; }
            set
            {
                _conductor.ActivateItem(value);
                NotifyOfPropertyChange(() => ActiveItem);
                NotifyOfPropertyChange(() => CanPrevious);
                NotifyOfPropertyChange(() => CanNext);
                NotifyOfPropertyChange(() => CanFinish);
                NotifyOfPropertyChange(() => CanCancel);
            }
        }

        public MainViewModel(IWindowManager windowManager,
                             IViewModelFactory viewModelFactory,
                             IDialogService dialogService,
                             IEventAggregator eventAggregator)
        {
            _windowManager = windowManager;
            _viewModelFactory = viewModelFactory;
            _dialogService = dialogService;

            _items = new Stack<WizardViewModelBase>();
            _conductor = new Conductor<WizardViewModelBase>.Collection.OneActive();

            _eventAggregator = eventAggregator;

            DisplayName = "solreVan Utility";
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            ((Window)view).Closed += (s, e) => Application.Current.Shutdown();

            // Subscribes before the first page exists so validation events from it are received;
            // Dispose removes the subscription.
            _eventAggregator.Subscribe(this);

            InitializeWizardPages();
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if (close)
            {
                Application.Current.Shutdown();
            }
        }

        private void InitializeWizardPages()
        {
            // The welcome page is the root; the stack is empty while it is active, so Previous is
            // disabled.
            ActiveItem = _viewModelFactory.Create<WelcomeViewModel>();
        }

        #region Wizard Methods

        public bool CanPrevious
        {
            // False on the finish page even when pages are stacked, so the finish page cannot be
            // left backwards.
            get { return _items.Count > 0 && !CanFinish; }
        }

        public void Previous()
        {
            // The popped page is reactivated as the same instance, so the values entered on it
            // remain.
            ActiveItem = _items.Pop();
        }

        public bool CanNext
        {
            // Reads ActiveItem, so it assumes a page has been activated. It is re-evaluated on
            // each page change and on each ValidateResultEvent.
            get { return ActiveItem.IsValid; }
        }

        public void Next()
        {
            var nextPage = ActiveItem.Next();
            // A null successor, from a failed step or an unhandled task, leaves both the page and
            // the stack untouched.
            if (nextPage != null)
            {
                _items.Push(ActiveItem);
                ActiveItem = nextPage;
            }
        }

        public bool CanFinish
        {
            get { return ActiveItem is FinishViewModel; }
        }

        public void Finish()
        {
            Application.Current.Shutdown();
        }

        public bool CanCancel
        {
            get { return !CanFinish; }
        }

        public void Cancel()
        {
            Application.Current.Shutdown();
        }

        #endregion Wizard Methods

        public void Dispose()
        {
            _eventAggregator.Unsubscribe(this);
        }

        /// <summary>
        /// Only refreshes the Next guard; the active page computes IsValid itself.
        /// </summary>
        public void Handle(ValidateResultEvent message)
        {
            NotifyOfPropertyChange(() => CanNext);
        }
    }
}
