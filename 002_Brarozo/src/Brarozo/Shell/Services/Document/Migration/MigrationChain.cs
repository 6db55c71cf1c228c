using System.IO;
using System.Linq;

namespace Brarozo.Shell.Services.Document.Migration
{
    /// <summary>
    /// Brings a document of an older version up to date by running its migrators in the order of
    /// the versions they handle.
    /// </summary>
    class MigrationChain
    {
        private readonly IMigrator[] migrators = { new MigratorFor_1_0_0_6() };

        /// <summary>
        /// Rewrites the document file in place and returns its migrated text.
        /// </summary>
        public string Migrate(string packageFilePath, string documentFilePath)
        {
            foreach (IMigrator migrator in migrators.OrderBy(m => m.SupportedContainerVersion))
            {
                migrator.Migrate(packageFilePath, documentFilePath);
            }
            return File.ReadAllText(documentFilePath);
        }
    }
}
