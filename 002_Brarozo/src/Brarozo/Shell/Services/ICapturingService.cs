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
        /// A document of the session folder's screens, the last lastScreensKept of them (all when
        /// 0). Screens keep their capture time only when action is Record.
        /// </summary>
        Models.Document LoadFromPointOnward(string outputPath, int lastScreensKept, CaptureAction? action);
    }
}
