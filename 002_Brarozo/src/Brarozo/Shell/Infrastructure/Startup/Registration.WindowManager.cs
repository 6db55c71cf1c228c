using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Caliburn.Core.Validation;
using Caliburn.PresentationFramework.ApplicationModel;

namespace Brarozo.Shell.Infrastructure.Startup
{
    public static partial class Registration
    {
        /// <summary>
        /// The shell's window manager and validator (Infrastructure/Caliburn.cs) in place of
        /// Caliburn's own.
        /// </summary>
        static partial void RegisterWindowManager(IWindsorContainer container)
        {
            container.Register(
                // Taken through ShellClasses like the view models, so where WPF can't load the
                // window manager is left to Caliburn's.
                ShellClasses().Where(type => type == typeof(ShellWindowManager))
                    .WithService.Select((type, baseTypes) => new[] { typeof(IWindowManager) }).LifestyleSingleton(),
                Component.For<IValidator>().ImplementedBy<DataAnnotationsValidator>().LifestyleSingleton());
        }
    }
}
