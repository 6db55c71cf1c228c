using System.Runtime.Serialization;

namespace Brarozo.Shell.Models {
    [DataContract(Namespace = "Brarozo.Shell.Models", Name = "Font")]
    class Font {
        /// <summary>
        /// Defaults apply only to new fonts; deserialization skips constructors and keeps the
        /// stored values.
        /// </summary>
        public Font() {
            this.FontName = "Arial";
            this.FontSize = 12;
        }

        [DataMember]
        public string FontName { get; set; }
        [DataMember]
        public int FontSize { get; set; }
    }
}
