using System.Windows;
using Brarozo.Messaging;
using Brarozo.Public.Commands;
using Brarozo.Shell.DataItems;
using Brarozo.Shell.DataItems.Editors;
using Brarozo.Shell.Events;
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
