using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Brarozo.Shell.ViewModels;

namespace Brarozo.Shell.Infrastructure.Startup
{
    public static partial class Registration
    {
        private partial class ViewModelsRegistration
        {
            /// <summary>
            /// Every view model of Brarozo.Shell.ViewModels, under its class and its own
            /// interface, transient. The control bar's model is left to ControlViewModelsRegistration.
            /// </summary>
            public void Register(IKernelInternal kernel)
            {
                kernel.Register(Classes.FromThisAssembly().IncludeNonPublicTypes()
                    .Where(type => !type.IsNested && IsInViewModelsNamespace(type) && type != typeof(ControlViewModel))
                    .WithServiceSelf().WithService.Select().Configure(ConfigureLifestyle));
            }
        }

        private partial class ControlViewModelsRegistration
        {
            /// <summary>
            /// The control bar's model is a singleton: the one bar that Global.ControlViewModel
            /// holds. Anything else under its namespace not yet registered is transient.
            /// </summary>
            public void Register(IKernelInternal kernel)
            {
                kernel.Register(Classes.FromThisAssembly().IncludeNonPublicTypes()
                    .Where(type => !type.IsNested && IsInControlViewModelNamespace(type))
                    .WithServiceSelf().WithService.Select()
                    .Configure(component =>
                    {
                        if (component.Implementation == typeof(ControlViewModel)) ConfigureSingleton(component);
                        else ConfigureTransient(component);
                    }));
            }
        }
    }
}
