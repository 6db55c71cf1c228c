/*
 * Backs a message-box style dialog window. Callers set Message, Icon and Button, and the view
 * binds to the Is* flags to show the matching icon and buttons. One of the OK, Yes, No or Cancel
 * actions records Result and closes the screen. Result starts as None. If the window is closed
 * some other way, the Closed handler attached in OnViewLoaded fills in a default answer from the
 * stored Button. Callers reading Result after the window closes therefore get a concrete answer
 * that fits the buttons shown.
 */
using System;
using System.Windows;
using Caliburn.Core.Logging;
using Caliburn.PresentationFramework;
using Caliburn.PresentationFramework.ApplicationModel;
using Caliburn.PresentationFramework.Screens;

using Brarozo.LicenseUtils.Services;

namespace Brarozo.LicenseUtils.ViewModels
{
    internal class DialogViewModel : Screen
    {
        private string _message;

        private bool _isInfo;
        private bool _isError;
        private bool _isQuestion;
        private bool _isWarning;

        private bool _isOK;
        private bool _isYes;
        private bool _isNo;
        private bool _isCancel;

        /// <summary>
        /// Kept so the Closed handler can choose a default Result; the Is* button flags are not
        /// consulted there.
        /// </summary>
        private MessageBoxButton _button;

        public DialogViewModel()
        {
            // None means that no button has been pressed yet; OnAttachedViewClosed relies on it to
            // tell a button press from closing the window by other means.
            Result = MessageBoxResult.None;
        }

        /// <summary>
        /// Assumes the view is a Window; a view of any other type makes the cast throw.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            ((Window)view).Closed += OnAttachedViewClosed;
            base.OnViewLoaded(view);
        }

        /// <summary>
        /// Set either by an action method or by the Closed handler, and read by the caller once the
        /// dialog has closed.
        /// </summary>
        public MessageBoxResult Result { get; set; }

        /// <summary>
        /// Write-only: turns the chosen icon into the flags the view binds to. Info, Error and
        /// Question each leave exactly one of IsInfo, IsError and IsQuestion true. A value outside
        /// the four cases leaves every flag unchanged.
        /// </summary>
        public DialogIcon Icon
        {
            set
            {
                switch (value)
                {
                    case DialogIcon.Info:
                        IsInfo = true;
                        IsError = false;
                        IsQuestion = false;
                        break;

                    case DialogIcon.Error:
                        IsInfo = false;
                        IsError = true;
                        IsQuestion = false;
                        break;

                    case DialogIcon.Question:
                        IsInfo = false;
                        IsError = false;
                        IsQuestion = true;
                        break;

                    case DialogIcon.Warning:
                        IsInfo = false;
                        IsError = false;
                        IsQuestion = false;
                        IsWarning = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Stores the choice for OnAttachedViewClosed and sets the four button flags. For example,
        /// YesNoCancel gives IsYes, IsNo and IsCancel true and IsOK false. A value outside the four
        /// cases only updates _button.
        /// </summary>
        public MessageBoxButton Button
        {
            get { return _button; }
            set
            {
                _button = value;
                switch (value)
                {
                    case MessageBoxButton.OK:
                        IsOK = true;
                        IsYes = false;
                        IsNo = false;
                        IsCancel = false;
                        break;

                    case MessageBoxButton.OKCancel:
                        IsOK = true;
                        IsYes = false;
                        IsNo = false;
                        IsCancel = true;
                        break;

                    case MessageBoxButton.YesNo:
                        IsOK = false;
                        IsYes = true;
                        IsNo = true;
                        IsCancel = false;
                        break;

                    case MessageBoxButton.YesNoCancel:
                        IsOK = false;
                        IsYes = true;
                        IsNo = true;
                        IsCancel = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the text really differs; every Is* property below uses
        /// the same guard.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    NotifyOfPropertyChange(() => Message);
                }
            }
        }

        public bool IsInfo
        {
            get { return _isInfo; }
            set
            {
                if (_isInfo != value)
                {
                    _isInfo = value;
                    NotifyOfPropertyChange(() => IsInfo);
                }
            }
        }

        public bool IsError
        {
            get { return _isError; }
            set
            {
                if (_isError != value)
                {
                    _isError = value;
                    NotifyOfPropertyChange(() => IsError);
                }
            }
        }

        public bool IsQuestion
        {
            get { return _isQuestion; }
            set
            {
                if (_isQuestion != value)
                {
                    _isQuestion = value;
                    NotifyOfPropertyChange(() => IsQuestion);
                }
            }
        }

        public bool IsWarning
        {
            get { return _isWarning; }
            set
            {
                if (_isWarning != value)
                {
                    _isWarning = value;
                    NotifyOfPropertyChange(() => IsWarning);
                }
            }
        }

        public bool IsOK
        {
            get { return _isOK; }
            set
            {
                if (_isOK != value)
                {
                    _isOK = value;
                    NotifyOfPropertyChange(() => IsOK);
                }
            }
        }

        public bool IsYes
        {
            get { return _isYes; }
            set
            {
                if (_isYes != value)
                {
                    _isYes = value;
                    NotifyOfPropertyChange(() => IsYes);
                }
            }
        }

        public bool IsNo
        {
            get { return _isNo; }
            set
            {
                if (_isNo != value)
                {
                    _isNo = value;
                    NotifyOfPropertyChange(() => IsNo);
                }
            }
        }

        public bool IsCancel
        {
            get { return _isCancel; }
            set
            {
                if (_isCancel != value)
                {
                    _isCancel = value;
                    NotifyOfPropertyChange(() => IsCancel);
                }
            }
        }

        /// <summary>
        /// Each action stores its answer before TryClose, so Result is already set when the
        /// window's Closed event reaches OnAttachedViewClosed and the default is skipped.
        /// </summary>
        public void OK()
        {
            Result = MessageBoxResult.OK;
            TryClose();
        }

        public void Yes()
        {
            Result = MessageBoxResult.Yes;
            TryClose();
        }

        public void No()
        {
            Result = MessageBoxResult.No;
            TryClose();
        }

        public void Cancel()
        {
            Result = MessageBoxResult.Cancel;
            TryClose();
        }

        /// <summary>
        /// Runs on every close. When no action has set Result, it picks the least committing answer
        /// the shown buttons allow: Cancel where a Cancel button exists, No for YesNo, and OK for
        /// an OK-only dialog.
        /// </summary>
        private void OnAttachedViewClosed(object sender, EventArgs e)
        {
            // An explicit choice from OK, Yes, No or Cancel wins over the default.
            if (Result != MessageBoxResult.None)
                return;

            switch (_button)
            {
                case MessageBoxButton.OK:
                    Result = MessageBoxResult.OK;
                    break;

                case MessageBoxButton.OKCancel:
                    Result = MessageBoxResult.Cancel;
                    break;

                case MessageBoxButton.YesNo:
                    Result = MessageBoxResult.No;
                    break;

                case MessageBoxButton.YesNoCancel:
                    Result = MessageBoxResult.Cancel;
                    break;
            }
        }
    }
}
