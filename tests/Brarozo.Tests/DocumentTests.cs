/*
 * Each test body runs inside a fresh AppDomain based in the test output folder, through
 * InProgramFolder. The bodies are static methods, so the delegate carries no test-class instance
 * across the domain boundary. They cover four areas: saving and unpacking a document, migrating
 * older document XML, Open refusing non-documents, and CapturingService sessions turned into
 * Documents, including replacing a screen with a cropped one and discarding a session.
 */
using System;

using System.IO;
using System.Linq;
using A;
using Brarozo.Shell.Models;
using Brarozo.Shell.Services;
using Brarozo.Shell.Services.Document.Migration;
using solreVan;
using solreVan.Core.Utilities;
using Xunit;
using Action = Brarozo.Shell.Models.Action;
using Color = Brarozo.Shell.Models.Color;
using Rectangle = Brarozo.Shell.Models.Rectangle;

namespace Brarozo.Tests
{
    /// <summary>
    /// Documents as the editor opens and saves them. DocumentService.Open reads the unpacked file
    /// and its version under hidden names (DM.A(14042), DM.A(17982), DM.A(14833)), so past the
    /// unpacking it is reached here through the steps it takes: ZipService.UnZip, MigrationChain
    /// and the serializer with DocumentService.AnnotationTypes.
    /// </summary>
    public class DocumentTests
    {
        [Fact]
        public void SavedDocumentReadsBackEqual()
        {
            // An assertion failure inside the other domain is rethrown to this caller by
            // DoCallBack, so xUnit still sees the test fail.
            InProgramFolder(SaveAndReadBack);
        }

        [Fact]
        public void OlderDocumentIsMigrated()
        {
            InProgramFolder(MigrateOlder);
        }

        [Fact]
        public void OpenRefusesWhatIsNotADocument()
        {
            InProgramFolder(OpenRefuses);
        }

        [Fact]
        public void CapturedSessionLoadsAsDocument()
        {
            InProgramFolder(LoadCapturedSession);
        }

        [Fact]
        public void SnapshotCropIsKeptBySession()
        {
            InProgramFolder(KeepSnapshotCrop);
        }

