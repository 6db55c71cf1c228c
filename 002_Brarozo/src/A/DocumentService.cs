/*
 * Loads and saves documents stored as zip archives. Open checks the path, unzips it into a new
 * temp folder and deserializes the XML found there, migrating older versions first; AttachParents
 * then links screens and annotations back to their owners. Save stamps the current assembly
 * version, writes the XML to DocumentFullPath and zips the unzip folder to the target path. The
 * Document keeps its unzip folder, which Save and Screen.ScreenShotFullPath both rely on.
 */
namespace A
{
    using System;
    using System.IO;
    using System.Xml;
    using Brarozo.Shell.Models;
    using Brarozo.Shell.Services;
    using Brarozo.Shell.Services.Document.Zipper;
    using Brarozo.Shell.Services.Document.Migration;
    using solreVan.Core.Utilities;
    using Action = Brarozo.Shell.Models.Action;

    internal class DocumentService : IDocumentService
    {
        private readonly IZipService fileSystem;
        private const string FileName = "document.xml";
        /// <summary>
        /// Passed to MappingUtils for both reading and writing, so the same annotation subclasses
        /// are recognised on both sides.
        /// </summary>
        public static readonly Type[] AnnotationTypes = { typeof(Rectangle), typeof(TextBox), typeof(Ellipse), typeof(Callout), typeof(Arrow), typeof(Blackout), typeof(Action) };

        public DocumentService(IZipService fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public Document Open(string path)
        {
            // Both checks run before any temp folder is created, so a rejected path leaves nothing
            // on disk.
            if (!File.Exists(path))
            {
                throw new InvalidDocumentException(String.Format(DM.A(17644), path));
            }
            if (!AppUtils.IsSupportedFileExtension(path))
            {
                throw new InvalidDocumentException(String.Format(DM.A(598), path));
            }

            // Each Open gets a fresh temp folder, which the Document keeps as its working copy.
            string tempFolder = AppUtils.CreateTempFolder();
            this.fileSystem.UnZip(path, tempFolder);
            string documentXmlPath = Path.Combine(tempFolder, DM.A(14042));
            return this.Deserialize(path, documentXmlPath, tempFolder);
        }

        private Document Deserialize(string path, string documentXmlPath, string unzipFolder)
        {
            string xml = this.ReadDocumentXml(path, documentXmlPath);
            Document document = MappingUtils.ToObject<Document>(xml, AnnotationTypes);
            document.UnzipDocumentFolder = unzipFolder;
            document.FullPathOfSavedLocation = path;

            DocumentService.AttachParents(document);
            return document;
        }

        internal static void AttachParents(Document document)
        {
            if (document.Screens != null)
            {
                foreach (Screen screen in document.Screens)
                {
                    screen.Parent = document;
                    if (screen.Annotations != null)
                    {
                        // Numbering counts only Action annotations, in collection order, and
                        // restarts for each screen: [Rectangle, Action, Arrow, Action] gives the
                        // two Actions 1 and 2.
                        int order = 1;
                        foreach (Annotation annotation in screen.Annotations)
                        {
                            annotation.Parent = screen;
                            if (annotation is Action)
                            {
                                ((annotation as Action)).OrderNumber = order++;
                            }
                        }
                    }
                    else
                    {
                        // A screen deserialized without annotations gets an empty collection, so
                        // it can be iterated without null checks.
                        screen.Annotations = new System.Collections.ObjectModel.Collection<Annotation>();
                    }
                }
            }
        }

        private string ReadDocumentXml(string path, string documentXmlPath)
        {
            string xml = File.ReadAllText(documentXmlPath);
            // System.Version compares component by component and treats a missing component as
            // lower, so a file marked 2.1 counts as older than 2.1.0 and goes through migration.
            Version version = DocumentService.GetDocumentVersion(xml);
            if (version == AssemblyUtils.Version)
            {
                return xml;
            }
            if (version > AssemblyUtils.Version)
            {
                throw new UnsupportedDocumentVersionException(DM.A(17697));
            }
            // Any migration failure is wrapped with the original as inner exception; errors from
            // the first ReadAllText above propagate unwrapped.
            try
            {
                MigrationChain migrationChain = new MigrationChain();
                string migrated = migrationChain.Migrate(path, documentXmlPath);
                // The text returned is re-read from documentXmlPath after migration, not taken
                // from Migrate's return value.
                return File.ReadAllText(documentXmlPath);
            }
            catch (Exception exception)
            {
                throw new UnsupportedDocumentVersionException(DM.A(17863), exception);
            }
        }

        public static Version GetDocumentVersion(string xml)
        {
            using (XmlTextReader reader = new XmlTextReader(new StringReader(xml)))
            {
                // With no resolver, DTD and external entity references are not fetched while
                // scanning.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    // Only direct children of the root element are checked; the first one with the
                    // matching name supplies the version, and malformed text makes the Version
                    // constructor throw.
                    if((reader.Depth == 1) && reader.NodeType == XmlNodeType.Element) {
                        if (reader.Name == DM.A(17982)) {
                            return new Version(reader.ReadElementString());
                        }
                    }
                }
            }
            // Documents with no such element fall back to a fixed default version.
            return new Version(DM.A(14833));
        }

        public void Save(Document document, string path)
        {
            DocumentSaveHooks.OnSaving();
            // The chained assignment writes one version string to both the document and its system
            // information, which must therefore be non-null.
            document.Version = document.Environment.SystemInformation.solreVanVersion = AssemblyUtils.Version.ToString();
            string xml = MappingUtils.ToXml(document, AnnotationTypes);
            // The XML is written before zipping so the archive holds this save's content; if Zip
            // throws, the saved location stays unchanged and OnSaved is not called.
            File.WriteAllText(document.DocumentFullPath, xml);
            this.fileSystem.Zip(path, document.UnzipDocumentFolder);
            document.FullPathOfSavedLocation = path;
            DocumentSaveHooks.OnSaved(path);
        }
    }
}
