namespace Brarozo.Shell.Models
{
    using System.Runtime.Serialization;

    /// <summary>
    /// An annotation colour as its alpha, red, green and blue channels.
    /// </summary>
    [DataContract(Namespace = "Brarozo.Shell.Models")]
    internal class Color
    {
        [DataMember]
        public byte A { get; set; }

        [DataMember]
        public byte R { get; set; }

        [DataMember]
        public byte G { get; set; }

        [DataMember]
        public byte B { get; set; }
    }
}
