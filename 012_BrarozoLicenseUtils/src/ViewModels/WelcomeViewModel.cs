/*
 * First wizard page: the user picks a task, and Next turns that choice into the matching page,
 * created through the view-model factory.
 */
using System.Threading.Tasks;
using Caliburn.PresentationFramework;
using Caliburn.PresentationFramework.ViewModels;
using Brarozo.LicenseUtils.Models;
using Brarozo.LicenseUtils.Factories;

namespace Brarozo.LicenseUtils.ViewModels
{
    internal class WelcomeViewModel : WizardViewModelBase
    {
        private readonly IViewModelFactory _viewModelFactory;
        private TaskEnum _task;

        public TaskEnum Task
        {
            get { return _task; }
            set
            {
                if (_task != value)
                {
                    _task = value;
                    NotifyOfPropertyChange(() => Task);
                }
            }
        }

        public WelcomeViewModel(IViewModelFactory viewModelFactory)
        {
            _viewModelFactory = viewModelFactory;
            DisplayName = "Welcome to solreVan Utility";
        }

        /// <summary>
        /// Returns null for any task value outside the two handled cases, which MainViewModel
        /// treats as staying on this page.
        /// </summary>
        public override WizardViewModelBase Next()
        {
            switch (Task)
            {
                case TaskEnum.ImportLicense:
                    return _viewModelFactory.Create<ImportLicenseViewModel>();
                case TaskEnum.DeactivateOffline:
                    return _viewModelFactory.Create<DeactivateOfflineViewModel>();
            }

            return null;
        }

        /// <summary>
        /// Always true, so Next is enabled from the start with whatever Task value is current.
        /// </summary>
        public override bool IsValid
        {
            get { return true; }
        }
    }
}
