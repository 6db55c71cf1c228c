/*
 * Chooses the WPF data template that displays a field view model, according to the field's type.
 * The seven template properties must be assigned before WPF calls SelectTemplate, because the
 * selector only hands back what was set; any template left unassigned makes it return null for the
 * types it serves.
 */
using System.Windows;
using System.Windows.Controls;

namespace solreVan.Publishing.Hpqc
{
    internal class FieldTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each backing field stays null until its matching property is set, and nothing here gives
        /// it a default.
        /// </summary>
        private DataTemplate _textTemplate;

        private DataTemplate _dateTimeTemplate;

        private DataTemplate _singleSelectTemplate;

        private DataTemplate _textAreaTemplate;

        private DataTemplate _usersListTemplate;

        private DataTemplate _referenceSelectTemplate;

        private DataTemplate _numberTemplate;

        public FieldTemplateSelector()
        {
        }

        public DataTemplate TextTemplate
        {
            get { return _textTemplate; }
            set { _textTemplate = value; }
        }

        public DataTemplate DateTimeTemplate
        {
            get { return _dateTimeTemplate; }
            set { _dateTimeTemplate = value; }
        }

        public DataTemplate SingleSelectTemplate
        {
            get { return _singleSelectTemplate; }
            set { _singleSelectTemplate = value; }
        }

        public DataTemplate TextAreaTemplate
        {
            get { return _textAreaTemplate; }
            set { _textAreaTemplate = value; }
        }

        public DataTemplate UsersListTemplate
        {
            get { return _usersListTemplate; }
            set { _usersListTemplate = value; }
        }

        public DataTemplate ReferenceSelectTemplate
        {
            get { return _referenceSelectTemplate; }
            set { _referenceSelectTemplate = value; }
        }

        public DataTemplate NumberTemplate
        {
            get { return _numberTemplate; }
            set { _numberTemplate = value; }
        }

        /// <summary>
        /// The item is cast to a field view model and its Type alone picks the template. Date and
        /// DateTime share one template, so both kinds of field get the same editor.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            ViewModels.FieldViewModel field = item as ViewModels.FieldViewModel;
            switch (field.Type)
            {
                case Models.FieldType.Date:
                case Models.FieldType.DateTime:
                    return DateTimeTemplate;

                case Models.FieldType.LookupList:
                    return SingleSelectTemplate;

                case Models.FieldType.UsersList:
                    return UsersListTemplate;

                case Models.FieldType.Memo:
                    return TextAreaTemplate;

                case Models.FieldType.Reference:
                    return ReferenceSelectTemplate;

                case Models.FieldType.Number:
                    return NumberTemplate;

                // Every field type without its own case above gets the plain text template.
                default:
                    return TextTemplate;
            }
        }
    }
}
