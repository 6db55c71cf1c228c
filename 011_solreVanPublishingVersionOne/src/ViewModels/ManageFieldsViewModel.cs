/*
 * Backs the dialog that lists and manages the fields set up for one project. The constructor loads
 * Fields through FieldViewModelUtils and wires reload, edit and delete commands, each of which
 * takes the clicked field as its parameter. AddField and EditField open a CustomFieldViewModel
 * dialog and copy its results into a new FieldViewModel. Changes stay in Fields until Save
 * serializes them to XML, writes them into the shared settings dictionary and closes with true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Caliburn.PresentationFramework.Screens;
using solreVan.Core.Command;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.VersionOne.Models;

using VersionOne.SDK.ObjectModel;

namespace solreVan.Publishing.VersionOne.ViewModels
{
    class ManageFieldsViewModel : Screen, IDisposable
    {
        #region Private Fields

        private VersionOneConnector _versionOneAdapter;
        private ProjectItem _project;
        private ObservableCollection<FieldViewModel> _fields;
        private ICommand _reloadCommand;
        private ICommand _editCommand;
        private ICommand _deleteCommand;
        /// <summary>
        /// The caller's dictionary; Save writes into it, so the caller sees the new entry after the
        /// dialog closes.
        /// </summary>
        private Dictionary<string, string> _settings;
        private IPublishingContext _context;

        #endregion

        public ManageFieldsViewModel(IPublishingContext context,
                                     VersionOneConnector versionOneAdapter, 
                                     ProjectItem project, 
                                     Dictionary<string, string> settings)
        {
            _project = project;
            DisplayName = Messages.ManageFieldsViewModel_Title;
            // Placeholder collection; LoadAllField replaces it with the loaded fields.
            Fields = new ObservableCollection<FieldViewModel>();
            _versionOneAdapter = versionOneAdapter;
            Settings = settings;

            Context = context;

            InitializeCommands();

            // Runs last; any load failure is wrapped in a PublishingException that escapes the
            // constructor.
            LoadAllField();
        }

        #region Public Commands

        public ICommand ReloadCommand
        {
            get { return _reloadCommand; }
            set { _reloadCommand = value;}
        }

        public ICommand EditCommand
        {
            get { return _editCommand; }
            set { _editCommand = value; }
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            set { _deleteCommand = value; }
        }
        #endregion

        #region Public Properties

        public ObservableCollection<FieldViewModel> Fields 
        {
            set
            {
                if (_fields != value)
                {
                    _fields = value;
                    NotifyOfPropertyChange(()=>Fields);   
                }
            }

            get { return _fields; }
        }

        public Dictionary<string, string> Settings
        {
            get { return _settings;}
            private set { _settings = value; }
        }

        public IPublishingContext Context
        {
            get { return _context; }   
            private set { _context = value; }
        }

        #endregion

        private void InitializeCommands()
        {
             // Each lambda forwards the command parameter, the clicked FieldViewModel; every
             // handler ignores a null parameter.
             ReloadCommand = new RelayCommand(param => ReloadField(param));
             EditCommand = new RelayCommand(param => EditField(param));
             DeleteCommand = new RelayCommand(param => DeleteField(param));
        }

        #region Private Commands

        /// <summary>
        /// Acts only on Dropdown fields and silently ignores the rest. It replaces the field's
        /// accepted values with a fresh list fetched for its ListType and reports completion with
        /// the field's name.
        /// </summary>
        private void ReloadField(object param)
        {
            if (param != null)
            {
                var field = (FieldViewModel) param;

                if (field.Type == FieldType.Dropdown)
                {
                    try
                    {
                        // The wait cursor is cleared on success, and also before the error box if
                        // GetAcceptedValue throws.
                        Mouse.OverrideCursor = Cursors.Wait;
                        field.AcceptedValues = new ObservableCollection<AcceptedValue>(_versionOneAdapter.GetAcceptedValues(field.ListType));
                        Mouse.OverrideCursor = null;

                        MessageBoxResult result = Context.Inform(string.Format(Messages.Reload_LoadingComplete, field.Name));
                    }
                    catch (Exception exception)
                    {
                        Mouse.OverrideCursor = null;
                        MessageBoxResult result = Context.Error(exception.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the edit dialog for the clicked field. On a true result it swaps in a new
        /// FieldViewModel at the same position.
        /// </summary>
        private void EditField(object param)
        {
            if (param != null)
            {
                var field = (FieldViewModel) param;
                var customFieldViewModel = new CustomFieldViewModel(Context, _versionOneAdapter, Fields,field);
                
                var result = Context.ShowDialog(customFieldViewModel);

                // A false or missing dialog result leaves the field untouched.
                if (result.HasValue && result.Value)
                {
                     // The index is read before removal so the replacement keeps the field's place
                     // in the list.
                     var index = Fields.IndexOf(field);   
                     Fields.Remove(field);
                     NotifyOfPropertyChange(() => Fields);

                     var editField = new FieldViewModel();
                     editField.AcceptedValues = customFieldViewModel.AcceptedValues;
                     editField.Type = customFieldViewModel.Type;
                     editField.Name = customFieldViewModel.Name;
                     editField.SystemName = customFieldViewModel.SystemName;
                     editField.ListType = customFieldViewModel.ListType;
                     // An edited field starts with an empty Value.
                     editField.Value = string.Empty;

                     // Types other than Dropdown drop accepted values and list type. For example,
                     // a Dropdown field changed to CheckBox ends with an empty collection and
                     // ListType "".
                     if (editField.Type != FieldType.Dropdown)
                     {
                         editField.AcceptedValues = new ObservableCollection<AcceptedValue>();
                         editField.ListType = string.Empty;
                     }
                       
                     // The dialog does not edit these flags, so they are carried over from the
                     // original field.
                     editField.IsDeletable = field.IsDeletable;
                     editField.IsDisplayable = field.IsDisplayable;
                     editField.IsEditable = field.IsEditable;
                     
                     Fields.Insert(index, editField);
                     NotifyOfPropertyChange(() => Fields);
                }
            }
        }

        private void DeleteField(object param)
        {
            if (param != null)
            {
                // Removes by reference; a field not in the list is ignored by Remove.
                Fields.Remove((FieldViewModel) param);
                NotifyOfPropertyChange(() => Fields);
            }
        }
        #endregion

        /// <summary>
        /// A cancelled or dismissed dialog adds nothing. New fields are added at the end, deletable
        /// and editable but not displayable, with the dialog's values copied unchanged.
        /// </summary>
        public void AddField()
        {
            var customFieldViewModel = new CustomFieldViewModel(Context, _versionOneAdapter, Fields);
            
            var result = Context.ShowDialog(customFieldViewModel);
            
            if (result.HasValue)
            {
                if (result.Value)
                {
                    Fields.Add(new FieldViewModel
                                   {
                                       AcceptedValues = customFieldViewModel.AcceptedValues,
                                       Type = customFieldViewModel.Type,
                                       Name = customFieldViewModel.Name,
                                       SystemName = customFieldViewModel.SystemName,
                                       ListType = customFieldViewModel.ListType,
                                       IsDeletable = true,
                                       IsDisplayable = false,
                                       IsEditable = true
                                   });
                }   
            }
        }

        public  void Save()
        {
            // Converts each view model to its stored Field form in list order and serializes the
            // whole list as one XML string.
            string fieldSettings = MappingUtils.ToXml(Fields.Select(f => f.ToModel<Field>()).ToList());

            // The key combines the connector URL and the project id, so each server and project
            // pair keeps its own entry; an existing entry is overwritten.
            Settings[string.Format(Messages.ManageFieldsViewModel_Settings_Key, _versionOneAdapter.Settings.Url, _project.Id)] = fieldSettings;
            
            TryClose(true);
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        public void OnError(Exception exception)
        {
            // Shows the error and then closes with false, so nothing is saved.
            MessageBoxResult result = Context.Error(exception.Message);
            TryClose(false);
        }

        void LoadAllField()
        {
            try
            {
                // Builds the list from the project, the connector settings, the shared settings
                // dictionary and the default config path; any failure is rethrown as a
                // PublishingException with the original as inner exception.
                Fields = new ObservableCollection<FieldViewModel>(FieldViewModelUtils.BuildFieldViewModels(_project, _versionOneAdapter.Settings, Settings, FieldViewModelUtils.DefaultConfigPath));
            }
            catch (Exception exception)
            {
                throw new PublishingException(Messages.ManageFieldsViewModel_LoadField_Excception, exception);
            }
        }
    }
}
