/*
 * A modal dialog lets the user pick one Rally item, a user story or a test case, from a list
 * returned by the loading function passed to the constructor. When the view is attached, the
 * window is hidden and its size recorded. Once it loads, a coroutine shows a progress indicator,
 * runs the loader, binds the results as unselected items and shows the window again. Failures go
 * to OnError, which restores the window, reports and logs the error and closes the dialog as
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using Caliburn.PresentationFramework.Filters;
using Caliburn.PresentationFramework.RoutedMessaging;
using Caliburn.PresentationFramework.Screens;
using log4net;
using solreVan.Core.Coroutine;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Rally.Models;

namespace solreVan.Publishing.Rally.ViewModels
{
    /// <summary>
    /// Exceptions raised by this view model's actions are routed to the OnError method named here.
    /// </summary>
    [Rescue("OnError")]
    internal class RallyChooseValueViewModel : Screen
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Func<Collection<RefValue>> _loadingFunction;

        private Window _view;
        private readonly Object _fieldsLock = new Object();
        /// <summary>
        /// The size is recorded before the window is hidden and is reused to restore the window
        /// after loading or on error.
        /// </summary>
        private Size _originalSize;

        protected IPublishingContext Context { get; set; }

        public RallyChooseValueViewModel(IPublishingContext context, ValueType valueType, Func<Collection<RefValue>> loadingFunction)
        {
            Context = context;
            // A requirement value picks from user stories; every other value type picks from
            // test cases.
            DisplayName = String.Format("Choose {0} Item", valueType == ValueType.Requirement ? "User Story" : "Test Case");
            _loadingFunction = loadingFunction;
            ValueType = valueType;
        }

        protected override void OnViewAttached(Object view, Object context)
        {
            base.OnViewAttached(view, context);

            _view = (Window)view;
            _originalSize = new Size(_view.Width, _view.Height);

            WindowHelper.HideBehindModal(_view);
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            Executor.Execute(
                CreateLoadingDataActions(),
                OnError);
        }

        /// <summary>
        /// As an iterator, this body runs only while the executor enumerates it. The progress
        /// indicator appears at the first step and is hidden only after the binding step has been
        /// handed back.
        /// </summary>
        private IEnumerable<IResult> CreateLoadingDataActions()
        {
            Context.ShowProgressIndicator(_view, "Loading...");

            var loadingAction = new ActionResult(ctx => _loadingFunction.Invoke(), true);
            yield return loadingAction;

            // The loader's Output is cast when enumeration resumes after the loading result, so
            // the binding step is built from the loaded collection and not from an unset value.
            yield return
                new ActionResult(
                    CreateDataBindingAction(
                        (Collection<RefValue>)loadingAction.Output),
                    false);

            Context.HideProgressIndicator(_view);
        }

        private Func<ResultExecutionContext, object> CreateDataBindingAction(Collection<RefValue> collection)
        {
            return context =>
                {
                    // Every loaded item starts unselected. The window is shown again only after
                    // the list is set, with its height sized to the content.
                    AvailableValues = new ObservableCollection<RefValueViewModel>(
                        collection.Select(v => new RefValueViewModel
                        {
                            IsSelected = false,
                            Item = v
                        }));

                    WindowHelper.ShowAfterHideBehindModal(_view, _originalSize, WindowStyle.SingleBorderWindow,
                                                          SizeToContent.Height);


                    return null;
                };
        }

        /// <summary>
        /// The window is restored and the indicator removed before the error message is shown, so
        /// the user is not left with a hidden window and a spinner; the dialog then closes as not
        /// chosen.
        /// </summary>
        public void OnError(Exception exception)
        {
            WindowHelper.ShowAfterHideBehindModal(_view, _originalSize, WindowStyle.SingleBorderWindow,
                                                  SizeToContent.Height);
            Context.HideProgressIndicator(_view);

            Context.Error(exception.Message);
            Logger.Error(exception);

            TryClose(false);
        }

        private ObservableCollection<RefValueViewModel> _availableValues;
        public ObservableCollection<RefValueViewModel> AvailableValues
        {
            get { return _availableValues; }
            set
            {
                if (!Equals(_availableValues, value))
                {
                    _availableValues = value;
                    NotifyOfPropertyChange(() => AvailableValues);
                }
            }
        }

        private RefValueViewModel _selectedRefValue;
        public RefValueViewModel SelectedRefValue
        {
            get { return _selectedRefValue; }
            set
            {
                if (!Equals(_selectedRefValue, value))
                {
                    _selectedRefValue = value;
                    // Only the newly selected item is flagged; the previous item's flag is not
                    // cleared here. Raising CanChoose makes the Choose action re-check its guard.
                    _selectedRefValue.IsSelected = true;
                    NotifyOfPropertyChange(() => SelectedRefValue);
                    NotifyOfPropertyChange(() => CanChoose);
                }
            }
        }

        public void ChangeSelectedItem(RefValueViewModel item)
        {
            SelectedRefValue = item;
        }

        public ValueType ValueType { get; set; }


        public bool CanChoose
        {
            get
            {
                // This property guards the Choose action, which is enabled once any item has been
                // selected.
                return !Equals(SelectedRefValue, null);
            }
        }

        public void Choose()
        {
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
