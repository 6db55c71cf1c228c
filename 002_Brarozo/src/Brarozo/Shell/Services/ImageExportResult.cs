/*
 * Exports each screen chosen for output as its own image file. Prepare lets the base class render
 * the temporary JPEGs, then counts the screens to export. When several files would be written and
 * one already exists, it asks once whether to overwrite, and a No sets the count to zero. Export
 * moves the temporary files to their final names and returns those paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Brarozo.Shell.Infrastructure.Dialogs;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Services.Export;
using Brarozo.Shell.ViewModels;

namespace Brarozo.Shell.Services
{
    internal class ImageExportResult : ExportResult
    {
        #region Fields
        private int _screensToExport;
        #endregion

        #region Constructors
        public ImageExportResult(IExportService service)
            : base(service)
        {
        }
        #endregion

        #region Properties
        private int IncludedScreenCount
        {
            get { return Service.Document.Screens.Count(s => s.IncludeInOutput); }
        }
        #endregion

        #region Methods
        public override void Prepare()
        {
            base.Prepare();
            int includedCount = IncludedScreenCount;
            // The overwrite question is asked only when more than one screen is included, and at
            // most once.
            bool confirmOverwrite = includedCount > 1;
            for (int index = 0; index < Service.Document.Screens.Count; index++)
            {
                ScreenViewModel screen = Service.Document.Screens[index];
                if (!screen.IncludeInOutput)
                {
                    continue;
                }
                // A single included screen goes straight to the destination file; several screens
                // get numbered names in the same folder.
                string path = includedCount > 1 ? GetScreenFilePath(index) : Service.DestinationFile;
                if (File.Exists(path) && confirmOverwrite)
                {
                    confirmOverwrite = false;
                    // Modal state is entered before the message box and is always left in finally,
                    // even when a No answer returns early.
                    WindowUtils.EnterModalState();
                    try
                    {
                        if (WindowUtils.ShowMessage(StringTable.Get(15377), StringTable.Get(2066), MessageBoxButton.YesNo, DialogIcon.Question) == MessageBoxResult.No)
                        {
                            _screensToExport = 0;
                            return;
                        }
                    }
                    finally
                    {
                        WindowUtils.ExitModalState();
                    }
                }
                _screensToExport++;
            }
        }

        protected override string[] Export()
        {
            // A zero count, set when overwriting was declined, writes nothing and returns an empty
            // list.
            if (_screensToExport == 0)
            {
                return new string[0];
            }

            string folder = GetFolder(Service.DestinationFile);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            int includedCount = IncludedScreenCount;
            var files = new List<string>();
            for (int index = 0; index < Service.Document.Screens.Count; index++)
            {
                ScreenViewModel screen = Service.Document.Screens[index];
                if (screen.IncludeInOutput)
                {
                    string path = includedCount > 1 ? GetScreenFilePath(index) : Service.DestinationFile;
                    // An existing file is deleted first because File.Move throws when the
                    // destination exists.
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    File.Move(screen.ExportedScreenPath, path);
                    files.Add(path);
                }
            }
            return files.ToArray();
        }

        private string GetFolder(string path)
        {
            return Path.GetDirectoryName(path) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Builds the folder, the base name, a string-table separator, index + 1 and the extension.
        /// index is the position in the full screen list, so when screens 0 and 2 are included,
        /// their suffixes are 1 and 3.
        /// </summary>
        private string GetScreenFilePath(int index)
        {
            return GetFolder(Service.DestinationFile)
                + Path.GetFileNameWithoutExtension(Service.DestinationFile)
                + StringTable.Get(15494)
                + (index + 1)
                + Path.GetExtension(Service.DestinationFile);
        }
        #endregion
    }
}
