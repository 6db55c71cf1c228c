using System;
using System.Collections.Generic;
using Caliburn.PresentationFramework.Screens;
using System.Diagnostics;
using Brarozo.LicenseUtils.Services.Licensing;
using Brarozo.LicenseUtils.Services;
using Brarozo.LicenseUtils.Services.Mailing;
using Brarozo.LicenseUtils.Utilities;
using Brarozo.LicenseUtils.Models;
using Caliburn.Core.Invocation;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using log4net;
using Brarozo.LicenseUtils.Dialogs;

namespace Brarozo.LicenseUtils.ViewModels
{
    /// <summary>
    /// Base for wizard steps. By default a step is invalid and offers no next step; subclasses
    /// override both.
    /// </summary>
    abstract class WizardViewModelBase : Screen
    {
        /// <summary>
        /// Return next step view model
        /// </summary>
        /// <returns>New view model to navigate to</returns>
        public virtual WizardViewModelBase Next()
        {
            return null;
        }

        /// <summary>
        /// Gets the validation status of the page.
        /// </summary>
        /// <returns><b>true</b> if the page is valid; otherwise <b>false</b>.</returns>
        public virtual bool IsValid
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Offline deactivation step: depending on Action, it either mails a license request file to
    /// the vendor or saves it where the user chooses.
    /// </summary>
    class DeactivateOfflineViewModel : WizardViewModelBase
    {
        readonly IDialogService _dialogService;
        DeactivateActionEnum _action;

        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>The action.</value>
        public DeactivateActionEnum Action
        {
            get { return _action; }
            set 
            {
                if (_action != value)
                {
                    _action = value;
                    NotifyOfPropertyChange(() => Action);
                }
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="DeactivateOfflineViewModel"/> class.
        /// </summary>
        public DeactivateOfflineViewModel(IDialogService dialogService)
        {
            DisplayName = "Deactivate license offline";
            _dialogService = dialogService;
        }

        /// <summary>
        /// Opens the email client.
        /// </summary>
        public void OpenEmail()
        {
            // Any exception from launching the mailto handler is swallowed, so no error reaches
            // the user.
            try
            {
                Process.Start("mailto:license@vendor.example");
            }
            catch { }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public override bool IsValid
        {
            // This step is valid whatever Action holds.
            get { return true; }
        }

        /// <summary>
        /// Return next step view model
        /// </summary>
        /// <returns>New view model to navigate to</returns>
        public override WizardViewModelBase Next()
        {
            // A null result means no next step: after an error, a dismissed or empty save dialog,
            // or an Action matching neither case.
            FinishViewModel finish = null;
            try
            {
                switch (Action)
                {
                    case DeactivateActionEnum.SendFile:
                        // No target path is given here; the returned file is what gets handed to
                        // the mailer.
                        var file = new LicenseService().GenerateLicenseInfoFile(AppUtils.LicenseFilePath, null);
                        new ClientMailingService().SendMail("license@vendor.example", string.Empty, string.Empty, new[] { file });
                        finish = new FinishViewModel { Message = "You will receive a confirmation email when your license is deactivated." };
                        break;
                    case DeactivateActionEnum.SaveFile:
                        var save = new SaveFileDialogViewModel();
                        save.Filter = "Text File|*.txt";
                        save.FileName = "request.txt";
                        save.AddExtension = true;                        
                        save.OverwritePrompt = true;
                        save.SupportMultiDottedExtensions = true;
                        _dialogService.ShowSaveFileDialog(save);
                        // The request is written only when the dialog reports success and a file
                        // name is set.
                        if (save.Result.GetValueOrDefault(false) && !string.IsNullOrEmpty(save.FileName))
                        {
                            var targetFile = save.FileName;
                            new LicenseService().GenerateLicenseInfoFile(AppUtils.LicenseFilePath, targetFile);
                            finish = new FinishViewModel { Message = "You will received a confirmation email when your license is deactivated." };
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure, from generating the file or from mailing it, is logged and shown,
                // and null is returned.
                OnError(ex);
            }
            return finish;
        }

        public void OnError(Exception ex)
        {
            // The log gets the full exception, but the user sees only its message.
            Logger.Error(ex.Message, ex);
            _dialogService.ShowError(ex.Message);
        }

        /// <summary>
        /// Logger named after this class.
        /// </summary>
        static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
