/*
 * Holds a captured document as a data contract. DataContractSerializer writes only the DataMember
 * properties, so the unzip folder and the saved location stay in memory only. DocumentFullPath
 * joins the unzip folder with the fixed file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Brarozo.Shell.Models {
    [DataContract(Namespace = "Brarozo.Shell.Models", Name = "Document")]
    class Document {
        private const string _outputFileName = "document.xml"; // do not localize it

        /// <summary>
        /// A new document starts with no screens, a fresh environment, system information included
        /// in output, and the capture date set to the current local time.
        /// </summary>
        public Document() {
            this.Screens = new System.Collections.ObjectModel.Collection<Screen>();
            this.Environment = new EnvironmentInformation();
            this.IncludeSystemInformationToOutput = true;
            this.CapturedDate = DateTime.Now;
        }

        [DataMember]
        public DateTime CapturedDate { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public CaptureMode CaptureMode { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public bool IncludeSystemInformationToOutput { get; set; }
        [DataMember]
        public ICollection<Screen> Screens { get; set; }
        [DataMember]
        public EnvironmentInformation Environment { get; set; }


        public string UnzipDocumentFolder { get; set; }
        public string FileName {
            get { return _outputFileName; }
        }
        /// <summary>
        /// Path.Combine throws when UnzipDocumentFolder is still null, so set the folder before
        /// reading this.
        /// </summary>
        public string DocumentFullPath {
            get { return Path.Combine(this.UnzipDocumentFolder, this.FileName); }
        }

        public string FullPathOfSavedLocation { get; set; }

    }
}
