/*
 * Code-behind of a WPF window that only loads its markup and adds no behaviour of its own.
 */
using System.Windows;

namespace Brarozo.Shell.Views
{
    /// <summary>
    /// Interaction logic for EnvironmentInformationEditView.xaml
    /// </summary>
    public partial class EnvironmentInformationEditView : Window
    {
        public EnvironmentInformationEditView()
        {
            // Builds the window's elements from the markup; named elements are null until this has
            // run.
            InitializeComponent();
        }
    }
}
