/*
 * Background controls for a docked panel, one per side, return fixed layout sizes from read-only
 * double properties. Both give the same width (114, or 124 with shadow), height 138, top 2 and
 * hidden width 26. Only ControlPanelLeft differs.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brarozo.Shell.Views.Controls
{
    public partial class DockRightBackground : UserControl
    {
        public DockRightBackground()
        {
            InitializeComponent();
        }

        public double ControlWidth
        {
            get { return 114; }
        }

        public double ControlWidthWithShadow
        {
            get { return 124; }
        }

        public double ControlHeight
        {
            get { return 138; }
        }
    
        /// <summary>
        /// Equals HiddenWidth (26). The left-dock class returns 0 here.
        /// </summary>
        public double ControlPanelLeft
        {
            get { return 26; } 
        }
    
        public double ControlPanelTop
        {
            get { return 2; } 
        }

        public double HiddenWidth
        {
            get { return 26;}
        }
    }

    public partial class DockLeftBackground : UserControl
    {
        public DockLeftBackground()
        {
            InitializeComponent();  
        }

        public double ControlWidth
        {
            get { return 114; }
        }

        /// <summary>
        /// Spelled ControlWidthWidthShadow, unlike the right-dock class, so bindings must use this
        /// exact name.
        /// </summary>
        public double ControlWidthWidthShadow
        {
            get { return 124; }
        }

        public double ControlHeight
        {
            get { return 138; }
        }
        
        public double ControlPanelLeft
        {
            get { return 0; } 
        }
    
        public double ControlPanelTop
        {
            get { return 2; } 
        }

        public double HiddenWidth
        {
            get { return 26;}
        }
    }
}
