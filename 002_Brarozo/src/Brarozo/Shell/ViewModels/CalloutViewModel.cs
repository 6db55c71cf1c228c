/*
 * Holds the editable state of a callout annotation: font, three colors, border size, text and an
 * anchor point. Each setter raises a property-change notification only when the value actually
 * changes. Every setter except AnchorPoint first hands the property to the shared App.Global.Undo
 * registry and only then stores the new value.
 */
using System.Windows;
using Brarozo.Shell.Infrastructure.Utilities;

namespace Brarozo.Shell.ViewModels
{
    internal class CalloutViewModel : AnnotationViewModel
    {
        private FontViewModel font;
        private ColorViewModel borderColor;
        private ColorViewModel backgroundColor;
        private ColorViewModel textColor;
        private float borderSize;
        private string content;
        /// <summary>
        /// Unlike the other fields, which start null or zero, the anchor starts at (0.51, 1.35).
        /// </summary>
        private Point anchorPoint = new Point(0.51, 1.35);

        public CalloutViewModel()
        {
        }

        public FontViewModel Font
        {
            get
            {
                return this.font;
            }
            set
            {
                if (this.font != value)
                {
                    // At the moment of this call, the lambda still returns the old font; moving
                    // the assignment above it would make it return the new one.
                    App.Global.Undo.RegisterChange(this, () => this.Font);

                    this.font = value;
                    this.NotifyOfPropertyChange(() => this.Font);
                }
            }
        }

        public ColorViewModel BorderColor
        {
            get
            {
                return this.borderColor;
            }
            set
            {
                // ColorViewModel does not overload ==, so this is a reference test. A different
                // instance with equal channels counts as a change, while editing channels of the
                // current instance never reaches this setter.
                if (this.borderColor != value)
                {
                    App.Global.Undo.RegisterChange(this, () => this.BorderColor);

                    this.borderColor = value;
                    this.NotifyOfPropertyChange(() => this.BorderColor);
                }
            }
        }

        public ColorViewModel BackgroundColor
        {
            get
            {
                return this.backgroundColor;
            }
            set
            {
                if (this.backgroundColor != value)
                {
                    App.Global.Undo.RegisterChange(this, () => this.BackgroundColor);

                    this.backgroundColor = value;
                    this.NotifyOfPropertyChange(() => this.BackgroundColor);
                }
            }
        }

        public ColorViewModel TextColor
        {
            get
            {
                return this.textColor;
            }
            set
            {
                if (this.textColor != value)
                {
                    App.Global.Undo.RegisterChange(this, () => this.TextColor);

                    this.textColor = value;
                    this.NotifyOfPropertyChange(() => this.TextColor);
                }
            }
        }

        public float BorderSize
        {
            get
            {
                return this.borderSize;
            }
            set
            {
                // A float is widened to double for AreClose, and a value it judges close to the
                // current one is dropped, with no undo entry and no notification.
                if (!DoubleUtils.AreClose(this.borderSize, value))
                {
                    App.Global.Undo.RegisterChange(this, () => this.BorderSize);

                    this.borderSize = value;
                    this.NotifyOfPropertyChange(() => this.BorderSize);
                }
            }
        }

        public string Content
        {
            get
            {
                return this.content;
            }
            set
            {
                // String != compares contents, and null equals null.
                if (this.content != value)
                {
                    App.Global.Undo.RegisterChange(this, () => this.Content);

                    this.content = value;
                    this.NotifyOfPropertyChange(() => this.Content);
                }
            }
        }

        public Point AnchorPoint
        {
            get
            {
                return this.anchorPoint;
            }
            set
            {
                // Point != compares X and Y, and anchor changes skip the undo registry.
                if (this.anchorPoint != value)
                {
                    this.anchorPoint = value;
                    this.NotifyOfPropertyChange(() => this.AnchorPoint);
                }
            }
        }
    }
}
