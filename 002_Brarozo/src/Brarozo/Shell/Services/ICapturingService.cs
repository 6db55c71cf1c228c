namespace Brarozo.Shell.Services
{
    using System.Collections.Generic;
    using Brarozo.Shell.Models;

    /// <summary>
    /// Takes screen images into a session folder, and turns such a folder into a document.
    /// </summary>
    internal interface ICapturingService
    {
        /// <summary>
        /// The folder of the running session; null when none runs.
        /// </summary>
        string OutputPath { get; }

        /// <summary>
        /// Starts a session in a new folder, noting the machine and the named applications.
        /// </summary>
        void Start(IEnumerable<string> processNames);

        /// <summary>
        /// Adds one screen image of the area the action names; starts a session when none runs.
        /// </summary>
        void Capture(CaptureAction action);

        /// <summary>
        /// Puts the screen in place of the last one (a snapshot's crop).
        /// </summary>
        void ReplaceLastScreen(Models.Screen screen);

        /// <summary>
        /// The windows on the screen now, as regions of the whole-desktop image.
        /// </summary>
        IList<WindowRegion> GetWindowRegions();

        /// <summary>
        /// Adds the text as a step on the last screen.
        /// </summary>
        void AddNote(string text);

        /// <summary>
        /// Stops or resumes taking screens.
        /// </summary>
        void Pause();

        /// <summary>
        /// Ends the session and returns its folder.
        /// </summary>
        string Stop();

        /// <summary>
        /// Ends the session and removes its folder.
        /// </summary>
        void Discard();

        /// <summary>
        /// A document of the session folder's screens, the last lastScreensKept of them (all when
        /// 0). Screens keep their capture time only when action is Record.
        /// </summary>
        Models.Document LoadFromPointOnward(string outputPath, int lastScreensKept, CaptureAction? action);
    }
}
