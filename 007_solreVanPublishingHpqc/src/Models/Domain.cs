using System.Collections.ObjectModel;

namespace solreVan.Publishing.Hpqc.Models
{
    /// <summary>
    /// Class that represents a domain of the Hp Quality Center.
    /// </summary>
    public class Domain
    {
        #region Public Methods

        /// <summary>
        /// Represents the Id attribute of the Domain.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Represents the Name attribute of the Domain.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Represents the Projects of the Domain.
        /// </summary>
        public Collection<Project> Projects { get; set; }

        #endregion
    }
}
