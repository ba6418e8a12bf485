/*
 * Declares ANSI imports from mpr for adding and cancelling network connections. It also defines
 * the error codes, resource scope, connection flags and resource types used as their arguments and
 * results.
 */
using System.Runtime.InteropServices;

namespace Legacy.Mpr
{
	public class Network
	{
		public const int RESOURCE_GLOBALNET = 0x00000002;
		/// <summary>
		/// Returned when the same server is already connected under different credentials.
		/// </summary>
		public const int ERROR_SESSION_CREDENTIAL_CONFLICT = 1219;
		public const int NO_ERROR = 0;
		public const int FALSE = 0;

		[DllImport("Mpr", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling=true)]
		public static extern uint WNetAddConnection2A(ref NETRESOURCE lpNetResource, string lpPassword, string lpUserName, int dwFlags);
		
		/// <summary>
		/// fForce is declared as an int, so pass 0 or a nonzero value rather than a bool.
		/// </summary>
		[DllImport("Mpr", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling=true)]
		public static extern uint WNetCancelConnection2A(string lpName, uint dwFlags, int fForce);
	}

	public class ConnectionType
	{
		public const int CONNECT_INTERACTIVE = 0x00000008;
		public const int CONNECT_PROMPT = 0x00000010;
		public const int CONNECT_REDIRECT = 0x00000080;
		public const int CONNECT_UPDATE_PROFILE = 0x00000001;
		public const int CONNECT_COMMANDLINE = 0x00000800;
		public const int CONNECT_CMD_SAVECRED = 0x00001000;
	}

	public class ResourceType
	{
		public const int RESOURCETYPE_ANY = 0x00000000;
		public const int RESOURCETYPE_DISK = 0x00000001;
		public const int RESOURCETYPE_PRINT = 0x00000002;
	}
}
