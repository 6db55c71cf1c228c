/*
 * Mirrors a Field model for UI binding. CopyFromModel fills this instance from a Field and returns
 * it for chaining, and ToModel builds a new Field from the current state. IsShowed, Value and
 * AcceptedValues raise change notifications only when the new value differs; the other properties
 * are plain auto-properties. Both directions copy accepted values into a new collection, so adding
 * or removing items on one side leaves the other untouched, though the RefValue items themselves
 * are shared.
 */
using System.Collections.ObjectModel;
using Caliburn.PresentationFramework;
using solreVan.Publishing.Rally.Models;

namespace solreVan.Publishing.Rally.ViewModels
{
    /// <summary>
    /// Represent an instance of Field model object for binding on interface
    /// </summary>
    internal class FieldViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Changing this or the other auto-properties after binding raises no notification, so a
        /// bound view keeps showing the old value.
        /// </summary>
        public string FieldName { get; set; }

        public string DisplayName { get; set; }

        public FieldType Type { get; set; }

        public bool IsRequired { get; set; }

        public bool IsCustom { get; set; }

        public int MaxLength { get; set; }

        private bool _isShowed = false;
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

        private dynamic _value;
        public dynamic Value
        {
            get { return _value; }
            set
            {
                // Because Value is dynamic, this comparison is bound at run time to the actual
                // types of the old and new values.
                if (_value != value)
                {
                    _value = value;
                    NotifyOfPropertyChange(() => Value);
                }
            }
        }

        private ObservableCollection<RefValue> _acceptedValues;
        public ObservableCollection<RefValue> AcceptedValues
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

        /// <summary>
        /// Helper method for convert and copy properties from an instance of Field class
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public FieldViewModel CopyFromModel(Field model)
        {
            FieldName = model.FieldName;
            DisplayName = model.DisplayName;
            Type = model.Type;
            IsRequired = model.IsRequired;
            IsCustom = model.IsCustom;
            IsShowed = model.IsShowed;
            MaxLength = model.MaxLength;
            // Value is assigned as is, so a reference-type value such as a WebLink is shared
            // between the model and this view model.
            Value = model.Value;
            // The model's accepted values must not be null, since the ObservableCollection
            // constructor throws ArgumentNullException for a null list.
            AcceptedValues = new ObservableCollection<RefValue>(model.AcceptedValues);
            return this;
        }

        /// <summary>
        /// Helper method for convert and return an instance of Field class
        /// </summary>
        /// <returns></returns>
        public Field ToModel()
        {
            return new Field()
                   {
                       FieldName = this.FieldName,
                       DisplayName = this.DisplayName,
                       Type = this.Type,
                       IsRequired = this.IsRequired,
                       IsCustom = this.IsCustom,
                       IsShowed = this.IsShowed,
                       Value = this.Value,
                       MaxLength = this.MaxLength,
                       AcceptedValues = new System.Collections.Generic.List<RefValue>(this.AcceptedValues)
                   };
        }
    }
}
