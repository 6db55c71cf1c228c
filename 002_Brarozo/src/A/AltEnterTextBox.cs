/*
 * Text box that turns Alt+Return into a line break at the caret by splitting Text around
 * CaretIndex and joining the halves with Environment.NewLine.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace A
{
    internal class AltEnterTextBox : TextBox
    {
        public AltEnterTextBox()
        {
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Alt)
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Return))
                {
                    int index = this.CaretIndex;

                    // With the caret at position 0 nothing is inserted, but the key is still
                    // marked handled below.
                    if (index > 0)
                    {
                        var left = this.Text.Substring(0, index);
                        var right = this.Text.Substring(index, this.Text.Length - index);

                        this.Text = left + System.Environment.NewLine + right;

                        // The +2 skips the two characters of a Windows Environment.NewLine
                        // ("\r\n"), e.g. caret 5 ends up at 7.
                        this.CaretIndex = index + 2;
                    }

                    e.Handled = true;
                }
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
