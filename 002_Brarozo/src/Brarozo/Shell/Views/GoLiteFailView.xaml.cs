using System.Windows;
namespace Brarozo.Shell.Views;

/// <summary>
/// Interaction logic for GoLiteFailView.xaml
/// </summary>
public partial class GoLiteFailView : Window
{
    public GoLiteFailView()
    {
        // Loads the window's markup; named elements stay null until this call returns.
        InitializeComponent();
    }
}
