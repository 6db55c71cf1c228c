/*
 * Registers the option settings and application services as shared singletons, and
 * ChangeTrackingService as transient, so every resolve of it returns a new tracker.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using solreVan;

namespace Brarozo.Shell.Infrastructure.Startup
{
    public static partial class Registration
    {
        static partial void RegisterSettings(IWindsorContainer container)
        {
            container.Register(
                Component.For<IOptionSettingsService>().ImplementedBy<OptionSettingsService>().LifestyleSingleton(),
                Component.For<IApplicationService>().ImplementedBy<ApplicationService>().LifestyleSingleton(),
                // Each settings window tracks its own changes.
                Component.For<global::A.ChangeTrackingService>().LifestyleTransient());
        }
    }
}
