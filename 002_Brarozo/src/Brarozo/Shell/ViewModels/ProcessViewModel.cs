/*
 * One selectable row for the process picker: a name plus a Selected flag that notifies the view on
 * every set, even when the value is unchanged.
 */
using Caliburn.PresentationFramework;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// A running application in the process picker.
    /// </summary>
    internal class ProcessViewModel : PropertyChangedBase
    {
        private bool selected;

        public string Name { get; set; }

        public bool Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                NotifyOfPropertyChange(() => Selected);
            }
        }
    }
}
