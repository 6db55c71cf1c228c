using System.Windows.Controls;
namespace Brarozo.Shell.Views.Controls;

/// <summary>
/// Interaction logic for Ads.xaml
/// </summary>
public partial class Ads : UserControl
{
    public Ads()
    {
        // Builds the panel from its markup; nothing named in it exists before this.
        InitializeComponent();
    }

}
