using System;
using System.Collections.Generic;

namespace Brarozo.Shell.Infrastructure
{
    /// <summary>
    /// Loads the stored settings into Global.AppSettings, saves them back, and exports or imports
    /// a chosen part of them.
    /// </summary>
    internal interface IOptionSettingsService
    {
        event EventHandler ConfigurationSaved;

        void Initialize();

        void Save();

        void Reload();

        void Update(IDictionary<string, object> settings);

        IDictionary<string, object> ToSettings(PartialOptionSettings options);
    }
}
