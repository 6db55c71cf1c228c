// Stand-in for Caliburn v1 (Caliburn.Windsor): Caliburn's container adapter over Castle Windsor.
using System;
using Caliburn.Core;
using Castle.MicroKernel.Registration;
using Castle.Windsor;

namespace Caliburn.Windsor
{
    /// <summary>
    /// Hands lookups and resolution straight to the wrapped Windsor container and registers every
    /// service as a singleton.
    /// </summary>
    public class WindsorAdapter : IContainerAdapter
    {
        private readonly IWindsorContainer _container;

        public WindsorAdapter(IWindsorContainer container)
        {
            _container = container;
        }

        public IWindsorContainer Container { get { return _container; } }

        public bool IsRegistered(Type service)
        {
            return _container.Kernel.HasComponent(service);
        }

        public void RegisterSingleton(Type service, Type implementation)
        {
            _container.Register(Component.For(service).ImplementedBy(implementation).LifestyleSingleton());
        }

        public object GetInstance(Type service)
        {
            return _container.Resolve(service);
        }
    }
}
