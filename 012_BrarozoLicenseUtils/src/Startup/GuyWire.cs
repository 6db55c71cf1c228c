using Caliburn.PresentationFramework.ApplicationModel;
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Brarozo.LicenseUtils.Dialogs;
using Brarozo.LicenseUtils.Factories;
using Brarozo.LicenseUtils.Services;
using Brarozo.LicenseUtils.ViewModels;

namespace Brarozo.LicenseUtils.Startup
{
    /// <summary>
    /// Builds the container the application runs on: view models, the dialog service, the view
    /// model and dialog factories (Windsor typed factories) and the dialog wrappers.
    /// </summary>
    internal class GuyWire
    {
        public IWindsorContainer Container { get; private set; }

        public void Wire()
        {
            Container = new WindsorContainer();
            Container.AddFacility<TypedFactoryFacility>();
            Container.Register(
                new ViewModelRegistration(),
                Component.For<IDialogService>().ImplementedBy<DialogService>(),
                Component.For<IViewModelFactory>().AsFactory(),
                Component.For<IDialogFactory>().AsFactory(),
                Component.For<OpenFileDialog>().LifestyleTransient(),
                Component.For<SaveFileDialog>().LifestyleTransient(),
                Component.For<FolderBrowserDialog>().LifestyleTransient());
        }

        /// <summary>
        /// Shows the singleton MainViewModel as the main window and returns it.
        /// </summary>
        public MainViewModel ShowRootModel()
        {
            var rootModel = Container.Resolve<MainViewModel>();
            Container.Resolve<IWindowManager>().Show(rootModel);
            return rootModel;
        }
    }
}
