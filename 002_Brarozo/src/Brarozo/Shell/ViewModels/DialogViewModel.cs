/*
 * Setting Button switches on the flags the view binds to for showing buttons, and each button
 * method stores its answer and then closes the window. OnClosed runs last and fills in an answer
 * only when no button set one.
 */
using System;
using System.Windows;
using Brarozo.Shell.Infrastructure.CaliburnExtensions;
using Brarozo.Shell.Infrastructure.Dialogs;
using Brarozo.Shell.Views;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// Backs the message box window (DialogView). Button chooses which buttons the view offers,
    /// and Result records how the dialog was closed.
    /// </summary>
    public class DialogViewModel : BaseWindowViewModel<DialogView>
    {
        private MessageBoxButton _button;

        public DialogViewModel()
        {
            // None until a button is pressed; closing the window otherwise gives the most negative
            // answer offered.
            Result = MessageBoxResult.None;
        }

        public MessageBoxResult Result { get; set; }

        public string MessageText { get; set; }

        public DialogIcon Icon { get; set; }

        public MessageBoxButton Button
        {
            get { return _button; }
            set
            {
                _button = value;
                // Each MessageBoxButton value maps to its flags: YesNo turns on Yes and No only,
                // OKCancel turns on OK and Cancel, and YesNoCancel turns on Yes, No and Cancel.
                IsOK = value == MessageBoxButton.OK || value == MessageBoxButton.OKCancel;
                IsYes = IsNo = value == MessageBoxButton.YesNo || value == MessageBoxButton.YesNoCancel;
                IsCancel = value == MessageBoxButton.OKCancel || value == MessageBoxButton.YesNoCancel;
            }
        }

        public bool IsOK { get; private set; }

        public bool IsYes { get; private set; }

        public bool IsNo { get; private set; }

        public bool IsCancel { get; private set; }

        public void ButtonOK()
        {
            Close(MessageBoxResult.OK);
        }

        public void ButtonYes()
        {
            Close(MessageBoxResult.Yes);
        }

        public void ButtonNo()
        {
            Close(MessageBoxResult.No);
        }

        public void ButtonCancel()
        {
            Close(MessageBoxResult.Cancel);
        }

        private void Close(MessageBoxResult result)
        {
            Result = result;
            // Result is set before closing, so OnClosed already sees it. The flag passed to
            // TryClose is true only for OK and Yes, and false for No and Cancel.
            TryClose(result != MessageBoxResult.No && result != MessageBoxResult.Cancel);
        }

        protected override void OnClosed(object sender, EventArgs e)
        {
            if (Result == MessageBoxResult.None)
            {
                // IsCancel is checked first and IsNo second. A YesNoCancel box closed by its title
                // bar therefore gives Cancel, a YesNo box gives No, and an OK box gives OK.
                Result = IsCancel ? MessageBoxResult.Cancel : IsNo ? MessageBoxResult.No : MessageBoxResult.OK;
            }
            base.OnClosed(sender, e);
        }
    }
}
