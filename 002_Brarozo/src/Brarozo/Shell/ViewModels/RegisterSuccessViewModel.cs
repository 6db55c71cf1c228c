using Caliburn.PresentationFramework;
using System.Windows;
using Brarozo.Shell.Infrastructure.CaliburnExtensions;

using solreVan.Core.Coroutine;
using solreVan.Core.Utilities;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Views;
using System.Windows.Controls;
using Brarozo.Shell.Infrastructure;

namespace Brarozo.Shell.ViewModels
{
    internal class RegisterSuccessViewModel : BaseWindowViewModel<RegisterSuccessView>
    {
        private bool isFreeActivation;
        private string message;
        private string email;

        public RegisterSuccessViewModel()
        {
        }

        /// <summary>
        /// The title and message are built once here, so IsFreeActivation and Email must be set
        /// before initialization. Message has no change notification, so later changes are not
        /// shown.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            DisplayName = IsFreeActivation ? "Thank You" : "Activation Successful";
            Message = "You've successfully activated Brarozo for " + Email + " on this computer.";
        }

        public bool IsFreeActivation
        {
            get { return isFreeActivation; }
            set { isFreeActivation = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        public void ViewTutorial()
        {
			WindowUtils.ShowOnBrowser("https://www.youtube.com/watch?v=Op9_XOTTsJY&list=PLeuV3-C3VFKj5-_d5y2ae-gP49CQ5FnGv");
        }

        public void Start()
        {
            // True is returned as the dialog result for Start and false for Back.
            TryClose(true);
        }

        public void Back()
        {
            TryClose(false);
        }
		
    }
}
