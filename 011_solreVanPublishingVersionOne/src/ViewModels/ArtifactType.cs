/*
 * Plain id and name pair; the setters store values as given and raise no change notification.
 */
using VersionOne.SDK.ObjectModel;

namespace solreVan.Publishing.VersionOne.ViewModels
{
    public class ArtifactType
    {
        private string _id;
        private string _name;

        public string Id
        {
            get { return _id; }
            set{ _id = value; }
        }

        public string Name
        {
            get { return _name;}
            set { _name = value; }
        }
    }
}
