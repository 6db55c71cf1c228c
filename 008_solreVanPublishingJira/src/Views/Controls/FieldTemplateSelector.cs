/*
 * Chooses the display template for each field from its field type. The four template properties
 * are meant to be set in XAML, and SelectTemplate returns one of them for each item. Date,
 * single-select and text-area fields get their own templates, and every other type falls back to
 * the text template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace solreVan.Publishing.Jira.Views.Controls
{
    class FieldTemplateSelector : DataTemplateSelector
    {
        DataTemplate textTemplate;
        DataTemplate dateTimeTemplate;
        DataTemplate singleSelectTemplate;
        DataTemplate textAreaTemplate;
        public FieldTemplateSelector()
        {
        }
        public DataTemplate TextTemplate
        {
            get
            {
                return textTemplate;
            }
            set
            {
                textTemplate = value;
            }
        }
        public DataTemplate DateTimeTemplate
        {
            get
            {
                return dateTimeTemplate;
            }
            set
            {
                dateTimeTemplate = value;
            }
        }
		public DataTemplate SingleSelectTemplate
		{
			get
			{
				return singleSelectTemplate;
			}
			set
			{
				singleSelectTemplate = value;
			}
		}
        public DataTemplate TextAreaTemplate
        {
            get
            {
                return textAreaTemplate;
            }
            set
            {
                textAreaTemplate=value;
            }
        }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item must be a FieldViewModel, because its Type is read with no null check.
            ViewModels.FieldViewModel field = item as ViewModels.FieldViewModel;
            switch (field.Type)
            {
                case Models.FieldType.Date:
                    return DateTimeTemplate;
                case Models.FieldType.SingleSelect:
                    return SingleSelectTemplate;
                case Models.FieldType.TextArea:
                    return TextAreaTemplate;
                default:
                    // Any type not listed above, including plain text, lands here; a template left
                    // unset returns null.
                    return TextTemplate;
            }
        }
    }
}
