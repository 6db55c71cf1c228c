/*
 * Maps each field shown in an input list to its display template by switching on the
 * FieldViewModel's FieldType. The templates are supplied as properties, and each call simply
 * returns the one that matches the field.
 */
using System.Windows;
using System.Windows.Controls;
using solreVan.Publishing.Rally.Models;
using solreVan.Publishing.Rally.ViewModels;

namespace solreVan.Publishing.Rally.Views.Controls {
  class InputFieldListTemplateSelector : DataTemplateSelector {
    public DataTemplate StringTemplate { get; set; }
    public DataTemplate DropDownTemplate { get; set; }
    public DataTemplate ChooserTemplate { get; set; }
    public DataTemplate BooleanTemplate { get; set; }
    public DataTemplate DateTemplate { get; set; }
    public DataTemplate TextTemplate { get; set; }
    public DataTemplate WebLinkTemplate { get; set; }
    public DataTemplate ListTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container) {
      // Each item is read as a FieldViewModel, and its Type decides which template is returned.
      var f = item as FieldViewModel;
      switch (f.Type) {
      case FieldType.Text:
        return TextTemplate;
      case FieldType.WebLink:
        return WebLinkTemplate;
      case FieldType.Date:
        return DateTemplate;
      case FieldType.Boolean:
        return BooleanTemplate;
      case FieldType.Chooser:
        return ChooserTemplate;
      case FieldType.DropDownList:
        return DropDownTemplate;
      case FieldType.List:
        return ListTemplate;
      // Integer, Decimal, String and any other value fall back here, so a Decimal field uses
      // StringTemplate.
      default:
        return StringTemplate;
      }
    }
  }
}
