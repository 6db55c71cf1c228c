/*
 * Window code-behind that loads its XAML and limits the window's height.
 */
using System.Windows;
using System.Windows.Controls;
using solreVan.Publishing.Contracts.Adapter;

namespace solreVan.Publishing.Generic
{
    /// <summary>
    /// Interaction logic for BasicPublishingView.xaml
    /// </summary>
    public partial class BasicPublishingView : Window
    {
        public BasicPublishingView()
        {
            InitializeComponent();
            // Limits the window to 70% of the virtual screen height. For a 1080-pixel screen that
            // is 756.
            MaxHeight = SystemParameters.VirtualScreenHeight * 70 / 100;
        }
    }
}
