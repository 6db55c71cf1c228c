// Stand-in for Caliburn v1 (Caliburn.Core / Caliburn.Core.Configuration): the fluent start-up
// that puts the framework's services into the application's container.
using System;
using System.Collections.Generic;
using System.Reflection;
using Caliburn.Core.Configuration;

namespace Caliburn.Core
{
    /// <summary>The container Caliburn registers its services into and resolves them from.</summary>
    public interface IContainerAdapter
    {
        bool IsRegistered(Type service);
        void RegisterSingleton(Type service, Type implementation);
        object GetInstance(Type service);
    }

    public class CoreConfiguration
    {
        internal readonly ConfigurationBuilder Builder;
        internal CoreConfiguration(ConfigurationBuilder builder) { Builder = builder; }
        public IConfigurationBuilder With { get { return Builder; } }
        public void Start() { Builder.Start(); }
    }

    public static class CoreExtensions
    {
        public static CoreConfiguration Core(this IModuleHook hook)
        {
            return new CoreConfiguration((ConfigurationBuilder)hook);
        }
    }
}

namespace Caliburn.Core.Configuration
{
    public interface IModuleHook
    {
        IConfigurationBuilder Builder { get; }
    }

    public interface IConfigurationBuilder
    {
        IModuleHook With { get; }
        IConfigurationBuilder Assemblies(params Assembly[] assemblies);
        void Start();
    }

    public static class CaliburnFramework
    {
        /// <summary>The container of the started framework.</summary>
        public static IContainerAdapter Container { get; private set; }

        /// <summary>Assemblies searched for views besides the view model's own.</summary>
        public static readonly List<Assembly> Assemblies = new List<Assembly>();

        internal static readonly List<KeyValuePair<Type, Type>> Services = new List<KeyValuePair<Type, Type>>();

        public static IConfigurationBuilder Configure(IContainerAdapter container)
        {
            return new ConfigurationBuilder(container);
        }

        internal static void Start(IContainerAdapter container)
        {
            Container = container;
            PresentationFramework.Invocation.Execute.CaptureUIContext();
            // The application's own registrations (e.g. a derived window manager) win.
            foreach (var service in Services)
                if (!container.IsRegistered(service.Key))
                    container.RegisterSingleton(service.Key, service.Value);
        }

        /// <summary>Adds a framework service registered at Start unless the application has one.</summary>
        public static void AddService(Type service, Type implementation)
        {
            Services.RemoveAll(s => s.Key == service);
            Services.Add(new KeyValuePair<Type, Type>(service, implementation));
        }

        public static T Resolve<T>()
        {
            return (T)Container.GetInstance(typeof(T));
        }
    }

    internal class ConfigurationBuilder : IConfigurationBuilder, IModuleHook
    {
        private readonly IContainerAdapter _container;
        public ConfigurationBuilder(IContainerAdapter container) { _container = container; }
        public IModuleHook With { get { return this; } }
        public IConfigurationBuilder Builder { get { return this; } }

        public IConfigurationBuilder Assemblies(params Assembly[] assemblies)
        {
            foreach (var assembly in assemblies)
                if (assembly != null && !CaliburnFramework.Assemblies.Contains(assembly))
                    CaliburnFramework.Assemblies.Add(assembly);
            return this;
        }

        public void Start()
        {
            CaliburnFramework.AddService(typeof(Validation.IValidator), typeof(Validation.DefaultValidator));
            CaliburnFramework.Start(_container);
        }
    }
}
