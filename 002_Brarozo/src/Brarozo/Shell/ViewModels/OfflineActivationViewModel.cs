/*
 * Builds an offline activation request of four key=value lines. It writes the request to a file
 * the user chooses, or to a temporary folder from which the file is handed to a mail send.
 */
using System;
using System.IO;
using Caliburn.PresentationFramework.Screens;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Services.Licensing;
using solreVan.Core.Utilities;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// Writes the activation request (computer id, activation code, e-mail) to a file that is
    /// sent by e-mail (FirstOption) or saved (SecondOption) for the vendor.
    /// </summary>
    internal class OfflineActivationViewModel : Screen
    {
        private const string RequestFileName = "ActivationRequest.txt";

        private readonly ILicensingService licensingService;

        public OfflineActivationViewModel(ILicensingService licensingService)
        {
            this.licensingService = licensingService;
            DisplayName = Strings.OfflineActivationView_DisplayName;
            // Sending is the starting choice. SecondOption is only the inverse of FirstOption, so
            // the two options can never both be true.
            FirstOption = true;
        }

        public string Email { get; set; }

        public string ActivationCode { get; set; }

        public bool FirstOption { get; set; }

        public bool SecondOption
        {
            get { return !FirstOption; }
            set { FirstOption = !value; }
        }

        public ActivationOfflineEnum Mode
        {
            get { return FirstOption ? ActivationOfflineEnum.SendFile : ActivationOfflineEnum.SaveFile; }
        }

        public void Ok()
        {
            string file;
            if (Mode == ActivationOfflineEnum.SaveFile)
            {
                var saveAs = WindowUtils.ShowSaveAsDialog(RequestFileName, "Text files (*.txt)|*.txt");
                // Cancelling the save dialog returns before anything is written and keeps the
                // window open.
                if (saveAs == null) return;
                file = saveAs.FileName;
            }
            else
            {
                // The send path asks the user nothing: the file gets a fixed name inside the
                // folder returned by CreateTempFolder.
                file = Path.Combine(AppUtils.CreateTempFolder(), RequestFileName);
            }

            // Each line ends with CRLF; the machine name comes from the running computer, not from
            // user input.
            File.WriteAllText(file, string.Format("ComputerID={0}\r\nActivationCode={1}\r\nEmail={2}\r\nMachineName={3}\r\n",
                licensingService.ComputerId, ActivationCode, Email, Environment.MachineName));
            if (Mode == ActivationOfflineEnum.SendFile)
            {
                // Errors passed to the callback are shown with ShowError; once Send returns, the
                // dialog closes with true below.
                global::A.MapiMail.Send(Strings.OfflineActivationView_DisplayName, Strings.OfflineActivationMailBody, new[] { file }, error => WindowUtils.ShowError(error));
            }
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
