/*
 * Window whose code-behind, beyond loading its XAML, only passes itself to WindowUtils.MoveOnMouse
 * once loaded.
 */
using Brarozo.Shell.Infrastructure.Utilities;
using System.Windows;
using System.Windows.Controls;

namespace Brarozo.Shell.Views
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    public partial class ProgressView : Window
    {
        public ProgressView()
        {
            InitializeComponent();
        }
        #region Methods

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowUtils.MoveOnMouse(this);
        }
        #endregion

    }
}
