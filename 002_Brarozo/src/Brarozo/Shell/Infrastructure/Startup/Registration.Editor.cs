/*
 * Registers editor services: event aggregation and advertisement as singletons, and UndoStack as
 * the object Global.Undo holds when this runs, so reassigning Global.Undo later does not change
 * what the container hands out.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Brarozo.Shell.App;
using Brarozo.Shell.Services;
using Brarozo.Shell.Services.Advertisement;

namespace Brarozo.Shell.Infrastructure.Startup
{
    public static partial class Registration
    {
        static partial void RegisterEditor(IWindsorContainer container)
        {
            container.Register(
                Component.For<A.UndoStack>().Instance(Global.Undo),
                Component.For<IEventAggregationService>().ImplementedBy<EventAggregationService>().LifestyleSingleton(),
                Component.For<IAdvertisementService>().ImplementedBy<AdvertisementService>().LifestyleSingleton());
        }
    }
}
