namespace A
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Brarozo.Shell.ViewModels;

    /// <summary>
    /// The box a hot key is typed into: the key pressed with its modifiers becomes the bound
    /// HotKey's keys, and the box shows them.
    /// </summary>
    internal class HotKeyTextBox : TextBox
    {
        public static readonly DependencyProperty HotKeyProperty = DependencyProperty.Register(
            "HotKey", typeof(HotKeyViewModel), typeof(HotKeyTextBox), new PropertyMetadata(null, (d, e) => ((HotKeyTextBox)d).ShowKeys()));

        public HotKeyTextBox()
        {
            IsReadOnly = true;
            IsReadOnlyCaretVisible = false;
        }

        public HotKeyViewModel HotKey
        {
            get { return (HotKeyViewModel)GetValue(HotKeyProperty); }
            set { SetValue(HotKeyProperty, value); }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            e.Handled = true;
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            // A modifier alone is not a hot key yet: wait for the key that goes with it.
            if (HotKey == null || key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftAlt || key == Key.RightAlt
                || key == Key.LeftShift || key == Key.RightShift || key == Key.LWin || key == Key.RWin)
            {
                return;
            }

            HotKey.ModifierKeys = Keyboard.Modifiers;
            HotKey.Key = (System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(key);
            ShowKeys();
        }

        private void ShowKeys()
        {
            Text = HotKey == null ? string.Empty : HotKey.ToString();
        }
    }
}
