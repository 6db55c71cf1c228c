using System;
using System.Runtime.InteropServices;

namespace A
{
	#pragma warning disable 1591

	// Summary:
	//     This class is responsible for registering and unregistering the hotkeys with
	//     the operating system.
	internal class HotKeyHost
	{
		#region Fields (1)

		/// <summary>
		/// 786 is 0x0312, the WM_HOTKEY message Windows posts to the window given to RegisterHotKey
		/// when its key combination is pressed; wParam carries the id used at registration. The
		/// ModifierKeys parameter type works because its Alt, Control, Shift and Windows values
		/// equal the Win32 modifier flags.
		/// </summary>
		public const int WmHotKey = 786;

		#endregion Fields

		#region Methods (2)

		// Summary:
		//     Registers a system-wide hot-key.
		//
		// Parameters:
		//   hwnd:
		//     Parameter hwnd is a handle to the window that will receive WM_HOTKEY messages.
		//
		//   id:
		//     Parameter id is the identifier of the hot-key.
		//
		//   fsModifiers:
		//     Parameter fsModifiers is keys that must be pressed in combination with the key
		//     specified by Parameter vk to generate the WM_HOTKEY message.
		//
		//   vk:
		//     Parameter vk is a virtual-key code.
		//
		// Returns:
		//     If the function succeeds, the return value is nonzero. If the function fails,
		//     the return value is a zero.
		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool RegisterHotKey(
			IntPtr hwnd, 
			int id, 
			System.Windows.Input.ModifierKeys fsModifiers, 
			System.Windows.Forms.Keys vk);

		// Summary:
		//     Frees a hot-key previously registered by the calling thread.
		//
		// Parameters:
		//   hwnd:
		//     Parameter hwnd is a handle to the window associated with the hot-key to be freed.
		//     This parameter should be null if the hot-key is not associated with a window.
		//
		//   id:
		//     Parameter id is the identifier of the hot-key to be freed.
		//
		// Returns:
		//     Returns a nonzero value if the function succeeds. If the function fails, the return
		//     value is zero.
		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool UnregisterHotKey(IntPtr hwnd, int id);

		#endregion Methods
    }
}
