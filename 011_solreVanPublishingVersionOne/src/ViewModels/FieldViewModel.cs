/*
 * Bindable form of one field. Every property setter stores the new value and raises
 * PropertyChanged with the property's name only when the value differs. GetViewModel builds an
 * instance from a stored Field, and ManageFieldsViewModel.Save maps the other way through
 * ToModel<Field>(). Instances are compared by reference elsewhere: CustomFieldViewModel uses this
 * to skip the field being edited, and ManageFieldsViewModel uses it to find a field's position in
 * the list.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Caliburn.PresentationFramework.Screens;
using VersionOne.SDK.ObjectModel;
using solreVan.Publishing.VersionOne.Models;
using solreVan.Publishing.VersionOne.Utilities;
using solreVan.Core.Utilities;
using log4net;

namespace solreVan.Publishing.VersionOne.ViewModels
{
    /// <summary>
    /// View model class for field
    /// </summary>
    public class FieldViewModel : INotifyPropertyChanged
    {
        #region Private Fields

        private string _name;
        private string _systemName;
        private bool _isDisplayable;
        private bool _isEditable;
        private bool _isDeletable;
        private FieldType _type;
        private string _listType;
        /// <summary>
        /// Relevant only to Dropdown fields; ManageFieldsViewModel.EditField empties it when the
        /// type is anything else.
        /// </summary>
        private ObservableCollection<AcceptedValue> _acceptedValues;
        private string _value;
        #endregion

        #region Public Properties

        public string Name
        {
            get { return _name;}
            set
            {
                // String inequality compares text, so assigning equal text again raises no event.
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string SystemName
        {
            get { return _systemName;}
            set
            {
                if (_systemName != value)
                {
                    _systemName = value;
                    OnPropertyChanged("SystemName");
                }
            }
        }

        public bool IsDisplayable 
        {
            get { return _isDisplayable;}
            set
            {
                if (_isDisplayable != value)
                {
                    _isDisplayable = value;
                    OnPropertyChanged("IsDisplayable");
                }
            }
        }

        public bool IsEditable 
        {
            get { return _isEditable;}
            set
            {
                if (_isEditable != value)
                {
                    _isEditable = value;
                    OnPropertyChanged("IsEditable");
                }
            }
        }

        public bool IsDeletable
        {
            get { return _isDeletable;}
            set
            {
                if (_isDeletable != value)
                {
                    _isDeletable = value;
                    OnPropertyChanged("IsDeletable");
                }
            }
        }

        public FieldType Type
        {
            get { return _type;}
            set
            {
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        public string ListType
        {
            get { return _listType;}
            set
            {
                if (_listType != value)
                {
                    _listType = value;
                    OnPropertyChanged("ListType");
                }
            }
        }

        public ObservableCollection<AcceptedValue> AcceptedValues
        {
            get { return _acceptedValues;}
            set
            {
                // Compares references: a new collection with the same items still raises the
                // event, while changes inside the current collection do not pass through this
                // setter.
                if (_acceptedValues != value)
                {
                    _acceptedValues = value;
                    OnPropertyChanged("AcceptedValues");
                }
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }
        #endregion

        /// <summary>
        /// Maps a stored field onto a new view model; its accepted values become an observable copy.
        /// </summary>
        public static FieldViewModel GetViewModel(Field field)
        {
            var viewModel = new FieldViewModel().FromModel(field);
            // Replaces whatever FromModel set. A null list becomes an empty collection, so
            // bindings and later reloads always find a collection.
            viewModel.AcceptedValues = new ObservableCollection<AcceptedValue>(field.AcceptedValues ?? new AcceptedValue[0]);
            return viewModel;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
