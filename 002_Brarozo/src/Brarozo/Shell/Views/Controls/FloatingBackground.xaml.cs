/*
 * Background for a floating panel that returns fixed layout values from read-only properties: a
 * 108 by 156 size, with the panel offset 10 from the left and 20 from the top.
 */
using System.Windows.Controls;

namespace Brarozo.Shell.Views.Controls
{
    public partial class FloatingBackground : UserControl
    {
        public FloatingBackground()
        {
            InitializeComponent(); 
        }

        public double ControlWidth
        {
            get { return 108; }
        }

        public double ControlHeight
        {
            get { return 156; }
        }

        public double ControlPanelLeft
        {
            get { return 10; }
        }

        public double ControlPanelTop
        {
            get { return 20; }
        }
    }
}
