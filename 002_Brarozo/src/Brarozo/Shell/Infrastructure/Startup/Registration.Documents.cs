using Castle.MicroKernel.Registration;
using Castle.Windsor;
using A;
using solreVan;

namespace Brarozo.Shell.Infrastructure.Startup
{
    public static partial class Registration
    {
        static partial void RegisterDocuments(IWindsorContainer container)
        {
            container.Register(
                Component.For<MF>().ImplementedBy<DocumentService>().LifestyleSingleton(),
                Component.For<IZipService>().ImplementedBy<ZipService>().LifestyleSingleton());
        }
    }
}
