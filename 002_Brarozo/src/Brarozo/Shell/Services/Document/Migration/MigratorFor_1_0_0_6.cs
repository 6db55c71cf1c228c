/*
 * Rewrites a saved document's XML in place for container version 1.0.0.6. It reads the whole file,
 * removes the xmlns:i declaration from the opening tags of Environment, SystemInformation and
 * OtherInformation, and writes the text back.
 */
using System;
using System.IO;

namespace Brarozo.Shell.Services.Document.Migration {
    class MigratorFor_1_0_0_6 : IMigrator {
        public MigratorFor_1_0_0_6() { }

        public Version SupportedContainerVersion {
            get { return new Version("1.0.0.6"); }
        }

        public void Migrate(string packageFilePath, string documentFilePath) {
            string xmlDocument = File.ReadAllText(documentFilePath);

            // Replace matches exact text, so a tag that differs in attribute order, quoting or
            // spacing is left unchanged.
            xmlDocument = xmlDocument.Replace(
                "<Environment xmlns=\"Brarozo.Shell.Models\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">",
                "<Environment xmlns=\"Brarozo.Shell.Models\">"
                ).Replace(
                "<SystemInformation xmlns=\"Brarozo.Shell.Models\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">",
                "<SystemInformation xmlns=\"Brarozo.Shell.Models\">"
                ).Replace(
                "<OtherInformation xmlns=\"Brarozo.Shell.Models\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">",
                "<OtherInformation xmlns=\"Brarozo.Shell.Models\">"
                );
            File.WriteAllText(documentFilePath, xmlDocument);
        }
    }
}
