/*
 * Folder-picker state taken by ShowOpenFolderDialog and CreateFolderDialog; unlike the file-dialog
 * contracts, it has no Caliburn screen base.
 */
using System;

namespace Brarozo.LicenseUtils.Dialogs
{
    public interface IOpenFolderDialogViewModel
    {
        String InitialDirectory { get; set; }
        String Description { get; set; }
        String SelectedPath { get; set; }
        Boolean ShowNewFolderButton { get; set; }
        Nullable<Boolean> Result { get; set; }
    }
}
