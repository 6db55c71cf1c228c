/*
 * View model that ShowSaveFileDialog takes, extending the shared file-dialog and Caliburn screen
 * contracts with save options.
 */
using Caliburn.PresentationFramework.ApplicationModel;
using Caliburn.PresentationFramework.Screens;

namespace Brarozo.LicenseUtils.Dialogs
{
    public interface ISaveFileDialogViewModel : IFileDialogViewModel, IScreen, IHaveDisplayName
    {
        bool OverwritePrompt { get; set; }
        bool SupportMultiDottedExtensions { get; set; }
        int FilterIndex { get; set; }
    }
}
