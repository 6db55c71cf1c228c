using System.Runtime.Serialization;

namespace Brarozo.Shell.Models
{
    /// <summary>
    /// A system-wide key combination, stored in the settings as XML.
    /// </summary>
    [DataContract(Namespace = "Brarozo.Shell.Models", Name = "HotKey")]
    public class HotKey
    {
        [DataMember]
        public System.Windows.Input.ModifierKeys ModifierKeys { get; set; }

        [DataMember]
        public System.Windows.Forms.Keys Key { get; set; }
    }
}
