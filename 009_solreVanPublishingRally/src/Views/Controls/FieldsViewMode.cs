/*
 * The two ways a set of fields can be shown: for editing or for viewing.
 */
namespace solreVan.Publishing.Rally.Views.Controls {
  enum FieldsViewMode {
    Edit,
    View
  }
}
