/*
 * Works as a pair of calls. HideBehindModal shrinks a window to zero size with no chrome.
 * ShowAfterHideBehindModal later restores a given size and style, then centers the window over its
 * owner, or over the virtual screen when it has no owner.
 */
using System.Windows;

namespace solreVan.Core.Utilities
{
  public static class WindowHelper
  {
    public static void HideBehindModal(Window window)
    {
      window.WindowStyle = WindowStyle.None;
      // Manual sizing is set first so that the zero Height and Width are kept rather than
      // recomputed from the content.
      window.SizeToContent = SizeToContent.Manual;
      window.Height = 0;
      window.Width = 0;
    }

    public static void ShowAfterHideBehindModal(Window window, Size size,
      WindowStyle windowStyle, SizeToContent SizeToContent = SizeToContent.Manual)
    {
      window.SizeToContent = SizeToContent;
      window.Height = size.Height;
      window.Width = size.Width;
      window.WindowStyle = windowStyle;
      if (window.Owner == null)
      {
        double w = SystemParameters.VirtualScreenWidth;
        double h = SystemParameters.VirtualScreenHeight;
        window.Left = w / 2 - window.Width / 2;
        window.Top = h / 2 - window.Height / 2;
      }
      else
      {
        Window owner = window.Owner;
        window.Left = owner.Left + owner.ActualWidth / 2 - window.Width / 2;
        window.Top = owner.Top + owner.ActualHeight / 2 - window.Height / 2;
      }
    }
  }
}
