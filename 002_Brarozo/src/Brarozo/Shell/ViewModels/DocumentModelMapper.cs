using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Fasterflect;
using solreVan.Core.Utilities;
using Brarozo.Shell.Models;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// Turns a document model into the editor's view models and back. Properties are copied by
    /// name (private ones too, such as a step's hot spot); colours and fonts are copied into new
    /// objects of the other side's type. Rectangle, Ellipse and TextBox annotations have no view
    /// model and are left out.
    /// </summary>
    internal static class DocumentModelMapper
    {
        private static readonly Dictionary<Type, Type> ViewModelTypes = new Dictionary<Type, Type>
        {
            { typeof(Models.Action), typeof(ActionViewModel) },
            { typeof(Arrow), typeof(ArrowViewModel) },
            { typeof(Callout), typeof(CalloutViewModel) },
            { typeof(Blackout), typeof(BlackoutViewModel) },
            { typeof(Color), typeof(ColorViewModel) },
            { typeof(Font), typeof(FontViewModel) },
        };

        private static readonly Type[] Nested = { typeof(Color), typeof(Font), typeof(ColorViewModel), typeof(FontViewModel) };

        private static readonly Dictionary<Type, Type> ModelTypes = ViewModelTypes.ToDictionary(p => p.Value, p => p.Key);

        public static DocumentViewModel ToViewModel(Document document)
        {
            var documentViewModel = new DocumentViewModel().FromModel(document);
            foreach (Screen screen in document.Screens)
            {
                // Parent first: adding annotations renumbers the document's steps.
                var screenViewModel = new ScreenViewModel().FromModel(screen);
                screenViewModel.Parent = documentViewModel;
                documentViewModel.Screens.Add(screenViewModel);
                foreach (Annotation annotation in screen.Annotations.Where(a => ViewModelTypes.ContainsKey(a.GetType())))
                {
                    screenViewModel.Annotations.Add((AnnotationViewModel)Map(annotation, ViewModelTypes));
                }
            }
            return documentViewModel;
        }

        public static Document ToModel(DocumentViewModel documentViewModel)
        {
            var document = new Document().FromViewModel(documentViewModel);
            document.Screens = new Collection<Screen>();
            foreach (ScreenViewModel screenViewModel in documentViewModel.Screens)
            {
                var screen = new Screen().FromViewModel(screenViewModel);
                screen.Parent = document;
                screen.Annotations = new Collection<Annotation>(screenViewModel.Annotations
                    .Where(a => ModelTypes.ContainsKey(a.GetType()))
                    .Select(a => (Annotation)Map(a, ModelTypes)).ToList());
                foreach (Annotation annotation in screen.Annotations)
                {
                    annotation.Parent = screen;
                }
                document.Screens.Add(screen);
            }
            return document;
        }

        /// <summary>
        /// A new object of the paired type with the source's properties; a colour or font property
        /// is mapped the same way into the target's type.
        /// </summary>
        private static object Map(object source, Dictionary<Type, Type> pairs)
        {
            object target = pairs[source.GetType()].CreateInstance();
            source.MapProperties(target);
            // Position and size go by other names (Left on the model, ActualLeft on the view
            // model); a step keeps its hot spot instead.
            var model = source as Annotation;
            if (model != null && !(model is Models.Action))
            {
                var viewModel = (AnnotationViewModel)target;
                viewModel.ActualLeft = model.Left;
                viewModel.ActualTop = model.Top;
                viewModel.ActualWidth = model.Width;
                viewModel.ActualHeight = model.Height;
            }
            var annotation = source as AnnotationViewModel;
            if (annotation != null && !(annotation is ActionViewModel))
            {
                model = (Annotation)target;
                model.Left = annotation.ActualLeft;
                model.Top = annotation.ActualTop;
                model.Width = annotation.ActualWidth;
                model.Height = annotation.ActualHeight;
            }
            foreach (var property in target.GetType().GetProperties().Where(p => p.CanWrite && Nested.Contains(p.PropertyType)))
            {
                var sourceProperty = source.GetType().GetProperty(property.Name);
                object value = sourceProperty == null ? null : sourceProperty.GetValue(source, null);
                if (value != null)
                {
                    property.SetValue(target, Map(value, pairs), null);
                }
            }
            return target;
        }
    }
}
