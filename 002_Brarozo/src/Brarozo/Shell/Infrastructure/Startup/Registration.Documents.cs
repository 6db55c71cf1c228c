/*
 * Registers the document, zip and capturing services with the Windsor container as singletons, so
 * every resolve of one of these interfaces shares one instance for the container's lifetime.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using A;
using solreVan;
using Brarozo.Shell.Services;
using Brarozo.Shell.Services.Document.Zipper;

namespace Brarozo.Shell.Infrastructure.Startup
{
    public static partial class Registration
    {
        static partial void RegisterDocuments(IWindsorContainer container)
        {
            container.Register(
                Component.For<IDocumentService>().ImplementedBy<DocumentService>().LifestyleSingleton(),
                Component.For<IZipService>().ImplementedBy<ZipService>().LifestyleSingleton(),
                Component.For<ICapturingService>().ImplementedBy<CapturingService>().LifestyleSingleton());
        }
    }
}
