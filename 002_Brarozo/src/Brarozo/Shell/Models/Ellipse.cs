/*
 * Serializes an ellipse annotation's border color, background color and border size under the
 * Ellipse contract name.
 */
using System.Runtime.Serialization;

namespace Brarozo.Shell.Models {

    [DataContract(Namespace = "Brarozo.Shell.Models", Name = "Ellipse")]
    class Ellipse : Annotation{

        [DataMember]
        public Color BorderColor { get; set; }
        [DataMember]
        public Color BackgroundColor { get; set; }
        [DataMember]
        public float BorderSize { get; set; }

    }
}
