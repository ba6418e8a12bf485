using System;
using System.Runtime.InteropServices;

namespace Legacy.WinAPI
{
	/// <summary>
	/// A SECURITY_ATTRIBUTES block in unmanaged memory; Everyone() gives a descriptor with a null
	/// DACL, so every user may open the named object. Handle points to the block until Dispose.
	/// </summary>
	public class SecurityAttribute : IDisposable
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct SECURITY_ATTRIBUTES
		{
			public int nLength;
			public IntPtr lpSecurityDescriptor;
			public int bInheritHandle;
		}

		private const int SECURITY_DESCRIPTOR_MIN_LENGTH = 64;
		private const uint SECURITY_DESCRIPTOR_REVISION = 1;

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool InitializeSecurityDescriptor(IntPtr pSecurityDescriptor, uint dwRevision);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool SetSecurityDescriptorDacl(IntPtr pSecurityDescriptor, bool bDaclPresent, IntPtr pDacl, bool bDaclDefaulted);

		private IntPtr m_descriptor = IntPtr.Zero;
		private IntPtr m_handle = IntPtr.Zero;

		public IntPtr Handle
		{
			get { return m_handle; }
		}

		public static SecurityAttribute Everyone()
		{
			SecurityAttribute result = new SecurityAttribute();
			result.m_descriptor = Marshal.AllocHGlobal(SECURITY_DESCRIPTOR_MIN_LENGTH);
			if (!InitializeSecurityDescriptor(result.m_descriptor, SECURITY_DESCRIPTOR_REVISION)
				|| !SetSecurityDescriptorDacl(result.m_descriptor, true, IntPtr.Zero, false))
			{
				// The error is read before Dispose, because freeing memory may overwrite the last
				// Win32 error.
				int error = Marshal.GetLastWin32Error();
				// Only the descriptor is freed here; m_handle is still zero.
				result.Dispose();
				throw new System.ComponentModel.Win32Exception(error);
			}

			SECURITY_ATTRIBUTES attributes = new SECURITY_ATTRIBUTES();
			// This is 12 bytes in a 32-bit process and 24 in a 64-bit one, because of pointer size
			// and padding.
			attributes.nLength = Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES));
			attributes.lpSecurityDescriptor = result.m_descriptor;
			// Handles created with these attributes are not inherited by child processes.
			attributes.bInheritHandle = 0;
			result.m_handle = Marshal.AllocHGlobal(attributes.nLength);
			// fDeleteOld is false because the new block holds no earlier structure to free.
			Marshal.StructureToPtr(attributes, result.m_handle, false);
			return result;
		}

		public void Dispose()
		{
			if (m_handle != IntPtr.Zero)
			{
				// The block that points to the descriptor is freed first, and both pointers are
				// zeroed, so a second Dispose does nothing.
				Marshal.FreeHGlobal(m_handle);
				m_handle = IntPtr.Zero;
			}
			if (m_descriptor != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(m_descriptor);
				m_descriptor = IntPtr.Zero;
			}
		}
	}
}
