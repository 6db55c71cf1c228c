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

        // A row's buttons hand their attachment to the model, which the name binding cannot do.
        private void OnViewFile(object sender, RoutedEventArgs e)
        {
            ((ManageAttachmentsViewModel)DataContext).ViewFile(((FrameworkElement)sender).DataContext);
        }

        private void OnRemoveFile(object sender, RoutedEventArgs e)
        {
            ((ManageAttachmentsViewModel)DataContext).RemoveFile(((FrameworkElement)sender).DataContext);
        }
    }
}
