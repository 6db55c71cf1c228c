/*
 * Settings pages load, save and reset, exchange settings as name-to-value dictionaries, and raise
 * Changed.
 */
using System;
using System.Collections.Generic;

namespace A {
    internal interface ISettingsPage {
        void Load();
        void Save();
        void Reset();
        void ApplySettings(IDictionary<string, object> settings);
        IDictionary<string, object> CollectSettings(Brarozo.Shell.Infrastructure.AppSettings source);

        event EventHandler Changed;
    }
}
