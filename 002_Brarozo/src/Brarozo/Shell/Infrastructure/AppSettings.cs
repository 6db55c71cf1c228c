using Brarozo.Shell.Models;

namespace Brarozo.Shell.Infrastructure
{
    /// <summary>
    /// The program's settings in memory (Global.AppSettings). Holds what the control bar reads:
    /// its position and the six hot keys.
    /// </summary>
    public class AppSettings
    {
        public System.Drawing.Point ControlViewPosition { get; set; }

        public HotKey RecordHotKey { get; set; }

        public HotKey OpenHotKey { get; set; }

        public HotKey StopHotKey { get; set; }

        public HotKey PauseHotKey { get; set; }

        public HotKey NoteHotKey { get; set; }

        public HotKey SnapHotKey { get; set; }
    }
}
