using System.IO;

namespace solreVan.Publishing.Contracts.Adapter
{
    /// <summary>
    /// A file to publish. Location starts as the file's path and may be replaced by a link
    /// (a UNC path or a Dropbox URL); Content always reads the file given to the constructor.
    /// </summary>
    public class Attachment
    {
        private readonly string _filePath;

        public Attachment(string filePath)
        {
            _filePath = filePath;
            Location = filePath;
        }

        public Attachment(Attachment source)
        {
            _filePath = source._filePath;
            Location = source.Location;
            AttachAsLink = source.AttachAsLink;
        }

        public string Location { get; set; }

        public bool AttachAsLink { get; set; }

        public byte[] Content
        {
            get { return File.ReadAllBytes(_filePath); }
        }
    }
}
