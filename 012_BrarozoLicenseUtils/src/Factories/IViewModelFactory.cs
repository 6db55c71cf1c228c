/*
 * Creates and releases view models, limited to types implementing INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace Brarozo.LicenseUtils.Factories
{
    public interface IViewModelFactory
    {
        T Create<T>() where T : INotifyPropertyChanged;
        void Release(INotifyPropertyChanged viewModel);
    }
}
