/*
 * Wizard page that lets the user pick a license file, then copies it over the application's
 * license path and resets a first-time-use registry value. Changing LicenseFilePath publishes a
 * ValidateResultEvent, so the main wizard re-reads IsValid and enables Next once a path is
 * present. Next returns a FinishViewModel on success. On any exception it reports the error
 * through OnError and returns null, which keeps the wizard on this page.
 */
using System;
using System.IO;
using System.Reflection;

using Caliburn.PresentationFramework;
using Caliburn.PresentationFramework.ApplicationModel;
using Caliburn.PresentationFramework.Filters;
using log4net;

using Brarozo.LicenseUtils.Dialogs;
using Brarozo.LicenseUtils.Events;
using Brarozo.LicenseUtils.Services;
using Brarozo.LicenseUtils.Utilities;
using Microsoft.Win32;

namespace Brarozo.LicenseUtils.ViewModels
{
    /// <summary>
    /// Rescue names OnError as the method that handles exceptions thrown by actions on this view
    /// model.
    /// </summary>
    [Rescue("OnError")]
    internal class ImportLicenseViewModel : WizardViewModelBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogService _dialogService;
        private string _licenseFilePath;

        public ImportLicenseViewModel(IDialogService dialogService, IEventAggregator eventAggregator)
        {
            _dialogService = dialogService;
            _eventAggregator = eventAggregator;
            DisplayName = "Import license";
        }

        #region Members

        public string LicenseFilePath
        {
            get { return _licenseFilePath; }
            set
            {
                if (_licenseFilePath != value)
                {
                    _licenseFilePath = value;
                    NotifyOfPropertyChange(() => LicenseFilePath);

                    // Published after the change notification so that subscribers such as
                    // MainViewModel re-query CanNext against the new path.
                    _eventAggregator.Publish(new ValidateResultEvent());
                }
            }
        }

        #endregion Members

        #region Methods

        public void BrowseFile()
        {
            var dialogVM = new OpenFileDialogViewModel { Filter = "solreVan License|*.lic" };

            _dialogService.ShowOpenFileDialog(dialogVM);

            // A cancelled dialog or an empty file name clears the path rather than keeping the
            // previous one, which disables Next again.
            LicenseFilePath = (dialogVM.Result == true && !string.IsNullOrEmpty(dialogVM.FileName))
                ? dialogVM.FileName
                : null;
        }

        #endregion Methods

        #region WizardViewModelBase Overrides

        public override bool IsValid
        {
            get { return !string.IsNullOrEmpty(LicenseFilePath); }
        }

        public override WizardViewModelBase Next()
        {
            // Stays null unless both the copy and the registry write finish, which tells
            // MainViewModel not to advance.
            WizardViewModelBase viewModel = null;
            // The copy overwrites any existing file at the target path; if the copy throws, the
            // registry write is skipped.
            try
            {
                // copy license
                File.Copy(LicenseFilePath, AppUtils.LicenseFilePath, true);

                // clear ftu
                ClearFirstTimeUse();

                // Reached only after the copy and the registry write have both succeeded.
                viewModel = new FinishViewModel
                {
                    Message = "Your license is imported successfully. Changes will take effect when you restart solreVan.",
                };
            }
            catch (Exception e)
            {
                // The error is logged and shown here instead of propagating, so the method falls
                // through and returns null.
                OnError(e);
            }

            return viewModel;
        }

        /// <summary>
        /// Writes ftu = "0" as a string under HKCU\SOFTWARE\PellaTia, creating the key if it is
        /// absent. The finally block closes the key even when SetValue throws.
        /// </summary>
        private void ClearFirstTimeUse()
        {
            RegistryKey key = null;
            try
            {
                key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PellaTia", true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\PellaTia",
                                                            RegistryKeyPermissionCheck.ReadWriteSubTree);
                }

                key.SetValue("ftu", "0", RegistryValueKind.String);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        #endregion WizardViewModelBase Overrides

        #region Error Handling

        public void OnError(Exception ex)
        {
            // The exception message serves as both the log text and the error shown to the user.
            Logger.Error(ex.Message, ex);

            _dialogService.ShowError(ex.Message);
        }

        #endregion Error Handling
    }
}
