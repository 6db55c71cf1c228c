namespace Brarozo.Shell.Models
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A step of the trace: a numbered marker at its hot spot, with the step's text and an
    /// optional note (AlertText). OrderNumber is not saved; it is given again after each load.
    /// </summary>
    [DataContract(Namespace = "Brarozo.Shell.Models", Name = "Action")]
    internal class Action : Annotation
    {
        public int OrderNumber { get; set; }

        [DataMember]
        public int HotSpotX { get; set; }

        [DataMember]
        public int HotSpotY { get; set; }

        [DataMember]
        public string ActionDescription { get; set; }

        [DataMember]
        public string AlertText { get; set; }
    }
}
