/*
 * Builds a tickable list of the names of running processes that have a main window, each name once
 * and sorted, and reports the ticked names. Load sets which names start ticked and builds the
 * list; Refresh rebuilds it from current ticks; Ok and Cancel close with true or false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Caliburn.PresentationFramework.Screens;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// The applications a recorded session is about (ProcessPickerView): the running processes
    /// that have a window, by name, those chosen before ticked.
    /// </summary>
    internal class ProcessPickerViewModel : Screen
    {
        /// <summary>
        /// Names to tick on the next rebuild; never null, so Refresh works before Load.
        /// </summary>
        private string[] selectedNames = new string[0];

        public ProcessPickerViewModel()
        {
            Processes = new ObservableCollection<ProcessViewModel>();
        }

        public ObservableCollection<ProcessViewModel> Processes { get; private set; }

        public string[] SelectedNames
        {
            get { return Processes.Where(p => p.Selected).Select(p => p.Name).ToArray(); }
        }

        public void Load(IEnumerable<string> names)
        {
            selectedNames = (names ?? Enumerable.Empty<string>()).ToArray();
            // Emptying the list first makes Refresh skip its tick carry-over, so the loaded names
            // win over old ticks.
            Processes.Clear();
            Refresh();
        }

        /// <summary>
        /// Lists the processes again, keeping the ticks.
        /// </summary>
        public void Refresh()
        {
            if (Processes.Count > 0) selectedNames = SelectedNames;
            Processes.Clear();
            // Distinct gives one entry for several processes sharing a name.
            foreach (string name in Process.GetProcesses().Where(p => p.MainWindowHandle != IntPtr.Zero).Select(p => p.ProcessName).Distinct().OrderBy(n => n))
            {
                Processes.Add(new ProcessViewModel { Name = name, Selected = selectedNames.Contains(name) });
            }
        }

        public void Ok()
        {
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
