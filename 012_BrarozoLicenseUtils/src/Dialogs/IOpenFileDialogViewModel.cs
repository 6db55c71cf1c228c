/*
 * View model that ShowOpenFileDialog takes, extending the shared file-dialog and Caliburn screen
 * contracts with MultiSelect.
 */
using Caliburn.PresentationFramework.ApplicationModel;
using Caliburn.PresentationFramework.Screens;

namespace Brarozo.LicenseUtils.Dialogs
{
    public interface IOpenFileDialogViewModel : IFileDialogViewModel, IScreen, IHaveDisplayName
    {
        bool MultiSelect { get; set; }
    }
}
