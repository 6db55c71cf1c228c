using System.Runtime.Serialization;

namespace solreVan.Publishing.Hpqc.Models
{
    /// <summary>
    /// Class that represents a matching rule for a Hp Quality Center Dependence rule.
    /// </summary>
    [DataContract(Namespace = "solreVan.Publishing.Hpqc.Models")]
    public class MatchingRule
    {
        #region Public Properties
        /// <summary>
        /// Compared against the ID of the primary field's selected value; null matches when nothing
        /// is selected.
        /// </summary>
        [DataMember]
        public string PrimaryValue { get; set; }

        /// <summary>
        /// Lookup list whose values become the dependent field's accepted values.
        /// </summary>
        [DataMember]
        public LookupList SecondaryList { get; set; }
        #endregion
    }
}
