/*
 * Serializable description of one captured screen: its geometry, application and screen sizes,
 * annotations, screenshot file name and output flag. Parent links back to the owning Document and
 * is not serialized; DocumentService.AttachParents sets it after loading, and ScreenShotFullPath
 * needs it to resolve the screenshot inside the document's unzip folder.
 */
namespace Brarozo.Shell.Models
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "Brarozo.Shell.Models")]
    internal class Screen
    {
        /// <summary>
        /// New screens are included in output and start with an empty annotation list.
        /// </summary>
        public Screen()
        {
            this.IncludeInOutput = true;
            this.Annotations = new Collection<Annotation>();
        }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public double Left { get; set; }

        [DataMember]
        public double Top { get; set; }

        [DataMember]
        public double Width { get; set; }

        [DataMember]
        public double Height { get; set; }

        [DataMember]
        public double AppLeft { get; set; }

        [DataMember]
        public double AppTop { get; set; }

        [DataMember]
        public double AppWidth { get; set; }

        [DataMember]
        public double AppHeight { get; set; }

        [DataMember]
        public double ScreenWidth { get; set; }

        [DataMember]
        public double ScreenHeight { get; set; }

        [DataMember]
        public Collection<Annotation> Annotations { get; set; }

        [DataMember]
        public string ScreenShotFileName { get; set; }

        [DataMember]
        public bool IncludeInOutput { get; set; }

        public string ScreenShotFullPath
        {
            get
            {
                // Parent and ScreenShotFileName must be set: a null Parent throws
                // NullReferenceException and a null file name makes Path.Combine throw.
                string folder = this.Parent.UnzipDocumentFolder;
                string path = Path.Combine(folder, this.ScreenShotFileName);
                // An empty folder means the current directory, and the trailing separator keeps a
                // sibling such as C:\t\abcd from passing as inside C:\t\abc.
                string root = Path.GetFullPath(folder.Length == 0 ? "." : folder);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    root += Path.DirectorySeparatorChar;
                }

                string fullPath = Path.GetFullPath(path);
                // Example: folder C:\t\abc with name ..\x.png normalises to C:\t\x.png, fails this
                // case-insensitive prefix test and throws; a rooted name elsewhere fails the same
                // way.
                if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException("The screenshot file name does not refer to a file inside the document folder.");
                }

                // The combined path is returned as built, not normalised.
                return path;
            }
        }

        public Document Parent { get; set; }

        [DataMember]
        public System.Nullable<System.DateTime> Timestamp { get; set; }
    }
}
