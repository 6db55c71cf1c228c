// Stand-in for Caliburn v1 (Caliburn.PresentationFramework.Views): finding a model's view by name.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Core.Configuration;
using Caliburn.PresentationFramework.ViewModels;

namespace Caliburn.PresentationFramework.Views
{
    public interface IViewLocator
    {
        DependencyObject Locate(object model, DependencyObject displayLocation, object context);
    }

    /// <summary>Shown in place of a view that does not exist.</summary>
    public class NotFoundView : ContentControl
    {
        public NotFoundView(Type modelType)
        {
            Content = "Cannot find view for " + modelType + ".";
        }
    }

    /// <summary>
    /// X.ViewModels.FooViewModel gets X.Views.FooView (X.FooView when there is no Views
    /// namespace), searched in the model's assembly, then in the configured assemblies.
    /// </summary>
    public class DefaultViewLocator : IViewLocator
    {
        public virtual DependencyObject Locate(object model, DependencyObject displayLocation, object context)
        {
            var modelType = model.GetType();
            var viewType = FindViewType(modelType);
            return viewType == null
                ? new NotFoundView(modelType)
                : (DependencyObject)Activator.CreateInstance(viewType);
        }

        protected virtual Type FindViewType(Type modelType)
        {
            var name = modelType.FullName;
            if (name.EndsWith("ViewModel")) name = name.Substring(0, name.Length - "Model".Length);
            var candidates = new[] { name.Replace(".ViewModels.", ".Views."), name };
            var assemblies = new[] { modelType.Assembly }.Concat(CaliburnFramework.Assemblies).Distinct();
            return (from n in candidates
                    from a in assemblies
                    let t = a.GetType(n, false)
                    where t != null && typeof(DependencyObject).IsAssignableFrom(t)
                    select t).FirstOrDefault();
        }
    }

    /// <summary>View.Model on a content control shows the located, bound view of that model.</summary>
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d) { return d.GetValue(ModelProperty); }
        public static void SetModel(DependencyObject d, object value) { d.SetValue(ModelProperty, value); }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (ContentControl)d;
            if (e.NewValue == null)
            {
                host.Content = null;
                return;
            }
            var view = CaliburnFramework.Resolve<IViewLocator>().Locate(e.NewValue, host, null);
            CaliburnFramework.Resolve<IViewModelBinder>().Bind(e.NewValue, view, null);
            host.Content = view;
        }
    }

    /// <summary>WPF work done for screens, kept out of the screens themselves.</summary>
    internal static class ViewHelper
    {
        public static void Close(object view, bool? dialogResult)
        {
            var window = view as Window ?? Window.GetWindow((DependencyObject)view);
            if (window == null) return;
            if (dialogResult.HasValue) window.DialogResult = dialogResult;
            else window.Close();
        }
    }
}
