using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace solreVan.Publishing.Hpqc.Models
{
    /// <summary>
    /// Class that represents a lookup list of the Hp Quality Center.
    /// </summary>
    [DataContract]
    public class LookupList
    {
        /// <summary>
        /// DataContract deserialization skips constructors, so Values can still arrive null after
        /// deserializing.
        /// </summary>
        public LookupList()
        {
            this.Values = new Collection<string>();
        }

        #region Public Properties
        /// <summary>
        /// Represents the Name attribute of the LookupList.
        /// </summary>
        [DataMember]
        public string Name  { get; set; }

        /// <summary>
        /// Represents the ListId attribute of the LookupList.
        /// </summary>
        [DataMember]
        public int ListId { get; set; }

        /// <summary>
        /// Represents the Values of the LookupList.
        /// </summary>
        [DataMember]
        public Collection<string> Values { get; set; }
        #endregion
    }

    /// <summary>
    /// Extension class for the LookupList class.
    /// </summary>
    internal static class LookupListExtension
    {
        #region Public Methods

        /// <summary>
        /// Transforms the Elements of the LookupList into a collection of NameIDValue instances.
        /// </summary>
        /// <param name="list">Represents the LookupList to transform.</param>
        /// <returns>Returns the collection of NameIDValue instances resulted.</returns>
        public static Collection<NameIDValue> ToNameIDValueCollection(this LookupList list)
        {
            // Null Values yields an empty collection rather than throwing, so callers always get a
            // list.
            if (list.Values == null)
                return new Collection<NameIDValue>();
            else
                return new Collection<NameIDValue>(list.Values.Select(value => new NameIDValue { ID = value, Name = value }).ToList());
        }

        #endregion
    }
}
