/*
 * Window capped at 70 percent of virtual screen height: 1080 pixels gives 756.
 */
using System.Windows;

namespace solreVan.Publishing.VersionOne.Views
{
    public partial class ManageFieldsView : Window
    {
        public ManageFieldsView()
        {
            InitializeComponent();
            MaxHeight = ((SystemParameters.VirtualScreenHeight * 70) / 100);
        }
    }
}
