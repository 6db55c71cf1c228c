/*
 * Holds one publishing field for binding: its name, type, value, default value, accepted values
 * and editing flags. Only the properties with backing fields raise change notification
 * (ShowInSubmissionScreen, IsEditable, IsDefaultValueEditable, Value, DefaultValue and
 * AcceptedValues). The plain auto-properties are meant to be filled before binding, because later
 * changes to them are not seen by the view.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Collections.ObjectModel;
using Caliburn.PresentationFramework;
using Caliburn.PresentationFramework.Screens;
using solreVan.Core.Utilities;
using Newtonsoft.Json;
using DropNet;
using DropNet.Exceptions;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using solreVan.Publishing.Contracts.Dialogs;
using System.Windows.Controls;
using solreVan.Core.Coroutine;


namespace solreVan.Publishing.Generic
{
    public class FieldViewModel : PropertyChangedBase
    {
        private bool _ShowInSubmissionScreen;
        private bool _isEditable;
        private bool _isDefaultValueEditable;
        private string _value;
        private string _defaultValue;
        private ObservableCollection<AcceptedValue> _acceptedValues = new ObservableCollection<AcceptedValue>();
        /// <summary>
        /// The dependent-name map is created here, so it is never null. Callers fill it through the
        /// interface, since its setter is private.
        /// </summary>
        public FieldViewModel()
        {
            DependentFieldNames = new Dictionary<string, string[]>();
        }
        /// <summary>
        /// The parent and dependency properties below are plain data. Nothing in this class links
        /// them to Value.
        /// </summary>
        public string ParentFieldValue { get; set; }
        public string Name { get; set; }
        public string ParentFieldName { get; set; }
        public string DisplayName { get; set; }
        public FieldType FieldType { get; set; }
        public bool IsFoundationField { get; set; }
        public bool HasDependentFields { get; set; }
        public bool IsRequired { get; set; }

        public bool ShowInSubmissionScreen
        {
            get { return _ShowInSubmissionScreen; }
            set
            {
                _ShowInSubmissionScreen = value;
                NotifyOfPropertyChange(() => ShowInSubmissionScreen);
            }
        }

        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                _isEditable = value;
                NotifyOfPropertyChange(() => IsEditable);
            }
        }

        public bool IsDefaultValueEditable
        {
            get { return _isDefaultValueEditable; }
            set
            {
                _isDefaultValueEditable = value;
                NotifyOfPropertyChange(() => IsDefaultValueEditable);
            }
        }

        /// <summary>
        /// Value and DefaultValue are stored as strings for every field type. A multiple-choice
        /// value is a comma-separated list of ids, as produced by MultipleSelectionField.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }
        public string DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                _defaultValue = value;
                NotifyOfPropertyChange(() => DefaultValue);
            }
        }

        public int DisplayOrder { get; set; }

        /// <summary>
        /// Replacing the whole collection notifies the view. Adding to or removing from the
        /// existing collection relies on ObservableCollection's own notifications.
        /// </summary>
        public ObservableCollection<AcceptedValue> AcceptedValues
        {
            get { return _acceptedValues; }
            set
            {
                _acceptedValues = value;
                NotifyOfPropertyChange(() => AcceptedValues);
            }
        }

        public IDictionary<string, string[]> DependentFieldNames { get; private set; }
    }
}
