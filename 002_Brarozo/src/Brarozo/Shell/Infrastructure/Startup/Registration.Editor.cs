using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Brarozo.Shell.App;
using Brarozo.Shell.Services.Advertisement;

namespace Brarozo.Shell.Infrastructure.Startup
{
    public static partial class Registration
    {
        static partial void RegisterEditor(IWindsorContainer container)
        {
            container.Register(
                Component.For<IUndoStack>().Instance(Global.Undo),
                Component.For<IAdvertisementService>().ImplementedBy<AdvertisementService>().LifestyleSingleton());
        }
    }
}
