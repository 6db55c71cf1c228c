/*
 * Serializable set of environment details, each string paired with an Include flag;
 * DocumentService.Save fills solreVanVersion, and IsIncludedAny reports whether at least one flag
 * is set.
 */
namespace Brarozo.Shell.Models
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "Brarozo.Shell.Models")]
    internal class SystemInformation
    {
        public SystemInformation()
        {
            // The chained assignment sets all eight Include flags to true, so every detail is
            // included until a caller turns it off.
            this.IncludeSolreVanVersion = this.IncludeOs = this.IncludeIe = this.IncludeAdo = this.IncludeAvailableRam = this.IncludeCpu = this.IncludeRam = this.IncludeUser = true;
        }

        [DataMember]
        public string solreVanVersion { get; set; }

        [DataMember]
        public bool IncludeSolreVanVersion { get; set; }

        [DataMember]
        public string Os { get; set; }

        [DataMember]
        public bool IncludeOs { get; set; }

        [DataMember]
        public string Cpu { get; set; }

        [DataMember]
        public bool IncludeCpu { get; set; }

        [DataMember]
        public string Ram { get; set; }

        [DataMember]
        public bool IncludeRam { get; set; }

        [DataMember]
        public string AvailableRam { get; set; }

        [DataMember]
        public bool IncludeAvailableRam { get; set; }

        [DataMember]
        public string Ie { get; set; }

        [DataMember]
        public bool IncludeIe { get; set; }

        [DataMember]
        public string Ado { get; set; }

        [DataMember]
        public bool IncludeAdo { get; set; }

        [DataMember]
        public string User { get; set; }

        [DataMember]
        public bool IncludeUser { get; set; }

        /// <summary>
        /// Derived from the eight flags and kept out of the data contract, so it is recomputed
        /// rather than stored; it is false only when every flag is false.
        /// </summary>
        [IgnoreDataMember]
        public bool IsIncludedAny
        {
            get
            {
                return (this.IncludeSolreVanVersion || this.IncludeOs || this.IncludeCpu || this.IncludeRam || this.IncludeAvailableRam || this.IncludeIe || this.IncludeAdo || this.IncludeUser);
            }
        }
    }
}
