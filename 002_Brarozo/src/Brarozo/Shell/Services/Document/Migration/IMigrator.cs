/*
 * Migrators report a container Version and take package and document paths.
 */
using System;

namespace Brarozo.Shell.Services.Document.Migration
{
    interface IMigrator
    {
        Version SupportedContainerVersion { get;}

        void Migrate(string packageFilePath, string documentFilePath);
    }
}
