/*
 * Presents a project and its defect fields for editing and converts between this view and the
 * Project model. CopyFromModel builds one field view model per model field, fills each field's
 * accepted values from the project's users, releases, release cycles or lookup lists, and then
 * points each field's value at the matching accepted entry. ToModel reverses this. The available
 * lists and dependence rules are passed through by reference in both directions, and their setters
 * raise no change notification.
 */
namespace solreVan.Publishing.Hpqc.ViewModels
{
    using Caliburn.PresentationFramework;
    using Models;
    using System.Collections.ObjectModel;
    using System.Linq;

    internal class ProjectViewModel : PropertyChangedBase
    {
        private string _id;

        private string _name;

        private ObservableCollection<FieldViewModel> _defectFields;

        private Collection<LookupList> availableLists;

        private Collection<DependenceRule> dependenceRules;

        public ProjectViewModel()
        {
        }

        public Collection<LookupList> AvailableLists
        {
            get
            {
                return availableLists;
            }
            set
            {
                availableLists = value;
            }
        }

        public Collection<DependenceRule> DependenceRules
        {
            get
            {
                return dependenceRules;
            }
            set
            {
                dependenceRules = value;
            }
        }

        public string Id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    NotifyOfPropertyChange(() => Id);
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyOfPropertyChange(() => Name);
                }
            }
        }

        public ObservableCollection<FieldViewModel> DefectFields
        {
            get { return _defectFields; }
            set
            {
                if (_defectFields != value)
                {
                    _defectFields = value;
                    NotifyOfPropertyChange(() => DefectFields);
                }
            }
        }

        public void CopyFromModel(Project model)
        {
            Name = model.Name;
            Id = model.Id;
            // The old fields are replaced with an empty collection first, so a model without
            // defect fields leaves the view with none instead of the previous project's fields.
            DefectFields = new ObservableCollection<FieldViewModel>();
            AvailableLists = model.AvailableLists;
            DependenceRules = model.DependenceRules;
            if (model.DefectFields != null)
            {
                Collection<FieldViewModel> defectFields = new Collection<FieldViewModel>();
                foreach (Field f in model.DefectFields)
                {
                    FieldViewModel fvm = FieldViewModel.CopyFromModel(f);
                    switch (f.Type)
                    {
                        case FieldType.UsersList:
                            fvm.AcceptedValues = new ObservableCollection<NameIDValue>(model.Users);
                            break;
                        case FieldType.Reference:
                            // A reference field's choices depend only on how its name ends: a name
                            // ending in "Release ID" gets the releases, and one ending in "Cycle
                            // ID" gets the release cycles.
                            if (f.Name.EndsWith("Release ID"))
                            {
                                fvm.AcceptedValues = model.Releases != null
                                    ? new ObservableCollection<NameIDValue>(model.Releases)
                                    : null;
                            }
                            else if (f.Name.EndsWith("Cycle ID"))
                            {
                                fvm.AcceptedValues = model.ReleaseCycles != null
                                    ? new ObservableCollection<NameIDValue>(model.ReleaseCycles)
                                    : null;
                            }

                            if (fvm.AcceptedValues != null)
                            {
                                // A blank entry is put at the top only when there are real
                                // choices. For example, three releases give four options with the
                                // blank first, while an empty list stays empty.
                                if (fvm.AcceptedValues.Count > 0)
                                {
                                    fvm.AcceptedValues.Insert(0, new NameIDValue());
                                }
                            }
                            break;
                        case FieldType.LookupList:
                            // SingleOrDefault throws if two lists share the field's list id, and
                            // when nothing matches the field gets no accepted values. Each string
                            // in the list serves as both the ID and the name.
                            LookupList list = model.AvailableLists.SingleOrDefault(l => l.ListId == f.ListID);
                            fvm.AcceptedValues = list == null
                                                     ? null
                                                     : new ObservableCollection<NameIDValue>(
                                                           list.Values.Select(v => new NameIDValue { ID = v, Name = v }));
                            break;
                    }
                    // With no accepted values the raw model value is kept. Otherwise the model
                    // value is read as a NameIDValue and swapped for the accepted entry with the
                    // same ID, so the field holds the very object listed among its choices, or
                    // null when no entry matches.
                    fvm.Value = fvm.AcceptedValues == null
                                    ? f.Value
                                    : (f.Value == null ? null : fvm.AcceptedValues.SingleOrDefault(v => v.ID == ((NameIDValue)f.Value).ID));
                    defectFields.Add(fvm);
                }

                // The fields are gathered first and published in one assignment, which raises a
                // single change notification.
                DefectFields = new ObservableCollection<FieldViewModel>(defectFields);
            }
        }

        public Project ToModel()
        {
            Project project = new Project();
            project.Id = Id;
            project.Name = Name;
            project.DependenceRules = DependenceRules;
            project.AvailableLists = AvailableLists;
            // Each field view model converts itself back to a Field. DefectFields must not be null
            // here, since Select throws on a null source.
            project.DefectFields = new Collection<Field>(DefectFields.Select(fvm => fvm.ToModel()).ToList());
            return project;
        }
    }
}
