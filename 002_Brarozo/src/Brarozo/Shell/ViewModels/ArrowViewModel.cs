/*
 * Persistable arrow annotation defined by two endpoints and a border colour and size. The four raw
 * coordinates are private persisted doubles holding absolute positions. StartPoint and EndPoint
 * expose them as points, subtracting Parent.AppLeft and Parent.AppTop when CaptureMode is
 * Application and adding them back on set. Colour and size changes register an undo entry before
 * the field is replaced; coordinate changes do not.
 */
using A;
using Brarozo.Shell.Infrastructure.Utilities;
using System.Windows;

namespace Brarozo.Shell.ViewModels
{
    [Persistent]
    internal class ArrowViewModel : AnnotationViewModel
    {
        private ColorViewModel borderColor;
        private float borderSize;
        private double x1;
        private double y1;
        private double x2;
        private double y2;

        public ArrowViewModel() { }

        [PersistentProperty]
        public ColorViewModel BorderColor
        {
            get { return borderColor; }
            set
            {
                // The casts to object force a reference comparison, so a different instance with
                // equal content still counts as a change and is recorded for undo.
                if ((object)borderColor != (object)value)
                {
                    // Registered while BorderColor still returns the old value.
                    App.Global.Undo.RegisterChange(this, () => BorderColor);

                    borderColor = value;

                    NotifyOfPropertyChange(() => BorderColor);
                }
            }
        }

        [PersistentProperty]
        public float BorderSize
        {
            get { return borderSize; }
            set
            {
                // Changes that DoubleUtils.AreClose treats as equal are ignored, so they neither
                // register undo nor notify.
                if (!DoubleUtils.AreClose(borderSize, value))
                {
                    App.Global.Undo.RegisterChange(this, () => BorderSize);

                    borderSize = value;

                    NotifyOfPropertyChange(() => BorderSize);
                }
            }
        }

        /// <summary>
        /// Unlike BorderColor and BorderSize, the coordinate setters record no undo entry.
        /// </summary>
        [PersistentProperty]
        private double X1
        {
            get { return x1; }
            set
            {
                if (!DoubleUtils.AreClose(x1, value))
                {
                   x1 = value;
                   NotifyOfPropertyChange(() => X1);
                }
            }
        }

        [PersistentProperty]
        private double Y1
        {
            get { return y1; }
            set
            {
                if (!DoubleUtils.AreClose(y1, value))
                {
                   y1 = value;
                   NotifyOfPropertyChange(() => Y1);
                }
            }
        }

        [PersistentProperty]
        private double X2
        {
            get { return x2; }
            set
            {
                if (!DoubleUtils.AreClose(x2, value))
                {
                  x2 = value;
                  NotifyOfPropertyChange(() => X2);
                }
            }
        }

        [PersistentProperty]
        private double Y2
        {
            get { return y2; }
            set
            {
                if (!DoubleUtils.AreClose(y2, value))
                {
                   y2 = value;
                   NotifyOfPropertyChange(() => Y2);
                }
            }
        }

        /// <summary>
        /// In BRAROZO_CLIENT mode the app offset is removed. Example: X1 640 with AppLeft 200 gives
        /// 440, and the setter adds 200 back. Values stay double, so nothing is truncated.
        /// </summary>
        public Point StartPoint
        {
            get
            {
                double pointX = X1;
                double pointY = Y1;

                if (CaptureMode == Models.CaptureMode.Application)
                {
                    pointX = X1 - Parent.AppLeft;
                    pointY = Y1 - Parent.AppTop;
                }
                
                return new Point(pointX, pointY);
            }
            set
            {
                if (CaptureMode == Models.CaptureMode.Application)
                {
                    // X1 and Y1 are set one after the other, and each raises its own change
                    // notification.
                    X1 = value.X + Parent.AppLeft;
                    Y1 = value.Y + Parent.AppTop;
                }
                else
                {
                    X1 = value.X;
                    Y1 = value.Y;
                }
            }
        }

        /// <summary>
        /// Mirrors StartPoint for the second endpoint. With AppLeft 200 and AppTop 100 in
        /// Application mode, a stored (900, 500) reads as (700, 400).
        /// </summary>
        public Point EndPoint
        {
            get
            {
                double pointX = X2;
                double pointY = Y2;

                if (CaptureMode == Models.CaptureMode.Application)
                {
                    pointX = X2 - Parent.AppLeft;
                    pointY = Y2 - Parent.AppTop;
                }

                return new Point(pointX, pointY);
            }
            set
            {
                if (CaptureMode == Models.CaptureMode.Application)
                {
                    X2 = value.X + Parent.AppLeft;
                    Y2 = value.Y + Parent.AppTop;
                }
                else
                {
                    X2 = value.X;
                    Y2 = value.Y;
                }
            }
        }
    }
}
