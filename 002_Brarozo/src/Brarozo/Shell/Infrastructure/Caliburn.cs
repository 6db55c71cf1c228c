/*
 * Supplies two Caliburn services for the shell. The validator decides per property whether
 * validation applies by looking for data-annotation attributes, and hands the checking itself to
 * Caliburn's default validator. The window manager puts models into the main navigation window as
 * pages, or else into new windows. It also picks owners for certain views and recenters progress
 * and dialog windows that would otherwise center on an absent or ControlView owner.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Caliburn.Core.Validation;
using Caliburn.PresentationFramework.ApplicationModel;
using Caliburn.PresentationFramework.ViewModels;
using Caliburn.PresentationFramework.Views;
using Brarozo.Shell.Views;

namespace Brarozo.Shell.Infrastructure
{
    class DataAnnotationsValidator : IValidator
    {
        /// <summary>
        /// All validation work is forwarded to this instance; only the property filter is decided
        /// here.
        /// </summary>
        private readonly IValidator innerValidator = new DefaultValidator();

        /// <summary>
        /// True when the property carries at least one attribute derived from ValidationAttribute,
        /// inherited attributes included because of the true flag; a property with none is skipped.
        /// </summary>
        public bool ShouldValidate(PropertyInfo property)
        {
            return property.GetCustomAttributes(true)
                .OfType<Attribute>()
                .Where(IsValidationAttribute)
                .Any();
        }

        public System.Collections.Generic.IEnumerable<IError> Validate(object instance)
        {
            return innerValidator.Validate(instance);
        }

        public System.Collections.Generic.IEnumerable<IError> Validate(object instance, string propertyName)
        {
            return innerValidator.Validate(instance, propertyName);
        }

        static bool IsValidationAttribute(Attribute attr)
        {
            return attr is ValidationAttribute;
        }
    }
}

namespace Brarozo.Shell.Infrastructure
{
    class ShellWindowManager : DefaultWindowManager
    {
        public ShellWindowManager(IViewLocator viewLocator, IViewModelBinder viewModelBinder) : base(viewLocator, viewModelBinder)
        {
        }

        public override void ShowWindow(object rootModel, object context)
        {
            // When the main window is a NavigationWindow, the model becomes a page inside it
            // instead of a separate window, and no positioning applies.
            NavigationWindow navigationWindow = Application.Current.MainWindow as NavigationWindow;
            if (navigationWindow != null)
            {
                Page page = CreatePage(rootModel, context);
                navigationWindow.Navigate(page);
                return;
            }

            Window window = CreateWindow(rootModel, false, context);
            PositionWindow(window);
            window.Show();
        }

        public override bool? ShowDialog(object rootModel, object context)
        {
            Window window = CreateWindow(rootModel, true, context);
            PositionWindow(window);
            return window.ShowDialog();
        }

        /// <summary>
        /// Owner rules in order: no running application gives no owner; editor, activation and
        /// reminder views belong to the main window; a dialog belongs to an open progress window
        /// when one exists; everything else falls back to the base rule.
        /// </summary>
        protected override Window InferOwnerOf(Window window)
        {
            if (Application.Current == null)
            {
                return null;
            }

            if (window is EditorView || window is ProductActivationView || window is ExpirationReminderView)
            {
                return Application.Current.MainWindow;
            }

            var progressView = Application.Current.Windows.OfType<ProgressView>().FirstOrDefault();
            if (window is DialogView
              && progressView != null)
            {
                return progressView;
            }

            return base.InferOwnerOf(window);
        }

        /// <summary>
        /// Only progress and dialog windows are adjusted: with no owner, or a ControlView owner, a
        /// CenterOwner start location becomes CenterScreen, and any other location is kept.
        /// </summary>
        private static void PositionWindow(Window Window)
        {
            if (!(Window is ProgressView || Window is DialogView))
            {
                return;
            }

            if (Window.Owner == null || Window.Owner is ControlView)
            {
                if (Window.WindowStartupLocation == WindowStartupLocation.CenterOwner)
                {
                    Window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
        }
    }
}
