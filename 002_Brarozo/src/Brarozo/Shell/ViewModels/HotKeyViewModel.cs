using System.Windows.Input;
using Caliburn.PresentationFramework;
using Brarozo.Shell.Models;
using Keys = System.Windows.Forms.Keys;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// One hot key as edited in the settings window.
    /// </summary>
    internal class HotKeyViewModel : PropertyChangedBase
    {
        private ModifierKeys _modifierKeys;
        private Keys _key;

        public ModifierKeys ModifierKeys
        {
            get { return _modifierKeys; }
            set
            {
                if (_modifierKeys == value) return;
                _modifierKeys = value;
                NotifyOfPropertyChange(() => ModifierKeys);
            }
        }

        public Keys Key
        {
            get { return _key; }
            set
            {
                if (_key == value) return;
                _key = value;
                NotifyOfPropertyChange(() => Key);
            }
        }

        /// <summary>
        /// Two hot keys clash when they have the same modifiers and the same key.
        /// </summary>
        public bool HasSameUnderlyingKeys(HotKeyViewModel other)
        {
            return other != null && other.ModifierKeys == ModifierKeys && other.Key == Key;
        }

        public HotKey GetModel()
        {
            return new HotKey { ModifierKeys = ModifierKeys, Key = Key };
        }

        /// <summary>
        /// The keys as shown in the hot-key box, e.g. "Control, Alt + R".
        /// </summary>
        public override string ToString()
        {
            return ModifierKeys == ModifierKeys.None ? Key.ToString() : ModifierKeys + " + " + Key;
        }
    }
}
