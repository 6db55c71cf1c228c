using System.Windows;

namespace solreVan.Publishing.Generic
{
    /// <summary>
    /// Interaction logic for ManageAttachmentsView.xaml
    /// </summary>
    public partial class ManageAttachmentsView : Window
    {
        public ManageAttachmentsView()
        {
            // Named elements like Confirm and AddMoreFiles exist only after this call.
            InitializeComponent();
        }
    }
}
