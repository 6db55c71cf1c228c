using System.Linq;
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Brarozo.Shell.ViewModels;

namespace Brarozo.Shell.Infrastructure.Startup
{
    public static partial class Registration
    {
        /// <summary>
        /// This assembly's classes, non-public included, for the convention registrations. A class
        /// whose base, property or constructor types can't be loaded is left out, since it can't be
        /// created either (under Mono, the classes built on WPF types).
        /// </summary>
        private static FromTypesDescriptor ShellClasses()
        {
            System.Type[] types;
            try { types = typeof(Registration).Assembly.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
            return Classes.From(types.Where(type =>
            {
                try
                {
                    return type != null && typeof(object).IsAssignableFrom(type)
                        && type.GetProperties().All(property => property.GetIndexParameters() != null)
                        && type.GetConstructors().All(constructor => constructor.GetParameters() != null);
                }
                catch (System.IO.FileNotFoundException) { return false; }
                catch (System.TypeLoadException) { return false; }
            }));
        }

        private partial class ViewModelsRegistration
        {
            /// <summary>
            /// Every view model of Brarozo.Shell.ViewModels, under its class and its own
            /// interface, transient. The control bar's model is left to ControlViewModelsRegistration.
            /// </summary>
            public void Register(IKernelInternal kernel)
            {
                kernel.Register(ShellClasses()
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
                kernel.Register(ShellClasses()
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
