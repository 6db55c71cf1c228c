/*
 * Wraps a project model for data binding. CopyFromModel fills the ID, name and key, and builds a
 * fresh IssueTypeViewModel for each model issue type, passing each one the project's current
 * EnvironmentInfo. ToModel goes the other way and turns every issue type view model back into its
 * model. Only IssueTypes raises a change notification, so a bound view notices when the whole list
 * is replaced, but changes to the plain text properties are not announced.
 */
using System.Linq;
using System.Collections.ObjectModel;
using Caliburn.PresentationFramework;
namespace solreVan.Publishing.Jira.ViewModels {
    class ProjectViewModel : PropertyChangedBase {
        string iD;
        string key;
        string name;
        string environment;
        /// <summary>
        /// The backing list starts empty rather than null, so ToModel on a new instance still
        /// produces an empty issue type collection.
        /// </summary>
        public ObservableCollection<IssueTypeViewModel> issueTypes =new ObservableCollection<IssueTypeViewModel>();
        public ProjectViewModel() {

        }
        public string ID {
            get {
                return iD;
            }
            set {
                iD=value;
            }
        }
        public string ProjectKey {
            get {
                return key;
            }
            set {
                key = value;
            }
        }
        public string Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }
        public string EnvironmentInfo {
            get {
                return environment;
            }
            set {
                environment = value;
            }
        }
        public ObservableCollection<IssueTypeViewModel> IssueTypes {
            get {
                return issueTypes;
            }
            set {
                // The comparison is by reference, so assigning the same collection again raises no
                // notification; a new collection always does.
                if (issueTypes != value) {
                    issueTypes = value;
                    NotifyOfPropertyChange(() => IssueTypes);
                }
            }
        }
        public void CopyFromModel(Models.Project model) {
            this.ID = model.ID;
            this.Name = model.Name;
            this.ProjectKey = model.ProjectKey;
            ObservableCollection<IssueTypeViewModel> list =new ObservableCollection<IssueTypeViewModel>();
            foreach (var item in model.IssueTypes) {
                IssueTypeViewModel vmIssueType = new IssueTypeViewModel();
                // EnvironmentInfo must be set before CopyFromModel is called, because each issue
                // type receives the value present at this point.
                vmIssueType.EnvironmentInfo = this.EnvironmentInfo;
                vmIssueType.CopyFromModel(item);
                list.Add(vmIssueType);
            }
            // The list is filled first and assigned once at the end, so the view is refreshed by a
            // single notification.
            this.IssueTypes = list;
        }
        
        public Models. Project ToModel() {
            // EnvironmentInfo is not written into the model; only the ID, name, key and issue
            // types go back.
            Models.Project model = new Models.Project() {
                ID = this.ID,
                Name = this.Name,
                ProjectKey = this.ProjectKey,
                IssueTypes = new System.Collections.ObjectModel.Collection<Models.IssueType>(this.IssueTypes.Select((vm) => vm.ToModel()).ToList())
            };
            return model;
        }
    }
}
