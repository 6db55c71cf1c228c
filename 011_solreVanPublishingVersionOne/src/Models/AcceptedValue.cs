/*
 * Holds one name and value pair that a field accepts, as a data contract, so that both properties
 * are serialized under the given contract namespace and name.
 */
using System.Runtime.Serialization;

namespace solreVan.Publishing.VersionOne.Models
{
    [DataContract(Namespace = "solreVan.Publishing.VersionOne.Models", Name = "AcceptedValue")]
    public class AcceptedValue
    {
        private string _value;
        private string _name;
        
        [DataMember]
        public string Value
        {
            get { return _value; }
            set{ _value = value; }
        }

        [DataMember]
        public string Name
        {
            get{ return _name; }
            set{ _name = value; }
        }
    }
}
