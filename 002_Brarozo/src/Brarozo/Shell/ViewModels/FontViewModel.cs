/*
 * Holds a font name and size for binding, and raises change notification only when a value
 * actually differs.
 */
using Caliburn.PresentationFramework;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// The font of a callout's text; it mirrors Models.Font and starts with the same defaults.
    /// </summary>
    internal class FontViewModel : PropertyChangedBase
    {
        /// <summary>
        /// These defaults apply to any instance created without values, such as the new object the
        /// mapper creates before copying properties onto it.
        /// </summary>
        private string fontName = "Arial";
        private int fontSize = 12;

        public string FontName
        {
            get
            {
                return this.fontName;
            }
            set
            {
                // The equality check keeps a repeated set from raising a redundant notification.
                if (this.fontName != value)
                {
                    this.fontName = value;
                    this.NotifyOfPropertyChange(() => this.FontName);
                }
            }
        }

        public int FontSize
        {
            get
            {
                return this.fontSize;
            }
            set
            {
                if (this.fontSize != value)
                {
                    this.fontSize = value;
                    this.NotifyOfPropertyChange(() => this.FontSize);
                }
            }
        }
    }
}
