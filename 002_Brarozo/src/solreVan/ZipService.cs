/*
 * Packs and unpacks archives by running the 7-Zip console program bundled under plugins\7-Zip in
 * the application folder. Each call builds a 7za command line, logs it, runs it through
 * ProcessRunner and casts the exit code to SevenZipExitCodeType. Any result other than Success is
 * logged and thrown as an ApplicationException.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


using solreVan.Core.Utilities;
using solreVan.Core.Win32;
using solreVan.Publishing.Generic;

using Brarozo.Shell.Models;

using log4net;
using System.IO;
using Brarozo.Shell.Services.Document.Zipper;
using Brarozo.Shell.Infrastructure.Dialogs;

namespace solreVan
{
    internal sealed class ZipService : IZipService
    {
        private readonly string SevenZipExecutablePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"plugins\7-Zip\7za.exe");

        private static readonly ILog logger = LogManager.GetLogger(typeof(ZipService));

        public ZipService() { }

        public void Zip(string sourcePath, string filePath)
        {
            // Blank paths are logged and ignored, and no archive is made.
            if (string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(filePath))
            {
                logger.WarnFormat("The source [{0}] and destination path [{1}] cannot be null.", sourcePath ?? string.Empty, filePath ?? string.Empty);
                return;
            }

            // When filePath is not an existing folder, nothing runs and no error is raised. For
            // example, Zip("out.zip", "work") runs a "out.zip" "work\*" -r.
            if (Directory.Exists(filePath))
            {
                logger.InfoFormat("Packing the files of {0} into {1}", filePath, sourcePath);

                // With 7-Zip's "a" command, the first path is the archive and the second the
                // content, so sourcePath names the archive here. -r recurses into subfolders. The
                // folder's contents ("folder\*") go to the archive's root, where Open looks.
                string arguments = string.Format(@"a ""{0}"" ""{1}"" -r", sourcePath, System.IO.Path.Combine(filePath, "*"));

                logger.InfoFormat("{0} {1}", SevenZipExecutablePath, arguments);

                SevenZipExitCodeType result = (SevenZipExitCodeType)ProcessRunner.Run(SevenZipExecutablePath, arguments, true, true);
                if (result != SevenZipExitCodeType.Success)
                {
                    // Enum.GetName returns null for an exit code with no named value, which leaves
                    // the reason blank.
                    string text = string.Format("7-Zip failed to export Trace to zip file. Reason: {0}", Enum.GetName(typeof(SevenZipExitCodeType), result));

                    logger.ErrorFormat(text);
                    throw new ApplicationException(text);
                }
            }
        }

        public void UnZip(string zipPath, string output)
        {
            logger.InfoFormat("Extracting the tracked files from the zip file {0}", zipPath);

            // x extracts while keeping folder paths, -o takes the target folder with no space in
            // between, and -y answers yes to prompts such as overwriting.
            string arguments = string.Format(@"x ""{0}"" -o""{1}"" *.* -y", zipPath, output);

            logger.InfoFormat("{0} {1}", SevenZipExecutablePath, arguments);

            // The output folder is created first. Directory.CreateDirectory throws on a null or
            // empty path, so output must name a folder.
            if (!Directory.Exists(output))
            {
                var result = Directory.CreateDirectory(output);
            }

            SevenZipExitCodeType exitCode = (SevenZipExitCodeType)ProcessRunner.Run(SevenZipExecutablePath, arguments, true, true);
            if (exitCode != SevenZipExitCodeType.Success)
            {
                string text = string.Format("7-Zip failed to unzip Zip file. Reason: {0}", Enum.GetName(typeof(SevenZipExitCodeType), exitCode));

                logger.ErrorFormat(text);
                throw new ApplicationException(text);
            }
        }
    }
}
