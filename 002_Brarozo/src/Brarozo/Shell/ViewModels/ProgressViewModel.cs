using Caliburn.PresentationFramework.Screens;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// The small wait window (ProgressView) shown during a busy step, with its message.
    /// </summary>
    public class ProgressViewModel : Screen
    {
        private string _message;

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }
    }
}
