using Castle.MicroKernel.Registration;
using Castle.Windsor;
using A;
using Brarozo.Shell.Services.Licensing;

namespace Brarozo.Shell.Infrastructure.Startup
{
    public static partial class Registration
    {
        /// <summary>
        /// One licensing service (YF) for the licence check and the view models.
        /// </summary>
        static partial void RegisterLicensing(IWindsorContainer container)
        {
            container.Register(
                Component.For<ILicensingService>().ImplementedBy<YF>().LifestyleSingleton(),
                Component.For<LicenseValidator>().LifestyleSingleton());
        }
    }
}
