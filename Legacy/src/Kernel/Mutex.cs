/*
 * Imports kernel32 calls that create a mutex or open an existing named one. Each returns a raw
 * handle, which is released with CloseHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace Legacy.Kernel
{
	public class Mutex
	{
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		public static extern IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		public static extern IntPtr OpenMutex(uint dwDesiredAccess, bool bInheritHandle, string lpName);
	}
}
