/*
 * Picks the DataTemplate for one field row from the field's FieldType. Each template is a plain
 * settable property, so the templates are assigned from outside, typically in XAML. SelectTemplate
 * returns whichever of them matches the type. Checkbox, date, rich text and dropdown fields each
 * get their own template, and Number and every other type share the single-line template.
 */
using System.Windows;
using solreVan.Publishing.VersionOne.ViewModels;
using solreVan.Publishing.VersionOne.Models;
using System.Windows.Controls;

namespace solreVan.Publishing.VersionOne
{
    internal class FieldTemplateSelector : DataTemplateSelector
    {
        private DataTemplate _singleLineTemplate;
        private DataTemplate _multiLineTemplate;
        private DataTemplate _singleChoiceTemplate;
        private DataTemplate _dateTimeTemplate;
        private DataTemplate _checkBoxTemplate;

        public DataTemplate SingleLineTemplate
        {
            get { return _singleLineTemplate; }
            set { _singleLineTemplate = value; }
        }

        public DataTemplate MultiLineTemplate
        {
            get { return _multiLineTemplate; }
            set { _multiLineTemplate = value; }
        }

        public DataTemplate SingleChoiceTemplate
        {
            get { return _singleChoiceTemplate; }
            set { _singleChoiceTemplate = value; }
        }

        public DataTemplate DateTimeTemplate
        {
            get { return _dateTimeTemplate; }
            set { _dateTimeTemplate = value; }
        }

        public DataTemplate CheckBoxTemplate
        {
            get { return _checkBoxTemplate; }
            set { _checkBoxTemplate = value; }
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items must be FieldViewModel instances: anything else makes the as-cast yield null,
            // and reading Type then throws NullReferenceException.
            FieldViewModel fieldViewModel = item as FieldViewModel;

            switch (fieldViewModel.Type)
            {
                case FieldType.CheckBox:
                    return CheckBoxTemplate;
                   
                case FieldType.Date:
                    return DateTimeTemplate;
                    
                case FieldType.RichText:
                    return  MultiLineTemplate;
                   
                // Number has no template of its own; it reuses the single-line template.
                case FieldType.Number:
                    return SingleLineTemplate;
                   
                case FieldType.Dropdown:
                    return SingleChoiceTemplate;
                
                // Any FieldType not listed above also falls back to the single-line template.
                default:
                    return SingleLineTemplate;
            }
        }
    }
}
