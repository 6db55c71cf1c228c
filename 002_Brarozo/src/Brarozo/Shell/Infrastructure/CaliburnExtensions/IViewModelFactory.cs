using System.ComponentModel;

namespace Brarozo.Shell.Infrastructure.CaliburnExtensions
{
    /// <summary>
    /// Provides resolved view model using IoC
    /// </summary>
    public interface IViewModelFactory
    {
        /// <summary>
        /// Every view model obtained here should be passed back to Release, so the container can
        /// let go of it and of its dependencies.
        /// </summary>
        TViewModel Resolve<TViewModel>() 
            where TViewModel : INotifyPropertyChanged;
        /// <summary>
        /// 	Releases a view model.
        /// </summary>
        /// <param name = "viewModel">The view model.</param>
        void Release(INotifyPropertyChanged viewModel);
    }
}
