/*
 * Imports kernel32 CreateEvent, which returns a raw event handle, or zero on failure.
 */
using System;
using System.Runtime.InteropServices;

namespace Legacy.Kernel 
{
	public class Event
	{
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		public static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);
	}
}
