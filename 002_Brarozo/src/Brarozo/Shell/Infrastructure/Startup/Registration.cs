/*
 * Builds the Windsor container for the shell and starts Caliburn on top of it. ConfigureWindsor
 * registers three nested registration objects, then configures Caliburn core over the same
 * container with the entry assembly and starts the presentation framework. The Select extension
 * attaches a cached service selector that registers each scanned class under the first interface
 * it declares itself, leaving out those inherited from its base class. The nested registrations
 * filter types by namespace and choose a transient or singleton lifestyle through small
 * configuration helpers.
 */
using System.Reflection;
using Castle.Core;
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Caliburn.Core.Configuration;
using Caliburn.PresentationFramework.Configuration;
using Caliburn.PresentationFramework;
using Caliburn.Core;
using Caliburn.Windsor;
using Brarozo.Shell.ViewModels;
using System.Linq;
using System;

namespace Brarozo.Shell.Infrastructure.Startup
{
    /// <summary>
    /// Class for Configuring a Castle IoC Container
    /// </summary>
    public static partial class Registration
    {
        /// <summary>
        /// Created on the first Select call and reused afterwards; it wraps GetOwnInterface.
        /// </summary>
        private static ServiceDescriptor.ServiceSelector selector;

        /// <summary>
        /// 注册组件
        /// </summary>
        public static void ConfigureWindsor(IWindsorContainer container)
        {
            // Components are registered before Caliburn is configured, so both work over the same
            // container with these registrations already present.
            container
                    .Register(RegistrationList);//组建注册
            IConfigurationBuilder builder = CaliburnFramework.Configure(new WindsorAdapter(container)).With.Core()
                    .With.Assemblies(new[] { Assembly.GetEntryAssembly() });
            builder.With.PresentationFramework().Start();
        }

        /// <summary>
        /// A new array holding one instance of each nested registration, in this order, is built on
        /// every read.
        /// </summary>
        private static IRegistration[] RegistrationList
        {
            get
            {
                return new IRegistration[]
                          {
                              new ViewModelsRegistration(),
                              new ControlViewModelsRegistration(),
                              new ShellViewModelsRegistration(),
                          };
            }
        }

        /// <summary>
        /// 构造ServiceSelector,注册服务
        /// </summary>
        public static BasedOnDescriptor Select(this ServiceDescriptor serviceDescriptor)
        {
            ServiceDescriptor serviceDescriptor1 = serviceDescriptor;
            if (selector == null)
            {
                selector = new ServiceDescriptor.ServiceSelector(Registration.GetOwnInterface);
            }

            return serviceDescriptor1.Select(selector);
        }

        /// <summary>
        /// 获取指定类型的接口 
        /// </summary>
        /// <param name="type">指定类型</param>
        /// <param name="systemTypes">组件的服务（接口）列表</param>
        private static System.Collections.Generic.IEnumerable<System.Type> GetOwnInterface(System.Type type, System.Type[] systemTypes)
        {
            // Example: for class B : A, IFoo where A implements IBar, B's interfaces are IBar and
            // IFoo; removing A's set leaves IFoo, which becomes the only service.
            Type[] baseType = type.BaseType.GetInterfaces();
            System.Collections.Generic.IEnumerable<System.Type> list = type.GetInterfaces().Except(baseType);
            // A class that adds no interface of its own yields null rather than an empty list;
            // with two or more own interfaces only the first one GetInterfaces yields is used.
            if (list.Count() == 0)
            {
                return null;
            }

            return new System.Type[]
            {
                list.First()
            };
        }

        private partial class ViewModelsRegistration : IRegistration
        {
            public ViewModelsRegistration()
            {
            }

            private static void ConfigureTransient(ComponentRegistration component)
            {
                component.LifestyleTransient();
            }

            /// <summary>
            /// Same transient result as ConfigureTransient, reached through the LifeStyle
            /// descriptor.
            /// </summary>
            private static void ConfigureLifestyle(ComponentRegistration componentRegistration)
            {
                componentRegistration.LifeStyle.Is(LifestyleType.Transient);
            }

            /// <summary>
            /// Exact match only, so types in namespaces nested below it are excluded.
            /// </summary>
            private static bool IsInViewModelsNamespace(System.Type type)
            {
                return type.Namespace == "Brarozo.Shell.ViewModels";
            }
        }

        private class ShellViewModelsRegistration : IRegistration
        {
            public void Register(IKernelInternal kernel)
            {
                // A single-element array holding the scanned, filtered and transient-configured
                // registration is handed to the kernel.
                IRegistration[] registrations = new IRegistration[1];
                // Scans every type in this assembly, non-public included, whose namespace starts
                // with the shell's root view model's (ControlViewModel). Every match is configured
                // transient; types already registered by the registrations before are skipped.
                registrations[0] = Brarozo.Shell.Infrastructure.Startup.Registration.Select(ShellClasses().Where(IsInShellViewModelNamespace).WithService).Configure(ConfigureTransient);
                kernel.Register(registrations);
            }

            private static void ConfigureTransient(ComponentRegistration component)
            {
                component.LifestyleTransient();
            }

            /// <summary>
            /// These singleton helpers all apply the same lifestyle: one shared instance per
            /// container.
            /// </summary>
            private static void ConfigureExamplesSingleton(ComponentRegistration component)
            {
                component.LifestyleSingleton();
            }

            private static void ConfigureDetailsSingleton(ComponentRegistration component)
            {
                component.LifestyleSingleton();
            }

            private static void ConfigureDetailsChangeSingleton(ComponentRegistration component)
            {
                component.LifestyleSingleton();
            }

            private static void ConfigureDetailsMgrSingleton(ComponentRegistration component)
            {
                component.LifestyleSingleton();
            }

            private static void ConfigureCaseDetailsSingleton(ComponentRegistration componentRegistration)
            {
                componentRegistration.LifestyleSingleton();
            }

            private static void ConfigureAuroSingleton(ComponentRegistration componentRegistration)
            {
                componentRegistration.LifestyleSingleton();
            }

            /// <summary>
            /// Prefix match on the namespace of ControlViewModel, so sub-namespaces qualify too;
            /// types in no namespace are rejected.
            /// </summary>
            static bool IsInShellViewModelNamespace(System.Type type)
            {
                if (type.Namespace != null)
                {
                    return type.Namespace.StartsWith(typeof(ControlViewModel).Namespace, System.StringComparison.InvariantCulture);
                }
                return false;
            }
        }

        private partial class ControlViewModelsRegistration : IRegistration
        {
            public ControlViewModelsRegistration()
            {
            }

            private static void ConfigureTransient(ComponentRegistration component)
            {
                component.LifestyleTransient();
            }

            private static void ConfigureSingleton(ComponentRegistration component)
            {
                component.LifestyleSingleton();
            }

            /// <summary>
            /// Same prefix test as IsInShellViewModelNamespace in the shell registration.
            /// </summary>
            private static bool IsInControlViewModelNamespace(System.Type type)
            {
                if (type.Namespace != null)
                {
                    return type.Namespace.StartsWith(typeof(ControlViewModel).Namespace, System.StringComparison.InvariantCulture);
                }

                return false;
            }
        }
    }
}
