/*
 * Holds one VersionOne project for selection lists: its ID token and a display name, which may
 * carry leading spaces for nesting depth.
 */
namespace solreVan.Publishing.VersionOne.Models
{
    internal class ProjectItem
    {
        #region Properties

        private string _Id;
        public string Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        #endregion
    }
}
