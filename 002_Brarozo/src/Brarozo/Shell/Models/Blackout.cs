namespace Brarozo.Shell.Models
{
    using System.Runtime.Serialization;

    /// <summary>
    /// An area hidden in the output; its place and size are all it holds.
    /// </summary>
    [DataContract(Namespace = "Brarozo.Shell.Models", Name = "Blackout")]
    internal class Blackout : Annotation
    {
    }
}
