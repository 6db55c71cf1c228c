/*
 * Runs a small topmost control window that the user drags around and that snaps to the left or
 * right edge of the working area of the screen holding it. The mouse handlers move the window
 * during a drag, and on release CheckCorner picks a dock mode from the pointer position and
 * animates the window to that edge. UpdatePosition and CheckMoveToEdge make the same choice
 * without animation, from a saved or current position. Once docked, DockLeftTimer calls FadeIn to
 * slide the window mostly out of view, mouse enter calls UnRetract to bring it back, and mouse
 * leave re-arms the timer. The storyboards exist only after OnApplyTemplate, and onMove blocks new
 * expansion and docking while the dock animation runs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Threading;
using Brarozo.Shell.ViewModels;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Views.Controls;

namespace Brarozo.Shell.Views
{
    public partial class ControlView : Window
    {
        /// <summary>
        /// True from a left press inside a grab region until the button is released;
        /// window_MouseMove moves the window only while it is set.
        /// </summary>
        bool drag;
        /// <summary>
        /// Press point in window coordinates; because the window follows the pointer, each move is
        /// measured against this point.
        /// </summary>
        Point startPoint;
        /// <summary>
        /// Its tick calls FadeIn and the tick never stops it, so it keeps firing at its interval
        /// until window_MouseEnter stops it.
        /// </summary>
        DispatcherTimer DockLeftTimer;
        Storyboard WindowDockHideAni;
        Storyboard WindowDockAni;            
        Storyboard controlBackgroundShowHideAni;
        double mouse_edge_sensitivity = 200;//when mouse within this range from edge, the control docks to that edge
        /// <summary>
        /// Window Left at the start of the drag, used to tell when the window has moved more than
        /// 14 pixels sideways.
        /// </summary>
        double orignleft;

        /// <summary>
        /// Backing value for onMove; window_MouseLeftButtonDown reads it directly instead of going
        /// through the lock.
        /// </summary>
        bool moving = false;
        readonly object moveLockObj = new object();

        /// <summary>
        /// Each layout method (SetFlotingView, SetLeftDock, SetRightDock, DockLeft, DockRight) sets
        /// this, and the drag, retract and expand logic branches on it.
        /// </summary>
        private DockMode dockMode = Views.DockMode.Floating;
        public ControlView()
        {
            InitializeComponent();          
        }

        internal bool KeepInView { get; set; }

        internal bool PopupView { get; set; }

        internal ControlViewModel Model
        {
            get { return (ControlViewModel)DataContext; }
        }

        public DockMode DockMode
        {
            get { return dockMode; }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The timer must exist before any UnRetractDelay call, which happens from
            // OnApplyTemplate and from display changes.
            LoadTimer();
            SystemEvents.DisplaySettingsChanged += (s, ev) => SystemDisplaySettingsChanged(s, ev);
        }

        /// <summary>
        /// After a resolution or monitor change, the window is reset to the floating layout, so
        /// CheckMoveToEdge inside UpdatePosition works from its real size and docks it again if it
        /// sits near an edge.
        /// </summary>
        private void SystemDisplaySettingsChanged(object sender, EventArgs e)
        {
            StopStoryBoard();
            SetFlotingView();
            UpdatePosition(Left, Top);

            if (dockMode != Views.DockMode.Floating)
            {
                UnRetractDelay(retractDelayTimeSeconds);
            }
        }
        #region Public Methods
      
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            WindowDockAni = (Storyboard)Resources["WindowDockShowStoryboard"];
            WindowDockHideAni = (Storyboard)Resources["WindowDockHideStoryboard"];
            controlBackgroundShowHideAni = (Storyboard)Resources["ControlBackgroundShowHideStoryboard"];
            // The animated dock ends here, which clears onMove and saves the final position,
            // truncated to whole pixels.
            controlBackgroundShowHideAni.Completed += delegate
            {
                onMove = false;
                App.Global.AppSettings.ControlViewPosition = new System.Drawing.Point((int)this.Left, (int)this.Top);
            };
            // Runs only after the storyboards are loaded, because the docking it may set up relies
            // on them.
            UpdatePosition();

            if (dockMode != Views.DockMode.Floating)
            {
                UnRetractDelay(retractDelayTimeSeconds);
            }
        }
        #endregion
        private void LoadTimer()
        {
            DockLeftTimer = new DispatcherTimer();

            DockLeftTimer.Tick += new EventHandler(
                delegate(object sender, EventArgs args) { FadeIn(); });
        }
        #region DOCK LEFT && RIGHT

        public double LeftToScreen
        {
            get
            {
                return WpfUtils.GetScreenContain( this).WorkingArea.Left;
            }
        }

        public double VisibleDockingWidth
        {
            get
            {
                // Width of whichever background matches the current mode.
                switch (dockMode)
                {
                    case DockMode.Floating:
                        return floatingBg.ControlWidth;
                    case DockMode.Left:
                        return dockLeftBg.ControlWidth;
                    case DockMode.Right:
                        return dockRightBg.ControlWidth;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Takes the given coordinates or else the saved ControlViewPosition; a position of exactly
        /// (0,0) counts as none saved.
        /// </summary>
        private void UpdatePosition(double? left = null, double? top = null)
        {
            var y = top.HasValue ? top.Value : App.Global.AppSettings.ControlViewPosition.Y;
            var x = left.HasValue ? left.Value : App.Global.AppSettings.ControlViewPosition.X;

            Screen screen = WpfUtils.GetScreenContain(this); 
            if (y == 0 && x == 0)
            {
                // Default spot is the right edge of the primary working area, centred vertically,
                // e.g. area 1920x1040 at (0,0) with an 80x240 window gives x 1840, y 400.
                y = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2 + System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top;
                x = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - this.Width + System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left;
            }

            // A top equal to the bottom of the working area would leave the window off screen, so
            // it is moved to the top of the area.
            y = DoubleUtils.AreClose(y, screen.WorkingArea.Top + screen.WorkingArea.Height) ? screen.WorkingArea.Top : y;
            // If the right edge matches the right of the whole virtual screen, x is set to exactly
            // that edge minus the width.
            x = DoubleUtils.AreClose(x + this.Width, SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth) ? (SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - this.Width) : x;

            WpfUtils.SetTop(this, y);
            WpfUtils.SetLeft(this, x);

            // Snaps to an edge or returns to the floating layout based on the final position.
            CheckMoveToEdge();
        }

        #region Animation

        const int retractDelayTimeSeconds = 6;
        /// <summary>
        /// The right edge wins if both apply. Example: working area 0..1920, Width 80, Left 1700
        /// gives a right-edge gap of 140, which is within 200, so the window docks right.
        /// </summary>
        void CheckMoveToEdge()
        {
            Screen screen = WpfUtils.GetScreenContain(this);
            double screenLefty = screen.WorkingArea.Left;
            double rightX = screen.WorkingArea.Left + screen.WorkingArea.Width;

            if (Math.Abs(rightX - (this.Width + this.Left)) <= mouse_edge_sensitivity)
            {
                SetRightDock(screen);
            }
            else if (this.Left <= screenLefty + mouse_edge_sensitivity)
            {
                SetLeftDock(screen);
            }
            else SetFlotingView();
        } 

        void SetFlotingView()
        {
            dockMode = DockMode.Floating;
            Canvas.SetLeft(content, 0);
            this.Width = floatingBg.ControlWidth;
            this.Height = floatingBg.ControlHeight;
            backgroundContainer.Width = floatingBg.ControlWidth;
            backgroundContainer.Height = floatingBg.ControlHeight;
            Canvas.SetLeft(controlPanel, floatingBg.ControlPanelLeft);
            Canvas.SetTop(controlPanel, floatingBg.ControlPanelTop);
            floatingBg.Visibility = Visibility.Visible;
            dockRightBg.Visibility = Visibility.Hidden;
            dockLeftBg.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Called during a drag away from the edge, so the window widens to the size that includes
        /// the shadow.
        /// </summary>
        void RightDockStretch()
        {
            if (dockMode == DockMode.Right)
            {
                backgroundContainer.Width = dockRightBg.ControlWidthWithShadow;
                this.Width = dockRightBg.ControlWidthWithShadow;
            }
        }

        void LeftDockStretch()
        {
            if (dockMode == DockMode.Left)
            {
                backgroundContainer.Width = this.Width = dockLeftBg.ControlWidthWidthShadow;
                // The content shifts right by the extra shadow width so the visible panel keeps
                // its place as the window grows.
                Canvas.SetLeft(content, dockLeftBg.ControlWidthWidthShadow - dockLeftBg.ControlWidth);
            }
        }

        void SetRightDock(Screen screen)
        {
            dockMode = DockMode.Right;
            Canvas.SetLeft(content, 0);

            backgroundContainer.Width = dockRightBg.ControlWidth;
            backgroundContainer.Height = dockRightBg.ControlHeight;
            Canvas.SetLeft(controlPanel, dockRightBg.ControlPanelLeft);
            Canvas.SetTop(controlPanel, dockRightBg.ControlPanelTop);
            int rightPos = screen.WorkingArea.Right;

            floatingBg.Visibility = Visibility.Hidden;
            dockRightBg.Visibility = Visibility.Visible;
            dockLeftBg.Visibility = Visibility.Hidden;

            // The docked width is set before Left is computed, so the right edge lands exactly on
            // WorkingArea.Right.
            this.Width = dockRightBg.ControlWidth;
            this.Height = dockRightBg.ControlHeight;
            WpfUtils.SetLeft(this, rightPos - this.Width);
        }

        void SetLeftDock(Screen screen)
        {
            dockMode = DockMode.Left;
            Canvas.SetLeft(content, 0);

            this.Width = dockLeftBg.ControlWidth;
            this.Height = dockLeftBg.ControlHeight;
            backgroundContainer.Width = dockLeftBg.ControlWidth;
            backgroundContainer.Height = dockLeftBg.ControlHeight;
            Canvas.SetLeft(controlPanel, dockLeftBg.ControlPanelLeft);
            Canvas.SetTop(controlPanel, dockLeftBg.ControlPanelTop);
            int left = screen.WorkingArea.Left;

            Left = left;

            floatingBg.Visibility = Visibility.Hidden;
            dockRightBg.Visibility = Visibility.Hidden;
            dockLeftBg.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Schedules FadeIn after the delay, which defaults to 6 seconds.
        /// </summary>
        public void UnRetractDelay(int seconds = retractDelayTimeSeconds)
        {
            DockLeftTimer.Interval = new TimeSpan(0, 0, seconds);
            DockLeftTimer.Start();
        }

        /// <summary>
        /// Hit test for where a press may start a drag: an 8-pixel border stays out in every mode,
        /// and in the docked modes the grab area is a body rectangle plus a small strip between y 8
        /// and 50.
        /// </summary>
        bool CheckWithinDrag(Point p)
        {
            int topHeight = 8;
            // For floating
            if (dockMode == DockMode.Floating)
            {
                if (p.X >= topHeight && p.X <= floatingBg.ControlWidth - topHeight
                    && p.Y >= topHeight && p.Y <= floatingBg.ControlHeight - topHeight)
                {
                    return true;
                }
            }

            // For Dock Right
            if (dockMode == DockMode.Right)
            {
                if ((p.X >= topHeight && p.X <= 24 && p.Y >= topHeight && p.Y <= 50) ||
                     p.X >= 24 && p.X <= dockRightBg.ControlWidth && p.Y >= topHeight && p.Y <= dockRightBg.ControlHeight - topHeight)
                {
                    return true;
                }
            }

            // For Dock Left
            if (dockMode == DockMode.Left)
            {
                if ((p.X >= 0 && p.X <= dockLeftBg.ControlWidth - 24 && p.Y >= topHeight && p.Y <= dockLeftBg.ControlHeight - topHeight) ||
                      p.X >= dockRightBg.ControlWidth - 42 && p.X <= dockLeftBg.ControlWidth - 8 && p.Y >= topHeight && p.Y <= 50)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Animated form of SetLeftDock, used when a drag ends near the left edge. The code treats
        /// child 0 of the storyboard as the horizontal move and child 1 as the vertical one, and
        /// holds Top fixed.
        /// </summary>
        void DockLeft(Screen screen)
        {
            DoubleAnimation dblxAni = (DoubleAnimation)controlBackgroundShowHideAni.Children[0];
            DoubleAnimation dblyAni = (DoubleAnimation)controlBackgroundShowHideAni.Children[1];

            Canvas.SetLeft(content, 0);
            this.Width = dockLeftBg.ControlWidth;
            this.Height = dockLeftBg.ControlHeight;
            backgroundContainer.Width = dockLeftBg.ControlWidth;
            backgroundContainer.Height = dockLeftBg.ControlHeight;
            Canvas.SetLeft(controlPanel, dockLeftBg.ControlPanelLeft);
            Canvas.SetTop(controlPanel, dockLeftBg.ControlPanelTop);

            floatingBg.Visibility = Visibility.Hidden;
            dockRightBg.Visibility = Visibility.Hidden;
            dockLeftBg.Visibility = Visibility.Visible;


            dblxAni.From = this.Left;
            dblxAni.To = (double)screen.WorkingArea.Left;

            dblyAni.From = this.Top;
            dblyAni.To = this.Top;

            // onMove stays true until the storyboard's Completed handler clears it, so mouse enter
            // and leave do not start expand or retract animations during the slide.
            onMove = true;
            controlBackgroundShowHideAni.Begin();
            dockMode = DockMode.Left;
        }

        void DockRight(Screen screen)
        {
            DoubleAnimation dblxAni = (DoubleAnimation)controlBackgroundShowHideAni.Children[0];
            DoubleAnimation dblyAni = (DoubleAnimation)controlBackgroundShowHideAni.Children[1];
            Canvas.SetLeft(content, 0);
            backgroundContainer.Width = dockRightBg.ControlWidth;
            backgroundContainer.Height = dockRightBg.ControlHeight;
            Canvas.SetLeft(controlPanel, dockRightBg.ControlPanelLeft);
            Canvas.SetTop(controlPanel, dockRightBg.ControlPanelTop);

            floatingBg.Visibility = Visibility.Hidden;
            dockRightBg.Visibility = Visibility.Visible;
            dockLeftBg.Visibility = Visibility.Hidden;

            this.Width = dockRightBg.ControlWidth;
            this.Height = dockRightBg.ControlHeight;

            dblxAni.From = this.Left;
            // The target puts the docked window's right edge on the working area's right edge,
            // e.g. 0 + 1920 - 80 = 1840.
            dblxAni.To = (double)screen.WorkingArea.Left + (double)screen.WorkingArea.Width - dockRightBg.ControlWidth;

            dblyAni.From = this.Top;
            dblyAni.To = this.Top;

            onMove = true;

            controlBackgroundShowHideAni.Begin();
            dockMode = DockMode.Right;
        }

        /// <summary>
        /// Decides docking from where the pointer is released, not from the window bounds, and uses
        /// a strict &lt; against the 200-pixel range. Example: working area 0..1920 and a drop at x
        /// 1800 give a left gap of 1800 and a right gap of 120, so the window docks right.
        /// </summary>
        private void CheckCorner(System.Windows.Input.MouseEventArgs me)
        {
            var screen = WpfUtils.GetScreenContain(this);

            // if in drag and drop, skip the remaining logic
            if (onMove != false)
            {
                return;
            }

            // Stops any running animation, which also clears onMove, so the new layout starts from
            // the window's current values.
            StopStoryBoard();
            Point pos = me.GetPosition(this);
            Point screenPos = new Point(pos.X + Left, pos.Y + Top);


            if (Math.Abs(screenPos.X - screen.WorkingArea.Left) < mouse_edge_sensitivity)
            {
                DockLeft(screen);
            }

            else if (Math.Abs(screen.WorkingArea.Left + screen.WorkingArea.Width - screenPos.X) < mouse_edge_sensitivity)
            {
                DockRight(screen);
            }
            else
            {
                SetFlotingView();
            }
        }

        /// <summary>
        /// The null checks cover calls made before OnApplyTemplate has loaded the storyboards, such
        /// as from a display settings change.
        /// </summary>
        void StopStoryBoard()
        {
            if (WindowDockAni != null)
            {
                WindowDockAni.Stop();
            }
            if (WindowDockHideAni != null)
            {
                WindowDockHideAni.Stop();
            }
            if (controlBackgroundShowHideAni != null)
            {
                controlBackgroundShowHideAni.Stop();
            }
            onMove = false;
        }

        /// <summary>
        /// Slides a docked control mostly out of view.
        /// </summary>
        public void FadeIn()
        {
            // Nothing slides while the window is kept in view, while the capture-mode popup is
            // open, while it is floating, or while the pointer is over it.
            if (KeepInView || PopupView || WindowDockAni == null || WindowDockHideAni == null
                || dockMode == DockMode.Floating || this.IsMouseOver)
            {
                return;
            }

            DoubleAnimation dblxAni = (DoubleAnimation)WindowDockAni.Children[0];
            DoubleAnimation dblyAni = (DoubleAnimation)WindowDockAni.Children[1];
            DoubleAnimation dblWidthAni = (DoubleAnimation)WindowDockHideAni.Children[0];

            dblWidthAni.From = this.Width;
            dblxAni.From = this.Left;

            if (dockMode == DockMode.Right)
            {
                dblWidthAni.To = this.dockRightBg.HiddenWidth;

                dblyAni.From = 0;
                dblyAni.To = 0;
                // The window shrinks to HiddenWidth while Left moves right by the same amount, so
                // the right edge stays on the screen edge; e.g. Left 1840, Width 80, HiddenWidth
                // 10 gives a target of 1910.
                dblxAni.To = this.Left + (this.Width - this.dockRightBg.HiddenWidth);
            }
            else if (dockMode == DockMode.Left)
            {
                dblxAni.To = this.Left;

                dblyAni.From = Canvas.GetLeft(content);
                // In left mode the window stays in place and the content's Canvas.Left is animated
                // to a negative offset, e.g. 10 - 80 = -70, leaving HiddenWidth pixels visible.
                dblyAni.To = this.dockLeftBg.HiddenWidth - this.dockLeftBg.ControlWidth;
            }
            WindowDockHideAni.Begin();
            WindowDockAni.Begin();
        }

        /// <summary>
        /// Calling for dropping control.
        /// </summary>
        public void UnRetract(Action callback = null)
        {
            if (dockMode != DockMode.Floating)
            {
                DoubleAnimation dblxAni = (DoubleAnimation)WindowDockAni.Children[0];
                DoubleAnimation dblyAni = (DoubleAnimation)WindowDockAni.Children[1];
                DoubleAnimation dblWidthAni = (DoubleAnimation)WindowDockHideAni.Children[0];

                dblWidthAni.From = this.Width;
                dblxAni.From = this.Left;

                if (dockMode == DockMode.Right)
                {
                    dblWidthAni.To = this.dockRightBg.ControlWidth;
                    // Moves Left back by the width being restored, e.g. Left 1910, Width 10,
                    // ControlWidth 80 gives 1840.
                    dblxAni.To = this.Left - (this.dockRightBg.ControlWidth - this.Width);

                    dblyAni.From = 0;
                    dblyAni.To = 0;
                }
                else if (dockMode == DockMode.Left)
                {
                    dblWidthAni.To = this.dockLeftBg.ControlWidth;
                    dblxAni.To = this.Left;

                    dblyAni.From = Canvas.GetLeft(content);
                    dblyAni.To = 0;
                }
                WindowDockAni.Begin();
                WindowDockHideAni.Begin();
            }

            if (callback != null) callback();
        }

        private void window_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (dockMode == DockMode.Floating) return;

            if (!onMove)
            {
                // Stopping the timer keeps a pending FadeIn from hiding the window again while the
                // pointer is over it.
                DockLeftTimer.Stop();
                UnRetract();
            }
        }
        private void window_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (dockMode == DockMode.Floating) return;

            if (!onMove)
            {
                UnRetractDelay(retractDelayTimeSeconds);
            }
        }
        #endregion
        #region Thread Safe
        /// <summary>
        /// Access to moving under moveLockObj; the lockTaken form of Monitor.Enter ensures the lock
        /// is released only if it was actually taken.
        /// </summary>
        private bool onMove
        {
            get
            {
                bool temp = false;
                Monitor.Enter(moveLockObj, ref temp);
                try
                {
                    return moving;
                }
                finally
                {
                    if (temp) Monitor.Exit(moveLockObj);
                }
            }

            set
            {
                bool temp = false;
                Monitor.Enter(moveLockObj, ref temp);
                try
                {
                    moving = value;
                }
                finally
                {
                    if (temp) Monitor.Exit(moveLockObj);
                }
            }
        }
        #endregion
        #endregion
        #region Control Events
        private void window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized ||
                WindowState == WindowState.Minimized)
            {
                // Maximize and minimize are undone at once, so the window always stays in the
                // normal state.
                WindowState = WindowState.Normal;
            }
        }
        private void window_MouseLeftButtonDown(object sender,
            MouseButtonEventArgs e)
        {
            if (!CheckWithinDrag(e.GetPosition(this))) return;

            // A press during a dock animation does not start a drag.
            if (moving) return;

            drag = true;
            startPoint = e.GetPosition(this);
            orignleft = Left;
            // Capturing the mouse keeps move and up events coming to this window even when the
            // pointer outruns it.
            CaptureMouse();
        }

        private void window_MouseLeftButtonUp(object sender,
            MouseButtonEventArgs e)
        {
            drag = false;
            ReleaseMouseCapture();
            // Saves the position before CheckCorner; an animated dock saves again when its
            // storyboard completes.
            App.Global.AppSettings.ControlViewPosition = new System.Drawing.Point((int)Left, (int)Top);
            if (dockMode != DockMode.Floating)
            {
                UnRetractDelay(retractDelayTimeSeconds);
            }

            CheckCorner(e);
        }

        private void window_MouseMove(object sender,
            System.Windows.Input.MouseEventArgs e)
        {
            if (drag) {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    StopStoryBoard();
                    // The pointer position relative to the window, minus the press point, is the
                    // distance moved since the last event; e.g. a press at (20,30) and a pointer
                    // now at (25,28) move the window by +5, -2.
                    double difY = e.GetPosition(this).Y - startPoint.Y;
                    WpfUtils.SetTop(this, this.Top + difY);

                    double difX = e.GetPosition(this).X - startPoint.X;
                    WpfUtils.SetLeft(this, this.Left + difX);

                    double difx = this.Left - orignleft;

                    // check position
                    if (Math.Abs(difx) > 14)
                    {
                        if (dockMode == DockMode.Right)
                        {
                            RightDockStretch();
                        }
                        else if (dockMode == DockMode.Left)
                        {
                            LeftDockStretch();
                        }
                    }
                }
            }
        }

        private void window_Deactivated(object sender, EventArgs e)
        {
            // Whenever the window loses activation or focus, it is handed to
            // WindowUtils.DoNotActivate and set topmost again.
            WindowUtils.DoNotActivate(this);
            this.Topmost = true;
        }

        private void window_LostFocus(object sender, RoutedEventArgs e)
        {
            WindowUtils.DoNotActivate(this);
            this.Topmost = true;
        }

        private void OnCaptureModesOpened(object sender, RoutedEventArgs e)
        {
            // While the capture-mode popup is open, PopupView makes FadeIn return early.
            this.PopupView = true;
        }

        private void OnCaptureModesClosed(object sender, RoutedEventArgs e)
        {
            this.PopupView = false;
        }
        #endregion
    }
}
