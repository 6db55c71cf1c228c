using Caliburn.PresentationFramework.Screens;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// A note typed during a capture (NoteView); Save closes it with true.
    /// </summary>
    internal class NoteViewModel : Screen
    {
        private string noteText;

        public string NoteText
        {
            get { return noteText; }
            set
            {
                noteText = value;
                NotifyOfPropertyChange(() => NoteText);
            }
        }

        public void Save()
        {
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
