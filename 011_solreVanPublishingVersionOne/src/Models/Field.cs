/*
 * Stored, serializable form of one field. ManageFieldsViewModel.Save turns each FieldViewModel
 * into a Field, writes the list to XML, and stores that XML in the settings dictionary.
 * FieldViewModel.GetViewModel maps a Field back into a bindable view model. Every property is a
 * DataMember with no logic, so changing a member here changes what is saved and read back.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace solreVan.Publishing.VersionOne.Models
{
    [DataContract(Namespace = "solreVan.Publishing.VersionOne.Models", Name = "Field")]
    public class Field
    {

        #region Private Fields

        private string _name;
        private string _systemName;
        private bool _isDisplayable;
        private bool _isEditable;
        private bool _isDeletable;
        private FieldType _type;
        /// <summary>
        /// List-type name that the connector's GetAcceptedValues uses to load values; the dialogs
        /// require it only when Type is Dropdown.
        /// </summary>
        private string _listType;
        /// <summary>
        /// May be null, for example when no values were stored; GetViewModel substitutes an empty
        /// collection.
        /// </summary>
        private IList<AcceptedValue> _acceptedValues;
        private string _value;
        #endregion

        #region Public Properties

        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [DataMember]
        public string SystemName
        {
            get { return _systemName; }
            set { _systemName = value; }
        }

        [DataMember]
        public bool IsDisplayable
        {
            get { return _isDisplayable; }
            set { _isDisplayable = value; }
        }

        [DataMember]
        public bool IsEditable
        {
            get { return _isEditable; }
            set { _isEditable = value; }
        }

        [DataMember]
        public bool IsDeletable
        {
            get { return _isDeletable; }
            set { _isDeletable = value; }
        }

        [DataMember]
        public FieldType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        [DataMember]
        public string ListType
        {
            get { return _listType; }
            set { _listType = value; }
        }

        [DataMember]
        public IList<AcceptedValue> AcceptedValues
        {
            get { return _acceptedValues; }
            set { _acceptedValues = value; }
        }

        [DataMember]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        #endregion
    }
}
