using System.Windows;
using System.Windows.Controls;
using Brarozo.Shell.Views.Controls;

namespace Brarozo.Shell.Views
{
    /// <summary>
    /// Interaction logic for EditorView
    /// </summary>
    public partial class EditorView : Window
    {
        public EditorView()
        {
            // Builds the XAML tree; named elements like Board stay null until this runs.
            InitializeComponent();
        }
    }
}
