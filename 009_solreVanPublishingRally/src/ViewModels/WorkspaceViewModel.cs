/*
 * Holds a workspace's ID, Ref, name and project list for data binding; only Name and Projects
 * raise change notifications, and only when the new value differs.
 */
using System.Collections.ObjectModel;
using Caliburn.PresentationFramework;

namespace solreVan.Publishing.Rally.ViewModels {
  /// <summary>
  /// Editor for Workspace.
  /// </summary>
  internal class WorkspaceViewModel : PropertyChangedBase {
    private string _name;
    private ObservableCollection<ProjectViewModel> _projects;

    public long ID { get; set; }
    public string Ref { get; set; }

    public string Name {
      get { return _name; }
      set {
        if (_name != value) {
          _name = value;
          NotifyOfPropertyChange(() => Name);
        }
      }
    }

    public ObservableCollection<ProjectViewModel> Projects {
      get { return _projects; }
      set {
        // Compares references, so assigning a new collection notifies, while adding or removing
        // items is reported through the collection's own events.
        if (_projects != value) {
          _projects = value;
          NotifyOfPropertyChange(() => Projects);
        }
      }
    }
  }
}
