namespace Brarozo.Shell.Models
{
    using System.Runtime.Serialization;

    /// <summary>
    /// An application under test: its name, and the details the user chose to include.
    /// </summary>
    [DataContract(Namespace = "Brarozo.Shell.Models")]
    internal class ApplicationInformation
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public bool IncludeVersion { get; set; }

        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public bool IncludePath { get; set; }

        [DataMember]
        public string FileVersion { get; set; }

        [DataMember]
        public bool IncludeFileVersion { get; set; }

        [DataMember]
        public string FileSize { get; set; }

        [DataMember]
        public bool IncludeFileSize { get; set; }

        [DataMember]
        public string FileLastModified { get; set; }

        [DataMember]
        public bool IncludeFileLastModified { get; set; }

        /// <summary>
        /// True when at least one detail is included.
        /// </summary>
        [IgnoreDataMember]
        public bool IsIncludedAny
        {
            get { return this.IncludeVersion || this.IncludePath || this.IncludeFileVersion || this.IncludeFileSize || this.IncludeFileLastModified; }
        }
    }
}
