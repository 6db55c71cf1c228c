namespace Brarozo.Shell.Models
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Free text the user adds to the environment information.
    /// </summary>
    [DataContract(Namespace = "Brarozo.Shell.Models")]
    internal class OtherInformation
    {
        [DataMember]
        public string AdditionalInformation { get; set; }

        /// <summary>
        /// True when there is text to show.
        /// </summary>
        [IgnoreDataMember]
        public bool IsIncludedAny
        {
            get { return !string.IsNullOrWhiteSpace(this.AdditionalInformation); }
        }
    }
}
