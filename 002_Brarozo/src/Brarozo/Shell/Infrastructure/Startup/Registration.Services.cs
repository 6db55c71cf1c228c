using Castle.MicroKernel.Registration;
using Castle.Windsor;
using A;
using Brarozo.Shell.Infrastructure.CaliburnExtensions;
using Brarozo.Shell.Infrastructure.Dialogs;
using Brarozo.Shell.Services.Dropbox;

namespace Brarozo.Shell.Infrastructure.Startup
{
    public static partial class Registration
    {
        /// <summary>
        /// The services the view models take in their constructors, registered before
        /// ConfigureWindsor; Caliburn adds its own (view locator, binder, event aggregator) where
        /// these leave a gap. The services of settings, licensing, documents and the editor are
        /// registered by the other halves of this class.
        /// </summary>
        public static void RegisterServices(IWindsorContainer container)
        {
            RegisterWindowManager(container);
            container.Register(
                Component.For<IViewModelFactory>().ImplementedBy<ViewModelFactory>().LifestyleSingleton(),
                Component.For<IDialogFactory>().ImplementedBy<DialogFactory>().LifestyleSingleton(),
                // The file and folder dialogs and their view models.
                ShellClasses().InSameNamespaceAs<IDialogFactory>()
                    .WithServiceSelf().WithService.Select().LifestyleTransient(),
                Component.For<IPublishingPluginHost>().ImplementedBy<MEFLoader>().LifestyleSingleton(),
                Component.For<IDropboxHelper>().ImplementedBy<solreVan.DropboxHelper>().LifestyleTransient());
            RegisterSettings(container);
            RegisterLicensing(container);
            RegisterDocuments(container);
            RegisterEditor(container);
        }

        static partial void RegisterWindowManager(IWindsorContainer container);

        static partial void RegisterSettings(IWindsorContainer container);

        static partial void RegisterLicensing(IWindsorContainer container);

        static partial void RegisterDocuments(IWindsorContainer container);

        static partial void RegisterEditor(IWindsorContainer container);
    }
}
