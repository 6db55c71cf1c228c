using Castle.MicroKernel.Registration;
using Castle.Windsor;
using A;

namespace Brarozo.Shell.Infrastructure.Startup
{
    public static partial class Registration
    {
        static partial void RegisterLicensing(IWindsorContainer container)
        {
            container.Register(
                Component.For<TF>().ImplementedBy<YF>().LifestyleSingleton(),
                Component.For<LicenseValidator>().LifestyleSingleton());
        }
    }
}
