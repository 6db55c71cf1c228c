/*
 * Bindable model of a domain in the publishing dialog. Each setter stores the new value and raises
 * PropertyChanged only when it differs from the old one, so assigning the same value again raises
 * nothing.
 */
using System.Collections.ObjectModel;
using Caliburn.PresentationFramework;

namespace solreVan.Publishing.Hpqc.ViewModels
{
    /// <summary>
    /// A domain as the publishing dialog lists it, with its projects.
    /// </summary>
    internal class DomainViewModel : PropertyChangedBase
    {
        private string _id;
        private string _name;
        private ObservableCollection<ProjectViewModel> _projects;

        /// <summary>
        /// Leaves every field null, so Projects stays null until a caller assigns a collection, and
        /// readers must check for that.
        /// </summary>
        public DomainViewModel()
        {
        }

        public string Id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    NotifyOfPropertyChange(() => Id);
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyOfPropertyChange(() => Name);
                }
            }
        }

        public ObservableCollection<ProjectViewModel> Projects
        {
            get { return _projects; }
            set
            {
                // Compares references. Swapping in another collection notifies here, while adding
                // or removing projects is reported only by the ObservableCollection's own events.
                if (_projects != value)
                {
                    _projects = value;
                    NotifyOfPropertyChange(() => Projects);
                }
            }
        }
    }
}
