using System;
using System.Runtime.InteropServices;

namespace Mivomex.Trip.TripSystem.Install
{
	/// <summary>
	/// Broadcasts Windows notifications to all top-level windows.
	/// </summary>
	internal class Win32Notifications
	{
		private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);
		private const uint WM_SETTINGCHANGE = 0x001A;
		private const uint SMTO_ABORTIFHUNG = 0x0002;

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg, UIntPtr wParam, string lParam,
			uint fuFlags, uint uTimeout, out UIntPtr lpdwResult);

		/// <summary>
		/// Tells running programs that the environment changed, so they reload it.
		/// </summary>
		public static void EnvironmentChanged()
		{
			UIntPtr result;
			SendMessageTimeout(HWND_BROADCAST, WM_SETTINGCHANGE, UIntPtr.Zero, "Environment",
				SMTO_ABORTIFHUNG, 5000, out result);
		}
	}
}
