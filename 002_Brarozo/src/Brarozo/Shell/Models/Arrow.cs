/*
 * Data-contract model of an arrow annotation: colour, border width and start and end points, all
 * serialized under the Brarozo.Shell.Models namespace with the contract name Arrow.
 */
namespace Brarozo.Shell.Models
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Arrow from (X1, Y1) to (X2, Y2).
    /// </summary>
    [DataContract(Namespace = "Brarozo.Shell.Models", Name = "Arrow")]
    internal class Arrow : Annotation
    {
        [DataMember]
        public Color BorderColor { get; set; }

        [DataMember]
        public Single BorderSize { get; set; }

        [DataMember]
        public double X1 { get; set; }

        [DataMember]
        public double Y1 { get; set; }

        [DataMember]
        public double X2 { get; set; }

        [DataMember]
        public double Y2 { get; set; }
    }
}
