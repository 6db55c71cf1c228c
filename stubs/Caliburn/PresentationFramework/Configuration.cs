// Stand-in for Caliburn v1 (Caliburn.PresentationFramework / .Configuration): the presentation
// module of the fluent start-up.
using Caliburn.Core.Configuration;
using Caliburn.PresentationFramework.ApplicationModel;
using Caliburn.PresentationFramework.Configuration;
using Caliburn.PresentationFramework.ViewModels;
using Caliburn.PresentationFramework.Views;

namespace Caliburn.PresentationFramework.Configuration
{
    public class PresentationFrameworkConfiguration
    {
        private readonly IConfigurationBuilder _builder;

        internal PresentationFrameworkConfiguration(IConfigurationBuilder builder)
        {
            _builder = builder;
            CaliburnFramework.AddService(typeof(IWindowManager), typeof(DefaultWindowManager));
            CaliburnFramework.AddService(typeof(IEventAggregator), typeof(EventAggregator));
            CaliburnFramework.AddService(typeof(IViewLocator), typeof(DefaultViewLocator));
            CaliburnFramework.AddService(typeof(IViewModelBinder), typeof(DefaultViewModelBinder));
        }

        public IConfigurationBuilder With { get { return _builder; } }

        public void Start()
        {
            _builder.Start();
        }
    }
}

namespace Caliburn.PresentationFramework
{
    public static class PresentationFrameworkExtensions
    {
        public static PresentationFrameworkConfiguration PresentationFramework(this IModuleHook hook)
        {
            return new PresentationFrameworkConfiguration(hook.Builder);
        }
    }
}
