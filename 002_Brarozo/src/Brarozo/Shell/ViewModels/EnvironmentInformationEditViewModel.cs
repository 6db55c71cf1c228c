using Brarozo.Shell.Infrastructure.CaliburnExtensions;
using Brarozo.Shell.Models;
using Brarozo.Shell.Views;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// Chooses which parts of the document's environment information go into the output; the
    /// view edits EnvironmentInfo in place.
    /// </summary>
    internal class EnvironmentInformationEditViewModel : BaseWindowViewModel<EnvironmentInformationEditView>
    {
        public EnvironmentInformationEditViewModel()
        {
            DisplayName = "Environment Information";
        }

        public EnvironmentInformation EnvironmentInfo { get; set; }

        public void Close()
        {
            TryClose(true);
        }
    }
}
