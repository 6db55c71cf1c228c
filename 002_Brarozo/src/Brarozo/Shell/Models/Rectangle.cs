/*
 * Annotation subtype adding border color, background color and a Single border size as data
 * members; listed in DocumentService.AnnotationTypes.
 */
namespace Brarozo.Shell.Models
{
    using System;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "Brarozo.Shell.Models")]
    internal class Rectangle : Annotation
    {
        [DataMember]
        public Color BorderColor { get; set; }

        [DataMember]
        public Color BackgroundColor { get; set; }

        [DataMember]
        public Single BorderSize { get; set; }
    }
}
