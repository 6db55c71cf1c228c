using System.ComponentModel;
using Caliburn.PresentationFramework;
using solreVan.Publishing.Rally.Models;

namespace solreVan.Publishing.Rally.ViewModels {
  /// <summary>
  /// Editor for <see cref="RefValue"/>.
  /// </summary>
  internal class RefValueViewModel : PropertyChangedBase {
    private bool _isSelected;

    /// <summary>
    /// Raises change notification only on a real change, so rebinding the same value does not
    /// re-fire bound list selection.
    /// </summary>
    public bool IsSelected {
      get { return _isSelected; }
      set {
        if (_isSelected != value) {
          _isSelected = value;
          NotifyOfPropertyChange(() => IsSelected);
        }
      }
    }

    /// <summary>
    /// <see cref="RefValue"/> item of this <see cref="RefValueViewModel"/>.
    /// </summary>
    public RefValue Item { get; set; }
  }
}
