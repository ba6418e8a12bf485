/*
 * Imports kernel32 CloseHandle, which releases native handles returned by the other imports.
 */
using System;
using System.Runtime.InteropServices;

namespace Legacy.Kernel
{
	public class Handle
	{
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		public static extern bool CloseHandle(IntPtr hObject);
	}
}
