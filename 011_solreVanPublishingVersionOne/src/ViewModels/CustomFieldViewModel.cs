/*
 * Backs the dialog for adding or editing one custom field. ManageFieldsViewModel creates it with
 * the shared field list, plus the field being changed when editing, and shows it through
 * ShowDialog. On a true result the caller copies Name, SystemName, Type, ListType and
 * AcceptedValues back out. Save closes with true only after Validate leaves no error. GetValue
 * loads accepted values for the entered list type through the connector. Errors reach the view
 * through HasError and ErrorMessage rather than exceptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Caliburn.PresentationFramework.Screens;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.VersionOne.Models;
using log4net;
using AcceptedValue = solreVan.Publishing.VersionOne.Models.AcceptedValue;

namespace solreVan.Publishing.VersionOne.ViewModels
{
    class CustomFieldViewModel : Screen, IDisposable
    {
        #region Private fields

        private VersionOneConnector _versionOneAdapter;
        private Window _window;
        private EditMode _editMode;
        private FieldViewModel _fieldViewModel;
        private string _systemName;
        private string _name;
        private FieldType _type;
        private string _listType;
        private ObservableCollection<AcceptedValue> _acceptedValues;
        private bool _hasError;
        private string _errorMessage;
        private IPublishingContext _context;
        private ObservableCollection<FieldViewModel> _fields;

        /// <summary>
        /// Insert checks the new field for duplicates against every field; Edit leaves out the
        /// field being edited so it cannot collide with itself.
        /// </summary>
        private enum EditMode
        {
            Edit = 0,
            Insert = 1
        }

        #endregion
        /// <summary>
        /// Starts in Insert mode with CheckBox as the type and an empty accepted-value list. Fields
        /// is the caller's own collection; this class only reads it, for the duplicate check.
        /// </summary>
        public CustomFieldViewModel(IPublishingContext context, 
                                    VersionOneConnector versionOneAdapter,
                                    ObservableCollection<FieldViewModel> fields)
        {
            DisplayName = Messages.CustomFieldViewModel_Title_AddField;
            AcceptedValues = new ObservableCollection<AcceptedValue>();
            Type = FieldType.CheckBox;
            _versionOneAdapter = versionOneAdapter;

            AcceptedValues = new ObservableCollection<AcceptedValue>();
            Fields = fields;
            Context = context;
            _editMode = EditMode.Insert;
        }

        /// <summary>
        /// Runs the insert constructor first, then copies the field's values and switches to Edit
        /// mode. AcceptedValues starts as the same collection instance the field holds; GetValue
        /// later swaps in a new collection rather than changing that one.
        /// </summary>
        public CustomFieldViewModel(IPublishingContext context,
                                    VersionOneConnector versionOneAdapter,
                                    ObservableCollection<FieldViewModel> fields,
                                    FieldViewModel field) : this(context, versionOneAdapter, fields)
        {
            SystemName = field.SystemName;
            Name = field.Name;
            Type = field.Type;
            ListType = field.ListType;
            AcceptedValues = field.AcceptedValues;

            // Kept so that Validate can skip this exact instance, by reference, when looking for
            // duplicates.
            _fieldViewModel = field;

            _editMode = EditMode.Edit;
        }

        #region Public Properties

        public IPublishingContext Context
        {
            get { return _context; }   
            private set { _context = value;}
        }

        public string SystemName
        {
            set
            {
                if (_systemName != value)
                {
                    _systemName = value;
                    NotifyOfPropertyChange(() => SystemName);
                }
            }

            get { return _systemName; }

        }

        public string Name
        {
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyOfPropertyChange(() => Name);
                }
            }

            get { return _name; }
        }

        public FieldType Type
        {
            set
            {
                if (_type != value)
                {
                    _type = value;
                    NotifyOfPropertyChange(() => Type);
                    // IsSingleChoiceSelected is computed from _type, so it has to be announced
                    // whenever the type changes.
                    NotifyOfPropertyChange(() => IsSingleChoiceSelected);

                    // Revalidates only while an error is already shown. For example, switching
                    // from Dropdown to CheckBox with ListType empty clears the list-type error at
                    // once, without showing messages before the first Save.
                    if (HasError)
                        Validate();
                }
            }
            get { return _type; }
        }

        /// <summary>
        /// True only for Dropdown, the one type whose validation needs ListType.
        /// </summary>
        public bool IsSingleChoiceSelected
        {
            get { return _type == FieldType.Dropdown; }
        }

        public string ListType
        {
            set
            {
                if (_listType != value)
                {
                    _listType = value;
                    NotifyOfPropertyChange(() => ListType);
                }
            }
            get { return _listType; }
        }

        public ObservableCollection<AcceptedValue> AcceptedValues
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

        public bool HasError
        {
            get { return _hasError; }
            set
            {
                if (_hasError != value)
                {
                    _hasError = value;
                    NotifyOfPropertyChange(() => HasError);
                }
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    NotifyOfPropertyChange(() => ErrorMessage);
                }
            }
        }

        public ObservableCollection<FieldViewModel> Fields
        {
            get { return _fields; }
            set { _fields = value; }
        }
        #endregion

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            // The attached view must be a Window; any other view makes this cast throw
            // InvalidCastException.
            _window = (Window) view;
        }

        #region Commands

        public void Save()
        {
            // Clearing HasError first lets the check after Validate reflect only this run;
            // TryClose(true) gives the caller a true dialog result.
            HasError = false;
            Validate();

            if (!HasError)
            {
                TryClose(true);
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure. With both Name and SystemName empty,
        /// only the empty-name message appears.
        /// </summary>
        public void Validate()
        {
            HasError = false;
            ErrorMessage = string.Empty;

            if (string.IsNullOrEmpty(Name))
            {
                HasError = true;
                ErrorMessage = Messages.AddCustomField_Validation_EmptyName;
                return;
            }

            if (string.IsNullOrEmpty(SystemName))
            {
                HasError = true;
                ErrorMessage = Messages.AddCustomField_Validation_EmptySystemName;
                return;
            }

            // ListType is required only for Dropdown; other types may leave it empty.
            if (Type == FieldType.Dropdown)
            {
                 if (string.IsNullOrEmpty(ListType))
                {
                    HasError = true;
                    ErrorMessage = Messages.AddCustomField_Validation_EmptyListType;
                    return;
                }
            }

            FieldViewModel fieldViewModel = null;

            // A duplicate needs both Name and SystemName to match, compared with case-sensitive
            // string equality. An existing "Risk"/"Custom_Risk" blocks the same pair, but
            // "Risk"/"Custom_Risk2" or "risk"/"Custom_Risk" pass.
            if (_editMode == EditMode.Insert)
            {
                fieldViewModel = Fields.Where(f => f.Name == Name && f.SystemName == SystemName)
                        .FirstOrDefault();
            }
            else
            {
                // Excludes the edited field by reference, so saving it with unchanged names passes
                // the check.
                fieldViewModel = Fields.Where(f => f != _fieldViewModel && f.Name == Name && f.SystemName == SystemName)
                        .FirstOrDefault();
            }

            if (fieldViewModel != null)
            {
                HasError = true;
                ErrorMessage = Messages.AddCustomField_Validation_DuplicateField;
                return;
            }
        }

        /// <summary>
        /// Needs a ListType before calling the connector. On success it replaces AcceptedValues
        /// with a new collection. On failure it reports the message through Context.Error, leaves
        /// the previous values in place and leaves HasError false.
        /// </summary>
        public void GetValue()
        {
            if (string.IsNullOrEmpty(ListType))
            {
                HasError = true;
                ErrorMessage = Messages.AddCustomField_Validation_EmptyListType;
                return;
            }

            HasError = false;
            ErrorMessage = string.Empty;
            try
            {
                AcceptedValues = new ObservableCollection<AcceptedValue>(_versionOneAdapter.GetAcceptedValues(ListType));
            }
            catch (Exception ex)
            {
                MessageBoxResult result = Context.Error(ex.Message);
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
           
        }

        #endregion

        /// <summary>
        /// Shows the message and then closes with false, so the caller treats the dialog as
        /// cancelled.
        /// </summary>
        public void OnError(Exception exception)
        {
            MessageBoxResult result = Context.Error(exception.Message);
            TryClose(false);
        }
    }
}
