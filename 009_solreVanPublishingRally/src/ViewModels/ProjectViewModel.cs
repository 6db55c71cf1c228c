/*
 * Holds one Rally project for the UI and converts it to and from the Project model. CopyFromModel
 * builds the field view models and then fills the pick lists of the Iteration, Release, Tags and
 * Owner fields from the project's lookup collections. MergeFields then applies saved field
 * settings onto those fields, so it must run after CopyFromModel for its selections to find
 * accepted values. ToModel writes the project back, and two read-only properties expose the shown
 * Requirement and TestCase fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Caliburn.PresentationFramework;
using solreVan.Publishing.Rally.Models;

namespace solreVan.Publishing.Rally.ViewModels
{
    internal class ProjectViewModel : PropertyChangedBase
    {
        #region Public Properties
        public Int64 ID { get; set; }

        public String Ref { get; set; }

        private String _name;
        public String Name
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

        private ObservableCollection<FieldViewModel> _fields;
        public ObservableCollection<FieldViewModel> Fields
        {
            get { return _fields; }
            set
            {
                if (!Equals(_fields, value))
                {
                    _fields = value;
                    NotifyOfPropertyChange(() => Fields);
                }
            }
        }

        public void CopyFromModel(Project model)
        {
            ID = model.ID;

            Name = model.Name;

            Ref = model.Ref;

            // A null Fields on the model leaves Fields null, and the early return below then skips
            // all pick-list filling.
            Fields = model.Fields != null
                         ? new ObservableCollection<FieldViewModel>(model.Fields.Select(f => new FieldViewModel().CopyFromModel(f)).ToList())
                         : null;

            if (Fields == null) return;

            // Pick lists are matched by exact, case-sensitive field name; an absent field or a
            // null lookup list on the model leaves that field's accepted values untouched.
            var iterationField = Fields.FirstOrDefault(f => f.FieldName == "Iteration");

            if (iterationField != null
                && model.Iterations != null)
            {
                iterationField.AcceptedValues = new ObservableCollection<RefValue>(model.Iterations.Select(i => new RefValue { Ref = i.Ref, Name = i.Name }));
            }

            var releaseField = Fields.FirstOrDefault(f => f.FieldName == "Release");

            if (releaseField != null
                && model.Releases != null)
            {
                releaseField.AcceptedValues = new ObservableCollection<RefValue>(model.Releases.Select(r => new RefValue { Ref = r.Ref, Name = r.Name }));
            }

            var tagsField = Fields.FirstOrDefault(f => f.FieldName == "Tags");

            if (tagsField != null
                && model.Tags != null)
            {
                var tags = new ObservableCollection<RefValue>(model.Tags);
                tagsField.AcceptedValues = tags;
            }

            var ownerField = Fields.FirstOrDefault(f => f.FieldName == "Owner");
            if (ownerField != null
                && model.Users != null)
            {
                var users = new ObservableCollection<RefValue>(model.Users);

                // The empty RefValue at index 0 gives the owner list a blank first entry; it goes
                // into the new collection, not into the model's Users list.
                users.Insert(0, new RefValue());
                ownerField.AcceptedValues = users;
            }
        }

        /// <summary>
        /// A field with no matching setting, or any field when fieldSettings is null, ends with a
        /// null Value (a new WebLink for web-link fields) and keeps its current IsShowed.
        /// </summary>
        public void MergeFields(Collection<Field> fieldSettings)
        {
            if (Fields == null) return;

            foreach (var field in Fields)
            {
                var setting = fieldSettings == null ? null : fieldSettings.FirstOrDefault(f => f.FieldName == field.FieldName);

                if (setting != null
                    && field.Type == FieldType.List)
                {
                    // For list fields the setting value is a comma-separated string of Refs: "a,b"
                    // against accepted refs a and c marks only a as selected. Parts are not
                    // trimmed, so " b" would not match b.
                    if (setting.Value != null)
                    {
                        foreach (var refValue in from value in ((string)setting.Value).Split(',') 
                                                 let currentValue = value 
                                                 select field.AcceptedValues.FirstOrDefault(v => v.Ref == currentValue) into refValue 
                                                 where refValue != null select refValue)
                        {
                            refValue.IsSelected = true;
                        }
                    }
                }

                // List fields also receive the raw setting string as their Value, after their
                // selections are marked.
                field.Value = setting != null ? setting.Value : null;

                if (field.Value == null
                    && field.Type == FieldType.WebLink)
                {
                    field.Value = new WebLink();
                }

                field.IsShowed = setting != null ? setting.IsShowed : field.IsShowed;
            }
        }

        /// <summary>
        /// Only the id, name, ref and fields are written back; iterations, releases, tags and users
        /// are not carried into the new Project.
        /// </summary>
        public Project ToModel()
        {
            return new Project
            {
                ID = ID,
                Name = Name,
                Ref = Ref,
                Fields = new Collection<Field>(Fields.Select(f => f.ToModel()).ToList())
            };
        }

        public FieldViewModel RequirementField
        {
            get
            {
                if (Fields == null) return null;

                // A hidden Requirement field gives null, the same as a missing one.
                return Fields.FirstOrDefault(f => f.FieldName == "Requirement" && f.IsShowed);
            }
        }

        public FieldViewModel TestCaseField
        {
            get
            {
                if (Fields == null) return null;

                return Fields.FirstOrDefault(f => f.FieldName == "TestCase" && f.IsShowed);
            }
        }
        #endregion
    }
}
