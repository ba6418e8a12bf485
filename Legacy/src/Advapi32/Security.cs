using System;
using System.Runtime.InteropServices;

namespace Legacy.Advapi32
{
	public class Security
	{
		/// <summary>
		/// LogonUser returns a token in token that the caller owns and must release with
		/// Handle.CloseHandle.
		/// </summary>
		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool LogonUser(
			string username,
			string domain,
			string password,
			int logonType,
			int logonProvider,
			ref IntPtr token);

		/// <summary>
		/// lpStartupInfo must point to a STARTUPINFO block the caller has marshalled; lpProcessInfo
		/// must point to a PROCESS_INFORMATION block the caller has allocated, which the call fills.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "CreateProcessWithLogonW", SetLastError=true, CharSet = CharSet.Unicode)]
		public static extern bool CreateProcessWithLogon(
			string username,
			string domain,
			string password,
			int dwLogonFlags,
			string lpApplicationName,
			string lpCommandLine,
			int dwCreationFlags,
			IntPtr lpEnvironment,
			string lpCurrentDirectory,
			IntPtr lpStartupInfo, // Use StartupInfo struct manually instead of out -- the doc is wrong.
			IntPtr lpProcessInfo // same as above
			);
	}

	/// <summary>
	/// Values for the dwCreationFlags argument of CreateProcessWithLogon; they are bit flags and
	/// may be combined with OR.
	/// </summary>
	public class CreationFlags
	{
		public const int CREATE_DEFAULT_ERROR_MODE = 0x04000000;
		public const int CREATE_NEW_CONSOLE = 0x00000010;
		public const int CREATE_NEW_PROCESS_GROUP = 0x00000200;
		public const int CREATE_SEPARATE_WOW_VDM = 0x00000800;
		public const int CREATE_SUSPENDED = 0x00000004;
		public const int CREATE_UNICODE_ENVIRONMENT = 0x00000400;
	}

	/// <summary>
	/// Values for dwLogonFlags of CreateProcessWithLogon.
	/// </summary>
	public class LogonFlags
	{ 
		public const int LOGON_WITH_PROFILE = 0x00000001;
		public const int LOGON_NETCREDENTIALS_ONLY = 0x00000002;
	}
	 
}
