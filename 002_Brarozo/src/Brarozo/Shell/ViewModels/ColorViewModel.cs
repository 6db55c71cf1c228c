/*
 * Holds one color as four byte channels, A, R, G and B, each starting at zero. A property-change
 * notification is raised only when a channel's value differs. These setters make no undo
 * registration, so channel edits bypass the undo path that CalloutViewModel uses when a whole
 * color is reassigned.
 */
using Caliburn.PresentationFramework;

namespace Brarozo.Shell.ViewModels
{
    internal class ColorViewModel : PropertyChangedBase
    {
        private byte a = 0;
        private byte r = 0;
        private byte g = 0;
        private byte b = 0;

        public ColorViewModel()
        {
        }

        public byte A
        {
            get
            {
                return this.a;
            }
            set
            {
                // Writing back an unchanged byte returns without raising an event.
                if (this.a != value)
                {
                    this.a = value;
                    // The expression lambda supplies the property name "A" to PropertyChangedBase,
                    // so the name follows the property if it is renamed.
                    this.NotifyOfPropertyChange(() => this.A);
                }
            }
        }

        public byte R
        {
            get
            {
                return this.r;
            }
            set
            {
                if (this.r != value)
                {
                    this.r = value;
                    this.NotifyOfPropertyChange(() => this.R);
                }
            }
        }

        public byte G
        {
            get
            {
                return this.g;
            }
            set
            {
                if (this.g != value)
                {
                    this.g = value;
                    this.NotifyOfPropertyChange(() => this.G);
                }
            }
        }

        public byte B
        {
            get
            {
                return this.b;
            }
            set
            {
                if (this.b != value)
                {
                    this.b = value;
                    this.NotifyOfPropertyChange(() => this.B);
                }
            }
        }
    }
}
