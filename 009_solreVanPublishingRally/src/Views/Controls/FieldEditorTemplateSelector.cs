/*
 * Chooses the editor template for a field in a list by reading the FieldViewModel's FieldType and
 * returning the matching template property. Each template is assigned to its property from
 * outside, and SelectTemplate only looks one up.
 */
using System.Windows;
using System.Windows.Controls;
using solreVan.Publishing.Rally.Models;
using solreVan.Publishing.Rally.ViewModels;

namespace solreVan.Publishing.Rally.Views.Controls {
  class FieldEditorTemplateSelector : DataTemplateSelector {
    public DataTemplate StringEditor { get; set; }
    public DataTemplate DropDownEditor { get; set; }
    public DataTemplate ChooserEditor { get; set; }
    public DataTemplate BooleanEditor { get; set; }
    public DataTemplate DateEditor { get; set; }
    public DataTemplate TextEditor { get; set; }
    public DataTemplate WebLinkEditor { get; set; }
    public DataTemplate ListEditor { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container) {
      // The item is expected to be a FieldViewModel, whose Type drives the choice below.
      var f = item as FieldViewModel;
      switch (f.Type) {
      case FieldType.Text:
        return TextEditor;
      case FieldType.WebLink:
        return WebLinkEditor;
      case FieldType.Date:
        return DateEditor;
      case FieldType.Boolean:
        return BooleanEditor;
      case FieldType.Chooser:
        return ChooserEditor;
      case FieldType.DropDownList:
        return DropDownEditor;
      case FieldType.List:
        return ListEditor;
      // Integer, Decimal and String have no case of their own, so numeric fields get the same
      // string editor as plain text.
      default:
        return StringEditor;
      }
    }
  }
}
