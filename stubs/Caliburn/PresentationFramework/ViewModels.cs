// Stand-in for Caliburn v1 (Caliburn.PresentationFramework.ViewModels): binding a view to its
// model by name conventions.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Caliburn.PresentationFramework.Filters;
using Caliburn.PresentationFramework.RoutedMessaging;
using Caliburn.PresentationFramework.Screens;
using Caliburn.PresentationFramework.Views;

namespace Caliburn.PresentationFramework.ViewModels
{
    /// <summary>
    /// Conventions are skipped for a NotFoundView and recurse through the logical tree, but not
    /// into an element they have just wired. A guard property is used only when it is a bool, and
    /// it is re-read on the UI thread when the change names it or names nothing. A ContentControl
    /// subclass is never matched. ViewLoaded runs at once on an already loaded view, otherwise on
    /// its first Loaded only.
    /// </summary>
    public interface IViewModelBinder
    {
        void Bind(object viewModel, DependencyObject view, object context);
    }

    /// <summary>
    /// Sets the view's DataContext to the model; a button named Foo calls the model's Foo (enabled
    /// by CanFoo); a content control named after a model property shows that property's model;
    /// the screen gets its view attached and is told when the view has loaded.
    /// </summary>
    public class DefaultViewModelBinder : IViewModelBinder
    {
        public virtual void Bind(object viewModel, DependencyObject view, object context)
        {
            Invocation.Execute.CaptureUIContext();
            var element = view as FrameworkElement;
            if (element != null)
            {
                element.DataContext = viewModel;
                if (!(view is NotFoundView)) ApplyConventions(viewModel, element);
            }

            var screen = viewModel as Screen;
            if (screen == null) return;
            screen.AttachView(view, context);
            if (element == null) return;
            if (element.IsLoaded)
            {
                screen.ViewLoaded(view);
                return;
            }
            RoutedEventHandler loaded = null;
            loaded = (s, e) =>
            {
                element.Loaded -= loaded;
                screen.ViewLoaded(view);
            };
            element.Loaded += loaded;
        }

        protected virtual void ApplyConventions(object viewModel, DependencyObject parent)
        {
            var modelType = viewModel.GetType();
            foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                var element = child as FrameworkElement;
                if (element != null && !string.IsNullOrEmpty(element.Name))
                {
                    var button = element as ButtonBase;
                    var method = button == null ? null : modelType.GetMethod(element.Name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
                    if (method != null)
                    {
                        BindAction(viewModel, button, method);
                        continue;
                    }
                    var property = modelType.GetProperty(element.Name);
                    if (element.GetType() == typeof(ContentControl) && property != null && element.ReadLocalValue(View.ModelProperty) == DependencyProperty.UnsetValue
                        && BindingOperations.GetBinding(element, ContentControl.ContentProperty) == null)
                    {
                        BindingOperations.SetBinding(element, View.ModelProperty, new Binding(property.Name) { Source = viewModel });
                        continue;
                    }
                }
                ApplyConventions(viewModel, child);
            }
        }

        private static void BindAction(object viewModel, ButtonBase button, MethodInfo method)
        {
            button.Click += (s, e) => Caliburn.Core.Invocation.ActionInvoker.Invoke(viewModel, method, button);

            var guard = viewModel.GetType().GetProperty("Can" + method.Name);
            var notifier = viewModel as INotifyPropertyChanged;
            if (guard == null || guard.PropertyType != typeof(bool)) return;
            button.IsEnabled = (bool)guard.GetValue(viewModel, null);
            if (notifier == null) return;
            // With AutoCheckAvailability the guard is read again on every change of the model.
            var always = method.GetCustomAttributes(typeof(AutoCheckAvailabilityAttribute), true).Length > 0;
            notifier.PropertyChanged += (s, e) =>
            {
                if (always || string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == guard.Name)
                    Invocation.Execute.OnUIThread(() => button.IsEnabled = (bool)guard.GetValue(viewModel, null));
            };
        }
    }
}
