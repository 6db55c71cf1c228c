/*
 * A bindable form of a single field that mirrors a Field model and converts to and from it.
 * IsShowed, Value and AcceptedValues raise change notifications only when the new value differs.
 * ToModel and CopyFromModel each copy the accepted-values list into a new collection, so the
 * view-model and the model never share that list. For lookup, reference and user-list fields,
 * CopyFromModel re-points Value at the matching entry of the copied list by ID.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Caliburn.PresentationFramework;
using solreVan.Publishing.Hpqc.Models;

namespace solreVan.Publishing.Hpqc.ViewModels
{
    internal class FieldViewModel : PropertyChangedBase
    {
        private bool _isShowed;
        private dynamic _value;
        private ObservableCollection<NameIDValue> _acceptedValues;

        public FieldViewModel(FieldType type, string name, string label, bool isShowed = true, bool isSystem = true, bool isRequired = false)
        {
            Type = type;
            Name = name;
            Label = label;
            IsShowed = isShowed;
            System = isSystem;
            Required = isRequired;
        }

        public FieldType Type { get; private set; }

        public string Name { get; private set; }

        public string Label { get; private set; }

        public bool System { get; set; }

        public bool Required { get; set; }

        /// <summary>
        /// Maps to the model's OriginalListID in both ToModel and CopyFromModel.
        /// </summary>
        public int? OriginalID { get; set; }

        public int? ListID { get; set; }

        public bool IsShowed
        {
            get { return _isShowed; }
            set
            {
                if (_isShowed != value)
                {
                    _isShowed = value;
                    NotifyOfPropertyChange(() => IsShowed);
                }
            }
        }

        public dynamic Value
        {
            get { return _value; }
            set
            {
                // Because both sides are dynamic, the inequality is bound at run time using the
                // operands' runtime types.
                if (_value != value)
                {
                    _value = value;
                    NotifyOfPropertyChange(() => Value);
                }
            }
        }

        public ObservableCollection<NameIDValue> AcceptedValues
        {
            get { return _acceptedValues; }
            set
            {
                if (_acceptedValues != value)
                {
                    _acceptedValues = value;
                    NotifyOfPropertyChange(() => AcceptedValues);
                }
            }
        }

        public Field ToModel()
        {
            // Value is passed through as it is, while a null AcceptedValues stays null.
            return new Field
            {
                Type = Type,
                Name = Name,
                Label = Label,
                IsShowed = IsShowed,
                System = System,
                Required = Required,
                Value = Value,
                ListID = ListID,
                OriginalListID = OriginalID,
                AcceptedValues = AcceptedValues != null
                                     ? new Collection<NameIDValue>(AcceptedValues)
                                     : null
            };
        }

        public static FieldViewModel CopyFromModel(Field model)
        {
            // AcceptedValues is set in the initializer before Value, because the list lookup below
            // reads result.AcceptedValues.
            var result = new FieldViewModel(model.Type, model.Name, model.Label, model.IsShowed, model.System, model.Required)
                             {
                                 ListID = model.ListID,
                                 OriginalID = model.OriginalListID,
                                 AcceptedValues = model.AcceptedValues != null ? new ObservableCollection<NameIDValue>(model.AcceptedValues) : null
                             };
            if (result.Type == FieldType.LookupList ||
                result.Type == FieldType.Reference ||
                result.Type == FieldType.UsersList)
            {
                // For example, if model.Value has ID 5, Value becomes the copied entry with ID 5,
                // or null if none matches. For these types a non-null model.Value must be a
                // NameIDValue, or the cast throws.
                result.Value = result.AcceptedValues != null && model.Value != null
                                   ? result.AcceptedValues.FirstOrDefault(v => v.ID == ((NameIDValue)model.Value).ID)
                                   : null;
            }
            else
            {
                result.Value = model.Value;
            }
            return result;
        }
    }
}
