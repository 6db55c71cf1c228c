/*
 * Chooses the data template for each field row by its field type. The templates are supplied
 * through the six properties, and any property left unset yields a null template.
 */
using System.Windows.Controls;

namespace solreVan.Publishing.Generic
{
    public class FieldTemplateSelector : DataTemplateSelector
    {
        public System.Windows.DataTemplate SingleLineTemplate
        {
            get;
            set;
        }
        public System.Windows.DataTemplate MultiLineTemplate
        {
            get;
            set;
        }
        public System.Windows.DataTemplate TimeTemplate
        {
            get;
            set;
        }
        public System.Windows.DataTemplate SingleChoiceTemplate
        {
            get;
            set;
        }
        public System.Windows.DataTemplate MultipleChoiceTemplate
        {
            get;
            set;
        }
        public System.Windows.DataTemplate DateTemplate
        {
            get;
            set;
        }
        /// <summary>
        /// The item must be a FieldViewModel, because its FieldType is read without a check.
        /// </summary>
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            var fieldViewModel = item as FieldViewModel;
            // DDICTXT maps to single choice and MDDLIST to multiple choice. DATE and TIME have
            // their own templates. TXTBLG and MSTR share the multi-line template. TXT, LINK,
            // INTEGER and any other type fall back to the single-line template.
            switch (fieldViewModel.FieldType)
            {
                case solreVan.Publishing.Contracts.Adapter.FieldType.DDICTXT:
                    return SingleChoiceTemplate;
                case solreVan.Publishing.Contracts.Adapter.FieldType.MDDLIST:
                    return MultipleChoiceTemplate;
                case solreVan.Publishing.Contracts.Adapter.FieldType.DATE:
                    return DateTemplate;
                case solreVan.Publishing.Contracts.Adapter.FieldType.TIME:
                    return TimeTemplate;
                case solreVan.Publishing.Contracts.Adapter.FieldType.TXT:
                case solreVan.Publishing.Contracts.Adapter.FieldType.LINK:
                case solreVan.Publishing.Contracts.Adapter.FieldType.INTEGER:
                    return SingleLineTemplate;
                case solreVan.Publishing.Contracts.Adapter.FieldType.TXTBLG:
                case solreVan.Publishing.Contracts.Adapter.FieldType.MSTR:
                    return MultiLineTemplate;
                default:
                    return SingleLineTemplate;
            }
        }
    }
}
