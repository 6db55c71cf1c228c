namespace Brarozo.Shell.Models
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A text bubble. AnchorPoint is the pointer's tip as a fraction of the callout's own width and
    /// height.
    /// </summary>
    [DataContract(Namespace = "Brarozo.Shell.Models", Name = "Callout")]
    internal class Callout : Annotation
    {
        [DataMember]
        public Font Font { get; set; }

        [DataMember]
        public Color BorderColor { get; set; }

        [DataMember]
        public Color BackgroundColor { get; set; }

        [DataMember]
        public Color TextColor { get; set; }

        [DataMember]
        public Single BorderSize { get; set; }

        [DataMember]
        public string Content { get; set; }

        [DataMember]
        public System.Windows.Point AnchorPoint { get; set; }
    }
}
