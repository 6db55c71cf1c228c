/*
 * Serializable pair of two strings, an identifier and a display name, written by the data contract
 * serializer as members ID and Name in the models namespace.
 */
using System;
using System.Runtime.Serialization;

namespace solreVan.Publishing.Hpqc.Models
{
    [DataContract(Namespace = "solreVan.Publishing.Hpqc.Models", Name = "NameIDValue")]
    public class NameIDValue
    {
        string _id;
        string _name;

        #region Serializable properties
        [DataMember]
        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        #endregion
    }
}
