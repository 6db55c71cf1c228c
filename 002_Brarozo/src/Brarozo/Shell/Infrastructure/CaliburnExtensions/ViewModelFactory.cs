/*
 * Wraps the Castle kernel so view models are resolved and later released through it; each Resolve
 * is meant to be paired with Release, as Global.ShowSettings does in its finally block.
 */
using System.ComponentModel;
using Castle.MicroKernel;

namespace Brarozo.Shell.Infrastructure.CaliburnExtensions
{
    /// <summary>
    /// Resolves view models from the container, which also releases them.
    /// </summary>
    public class ViewModelFactory : IViewModelFactory
    {
        private readonly IKernel _kernel;

        public ViewModelFactory(IKernel kernel)
        {
            _kernel = kernel;
        }

        public TViewModel Resolve<TViewModel>() where TViewModel : INotifyPropertyChanged
        {
            return _kernel.Resolve<TViewModel>();
        }

        public void Release(INotifyPropertyChanged viewModel)
        {
            _kernel.ReleaseComponent(viewModel);
        }
    }
}
