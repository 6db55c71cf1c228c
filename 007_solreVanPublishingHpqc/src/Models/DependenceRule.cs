using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace solreVan.Publishing.Hpqc.Models
{
    /// <summary>
    /// Class that represents a rule for the Hp Quality Center.
    /// </summary>
    [DataContract(Namespace = "solreVan.Publishing.Hpqc.Models")]
    public class DependenceRule
    {
        #region Public Properties
        /// <summary>
        /// Field whose selected value picks a matching rule; matched against the item by Name.
        /// </summary>
        [DataMember]
        public Field PrimaryField { get; set; }

        /// <summary>
        /// Field whose accepted values and list are replaced when a rule matches.
        /// </summary>
        [DataMember]
        public Field SecondaryField { get; set; }

        [DataMember]
        public Collection<MatchingRule> MatchingRules { get; set; }
        #endregion
    }
}