        private static void SaveAndReadBack()
        {
            // The temporary folder acts as the document's unpacked folder; Save packs its
            // screenshot files together with the serialized document.
            var folder = AppUtils.CreateTempFolder();
            // The screenshot files must exist in the folder, because the saved archive is expected
            // to contain exactly these two plus document.xml.
            File.WriteAllBytes(Path.Combine(folder, "s1.png"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(folder, "s2.png"), new byte[] { 4, 5 });
            var document = new Document { Title = "Login fails", Description = "After the upgrade", CaptureMode = CaptureMode.Screen, UnzipDocumentFolder = folder };
            document.Environment.SystemInformation.Os = "Windows 7";
            document.Environment.OtherInformation.AdditionalInformation = "Build 12";
            document.Environment.ApplicationInformations.Add(new ApplicationInformation { Name = "Shop", Version = "2.1", IncludeVersion = true });
            // Only alpha and red are set, so the other channels keep their default of 0.
            var red = new Color { A = 255, R = 200 };
            var login = new Screen { Title = "Login", ScreenShotFileName = "s1.png", Width = 800, Height = 600 };
            login.Annotations.Add(new Rectangle { Left = 1, BorderColor = red, BorderSize = 2 });
            login.Annotations.Add(new Ellipse { Top = 4, BackgroundColor = red });
            login.Annotations.Add(new Brarozo.Shell.Models.TextBox { Content = "user", Font = new Font(), TextColor = red });
            login.Annotations.Add(new Callout { Content = "here", Font = new Font { FontSize = 14 }, BorderColor = red, ZIndex = 2 });
            var error = new Screen { Title = "Error", ScreenShotFileName = "s2.png", Timestamp = new DateTime(2020, 1, 2) };
            error.Annotations.Add(new Arrow { X1 = 1, Y2 = 5, BorderColor = red });
            error.Annotations.Add(new Blackout { Left = 3, Width = 10 });
            error.Annotations.Add(new Action { HotSpotX = 10, ActionDescription = "Click OK", AlertText = "It crashes" });
            document.Screens.Add(login);
            document.Screens.Add(error);
            var path = AppUtils.GenerateTempFilePath(AppUtils.DocumentExtension);

            // Save writes the archive to path and records that location on the document.
            new DocumentService(new ZipService()).Save(document, path);

            Assert.Equal(path, document.FullPathOfSavedLocation);
            var unpacked = AppUtils.CreateTempFolder();
            new ZipService().UnZip(path, unpacked);
            // File names are sorted so the check does not depend on the order the archive was
            // unpacked in.
            Assert.Equal(new[] { "document.xml", "s1.png", "s2.png" }, Directory.GetFiles(unpacked).Select(Path.GetFileName).OrderBy(n => n));
            // The XML is read with the same annotation types it was written with, so each
            // annotation subclass comes back as its own type.
            var opened = File.ReadAllText(Path.Combine(unpacked, "document.xml")).ToObject<Document>(DocumentService.AnnotationTypes);
            // Comparing the serialized forms checks every data member of the document, screens and
            // annotations at once.
            Assert.Equal(document.ToXml(DocumentService.AnnotationTypes), opened.ToXml(DocumentService.AnnotationTypes));
            Assert.Equal(AssemblyUtils.Version.ToString(), opened.Version);
        }

        private static void MigrateOlder()
        {
            var folder = AppUtils.CreateTempFolder();
            var documentPath = Path.Combine(folder, "document.xml");
            File.WriteAllText(documentPath,
                "<Document xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"Brarozo.Shell.Models\"><Environment xmlns=\"Brarozo.Shell.Models\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">"
                + "<OtherInformation xmlns=\"Brarozo.Shell.Models\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\"><AdditionalInformation>Build 3</AdditionalInformation></OtherInformation>"
                + "</Environment><Title>Old</Title><Version>1.0.0.6</Version></Document>");

            // Migrate is given the archive path (the XML path plus .brz) and the XML path. It
            // returns the migrated text and also writes it back to the XML file.
            string migrated = new MigrationChain().Migrate(documentPath + ".brz", documentPath);

            // After migration, the nested elements keep their default namespace, but the repeated
            // xmlns:i declarations are gone.
            Assert.Contains("<Environment xmlns=\"Brarozo.Shell.Models\"><OtherInformation xmlns=\"Brarozo.Shell.Models\">", migrated);
            Assert.Equal(migrated, File.ReadAllText(documentPath));
            var document = migrated.ToObject<Document>(DocumentService.AnnotationTypes);
            Assert.Equal("Old", document.Title);
            Assert.Equal("Build 3", document.Environment.OtherInformation.AdditionalInformation);
        }

        private static void OpenRefuses()
        {
            var service = new DocumentService(new ZipService());
            var folder = AppUtils.CreateTempFolder();
            // A document path with no file behind it is refused.
            Assert.Throws<InvalidDocumentException>(() => service.Open(Path.Combine(folder, "missing" + AppUtils.DocumentExtension)));
            var zip = Path.Combine(folder, "screens.zip");
            File.WriteAllText(zip, "x");
            // This file exists but lacks the document extension, so it is refused as
            // InvalidDocumentException. The non-archive with the right extension below fails
            // inside 7-Zip instead.
            Assert.Throws<InvalidDocumentException>(() => service.Open(zip));

            // Not an archive: 7-Zip's fatal error comes back from ZipService.
            var notArchive = Path.Combine(folder, "text" + AppUtils.DocumentExtension);
            File.WriteAllText(notArchive, "not an archive");
            Assert.Contains("FatalError", Assert.Throws<ApplicationException>(() => service.Open(notArchive)).Message);
        }

        private static void LoadCapturedSession()
        {
            var capturing = new CapturingService();
            // Start with no arguments opens a new capture session in its own output folder.
            capturing.Start(new string[0]);
            using (var image = new System.Drawing.Bitmap(40, 30))
            {
                for (int i = 0; i < 3; i++)
                {
                    // Three screens whose rectangles start 10 pixels apart: left 0, 10 and 20,
                    // each 40 by 30, titled "Window 0" to "Window 2".
                    capturing.AddScreen(image, new System.Drawing.Rectangle(10 * i, 0, 40, 30), "Window " + i);
                }
            }
            // A note added after the last screen becomes that screen's single Action annotation.
            capturing.AddNote("Typed the password");
            var outputPath = capturing.Stop();

            // As the editor opens a capture with timestamps shown, keeping the last two screens.
            var document = capturing.LoadFromPointOnward(outputPath, 2, CaptureAction.Record);

            // The session's output folder itself serves as the document's unpacked folder, with no
            // archive involved.
            Assert.Equal(outputPath, document.UnzipDocumentFolder);
            // With three captured screens, a value of 2 gives the last two screens, and 0 gives
            // all three, as checked further down.
            Assert.Equal(new[] { "Window 1", "Window 2" }, document.Screens.Select(s => s.Title));
            Assert.True(document.Screens.All(s => s.Parent == document && s.Timestamp.HasValue && File.Exists(s.ScreenShotFullPath)));
            var step = (Action)document.Screens.Last().Annotations.Single();
            Assert.Equal(1, step.OrderNumber);
            Assert.Equal("Typed the password", step.ActionDescription);
            // The hot spot is expected at the horizontal centre of the last screen's rectangle:
            // left 20 plus half of width 40 gives 40.
            Assert.Equal(20 + 40 / 2, step.HotSpotX);
            Assert.Equal(Environment.UserName, document.Environment.SystemInformation.User);

            // With no capture action passed, the screens load without timestamps.
            var all = capturing.LoadFromPointOnward(outputPath, 0, null);
            Assert.Equal(3, all.Screens.Count);
            Assert.True(all.Screens.All(s => s.Timestamp == null));
        }

        /// <summary>
        /// As the control bar takes a selected area: SnapshotViewModel's OnCropped (WPF, not loadable
        /// here, nor is DocumentModelMapper.ToModel) crops the screen as below, and the session takes
        /// it back; Escape drops the capture.
        /// </summary>
        private static void KeepSnapshotCrop()
        {
            var capturing = new CapturingService();
            capturing.Start(new string[0]);
            using (var image = new System.Drawing.Bitmap(40, 30))
            {
                // The rectangle has a negative left coordinate. After the crop below, the stored
                // screen must report Left 0.
                capturing.AddScreen(image, new System.Drawing.Rectangle(-40, 0, 40, 30), "");
            }
            // OutputPath is read while the session is still running, before Stop.
            var screen = capturing.LoadFromPointOnward(capturing.OutputPath, 1, CaptureAction.Record).Screens.Single();
            using (var area = new System.Drawing.Bitmap(12, 8))
            {
                // The cropped image is written next to the session's other files, because the
                // screen refers to it only by file name.
                area.Save(Path.Combine(screen.Parent.UnzipDocumentFolder, "area.png"));
            }
            screen.ScreenShotFileName = "area.png";
            // Every size pair (screen, image and application) becomes the crop's 12 by 8, and
            // every position becomes the origin.
            screen.ScreenWidth = screen.Width = screen.AppWidth = 12;
            screen.ScreenHeight = screen.Height = screen.AppHeight = 8;
            screen.Left = screen.Top = screen.AppLeft = screen.AppTop = 0;
            screen.Title = "Selected area";

            // The session's last screen is replaced by the cropped one, so Stop saves the crop
            // instead of the original capture.
            capturing.ReplaceLastScreen(screen);

            var outputPath = capturing.Stop();
            var kept = capturing.LoadFromPointOnward(outputPath, 0, CaptureAction.Record).Screens.Single();
            // Boxed values are compared with Equals, so the sizes must be written as doubles: a
            // boxed int 12 would not equal 12.0.
            Assert.Equal(new object[] { "area.png", 12.0, 8.0, 0.0, "Selected area" }, new object[] { kept.ScreenShotFileName, kept.Width, kept.ScreenHeight, kept.Left, kept.Title });
            Assert.True(kept.Timestamp.HasValue);
            // Only one screen file, the crop and environment.xml remain, so the original capture's
            // image is no longer in the folder.
            Assert.Equal(new[] { "0001.screen.xml", "area.png", "environment.xml" }, Directory.GetFiles(outputPath).Select(Path.GetFileName).OrderBy(n => n));

            // The same service starts a second session, which is then thrown away.
            capturing.Start(new string[0]);
            using (var image = new System.Drawing.Bitmap(40, 30))
            {
                capturing.AddScreen(image, new System.Drawing.Rectangle(0, 0, 40, 30), "");
            }
            var dropped = capturing.OutputPath;
            // Discard deletes the session folder it was writing to.
            capturing.Discard();
            Assert.False(Directory.Exists(dropped));
        }

        /// <summary>
        /// Runs the test in a domain based in this test's output, as in the program's folder:
        /// ZipService runs plugins\7-Zip\7za.exe from there (the build puts the stand-in there).
        /// Saving stamps the entry assembly's version, and a new domain has none, so the stand-in is
        /// run in it once with no arguments (it only reports a command-line error) to be one.
        /// </summary>
        private static void InProgramFolder(CrossAppDomainDelegate test)
        {
            var bin = Path.GetDirectoryName(typeof(DocumentTests).Assembly.Location);
            // ApplicationBase is the test output folder, so the relative plugins\7-Zip path and
            // the test assemblies resolve there, as in the program's folder.
            var domain = AppDomain.CreateDomain("program", null, new AppDomainSetup { ApplicationBase = bin });
            try
            {
                domain.ExecuteAssembly(Path.Combine(bin, "plugins", "7-Zip", "7za.exe"));
                domain.DoCallBack(test);
            }
            finally
            {
                // The domain is unloaded even when the test throws, so no domain is left behind
                // after a failure.
                AppDomain.Unload(domain);
            }
        }
    }
}
