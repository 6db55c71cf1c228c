/*
 * Registers view models with the Castle Windsor kernel. Each class of this assembly, public or
 * not, that lives in MainViewModel's namespace is registered as transient, except MainViewModel
 * itself. Each such class is registered under the first interface it adds beyond those of its base
 * class. MainViewModel is then registered on its own as a singleton.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Core;
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Brarozo.LicenseUtils.ViewModels;
using Castle.Core;

namespace Brarozo.LicenseUtils.Startup
{
    internal class ViewModelRegistration : IRegistration
    {
        #region IRegistration Members

        public void Register(IKernelInternal kernel)
        {
            // The skip list keeps MainViewModel out of this transient scan, so it gets only the
            // singleton registration below.
            kernel.Register(
                // Register all view model
                Classes.FromThisAssembly()
                    .IncludeNonPublicTypes()
                    .Where(t => ViewModelNamespaces.Contains(t.Namespace) && !SkipAutoRegistration.Contains(t))
                    .WithService.FirstInterfaceOnClass()
                    .Configure(c => c.LifestyleTransient()));
            
            kernel.Register(
                // Register all manually
                Component.For<MainViewModel>().LifeStyle.Singleton);
        }
        #endregion

        private static IEnumerable<string> ViewModelNamespaces
        {
            get
            {
                yield return typeof (MainViewModel).Namespace;
            }
        }

        private static IEnumerable<System.Type> SkipAutoRegistration
        {
            get
            {
                yield return typeof(MainViewModel);
            }
        }
    }

    static class WindsorExtensions
    {
        /// <summary>
        /// Registers the implemented non-generic interface on the concrete class as the service.
        /// </summary>
        /// <param name="serviceDescriptor">The registration.</param>
        /// <returns>Selected service</returns>
        public static BasedOnDescriptor FirstInterfaceOnClass(this ServiceDescriptor serviceDescriptor)
        {
            return serviceDescriptor.Select((t, bt) =>
            {
                // Interfaces the base class already implements are removed, so a view model
                // deriving from Screen keeps only the interfaces it declares itself. If none are
                // left, the selector returns null and adds no service.
                var baseInterfaceTypes = t.BaseType.GetInterfaces();
                var interfaces = t.GetInterfaces().Except(baseInterfaceTypes);
                if (interfaces.Count() == 0) return null;
                return new[] { interfaces.First() };
            });
        }
    }
}
