using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Legacy.Network
{
	/// <summary>
	/// Declarations and helpers for DnsQueryConfig and DnsQuery; records from DnsQuery must be
	/// released with DnsRecordListFree.
	/// </summary>
	public class DnsApi
	{
		/// <summary>
		/// Config value that makes DnsQueryConfig return the server list as a count followed by
		/// IPv4 addresses.
		/// </summary>
		public const int DnsConfigDnsServerList = 6;

		public const ushort DNS_TYPE_A = 0x0001; /* host address */
		public const ushort DNS_TYPE_NS = 0x0002; /* authoritative name server */
		public const ushort DNS_TYPE_MD = 0x0003; /* mail destination */
		public const ushort DNS_TYPE_MF = 0x0004; /* mail forwarder */
		public const ushort DNS_TYPE_CNAME = 0x0005; /* canonical name */
		public const ushort DNS_TYPE_SOA = 0x0006; /* start of authority zone */
		public const ushort DNS_TYPE_MB = 0x0007; /* mailbox domain name */
		public const ushort DNS_TYPE_MG = 0x0008; /* mail group member */
		public const ushort DNS_TYPE_MR = 0x0009; /* mail rename name */
		public const ushort DNS_TYPE_NULL = 0x000a; /* null resource record */
		public const ushort DNS_TYPE_WKS = 0x000b; /* well known service */
		public const ushort DNS_TYPE_PTR = 0x000c; /* domain name pointer */
		public const ushort DNS_TYPE_HINFO = 0x000d; /* host information */
		public const ushort DNS_TYPE_MINFO = 0x000e; /* mailbox information */
		public const ushort DNS_TYPE_MX = 0x000f; /* mail routing information */
		public const ushort DNS_TYPE_TEXT = 0x0010; /* text strings */
		public const ushort DNS_TYPE_RP = 0x0011; /* responsible person */
		public const ushort DNS_TYPE_AFSDB = 0x0012; /* AFS cell database */
		public const ushort DNS_TYPE_X25 = 0x0013; /* X_25 calling address */
		public const ushort DNS_TYPE_ISDN = 0x0014; /* ISDN calling address */
		public const ushort DNS_TYPE_RT = 0x0015; /* router */
		public const ushort DNS_TYPE_NSAP = 0x0016; /* NSAP address */
		public const ushort DNS_TYPE_NSAPPTR = 0x0017; /* reverse NSAP lookup (deprecated) */
		public const ushort DNS_TYPE_SIG = 0x0018; /* security signature */
		public const ushort DNS_TYPE_KEY = 0x0019; /* security key */
		public const int DNS_TYPE_PX = 0x001a; /* X.400 mail mapping */
		public const ushort DNS_TYPE_GPOS = 0x001b; /* geographical position */
		public const ushort DNS_TYPE_AAAA = 0x001c; /* IPv6 address */
		public const ushort DNS_TYPE_LOC = 0x001d; /* location */
		public const ushort DNS_TYPE_NXT = 0x001e; /* next valid name in zone */
		public const ushort DNS_TYPE_EID = 0x001f;	/* NIMROD endpoint identifier */
		public const ushort DNS_TYPE_NIMLOC = 0x0020; /* NIMROD locater */
		public const ushort DNS_TYPE_SRV = 0x0021; /* service location */
		public const ushort DNS_TYPE_ATMA = 0x0022; /* ATM address */
		public const ushort DNS_TYPE_NAPTR = 0x0023;	/* Naming Authority PoinTeR */
		public const ushort DNS_TYPE_KX = 0x0024; /* Key Exchange */
		public const ushort DNS_TYPE_CERT = 0x0025; /* Certificate */
		public const ushort DNS_TYPE_A6 = 0x0026; /* IPv6 address (experimental) */
		public const ushort DNS_TYPE_DNAME = 0x0027; /* Non - Terminal DNAME */
		public const ushort DNS_TYPE_SINK = 0x0028;
		public const ushort DNS_TYPE_OPT = 0x0029; /* EDNS OPT type */
		public const ushort DNS_TYPE_UINFO = 0x0064; /* user (finger) information */
		public const ushort DNS_TYPE_UID = 0x0065; /* user ID */
		public const ushort DNS_TYPE_GID = 0x0066; /* group ID */
		public const ushort DNS_TYPE_UNSPEC = 0x0067; /* Unspecified */
		public const ushort DNS_TYPE_ADDRS = 0x00f8; /* IPv4 or IPv6 address */
		public const ushort DNS_TYPE_TKEY = 0x00f9; /* transaction key */
		public const ushort DNS_TYPE_TSIG = 0x00fa; /* transaction signature */
		public const ushort DNS_TYPE_IXFR = 0x00fb; /* Incremental zone transfe */
		public const ushort DNS_TYPE_AXFR = 0x00fc; /* transfer zone of authority */
		public const ushort DNS_TYPE_MAILB = 0x00fd; /* transfer mailbox records */
		public const ushort DNS_TYPE_MAILA = 0x00fe; /* transfer mail agent records */
		public const ushort DNS_TYPE_ALL = 0x00ff; /* wildcard match */
		public const ushort DNS_TYPE_ANY = 0x00ff; /* DNS_TYPE_ALL  OBSOLETE */

		public const uint DNS_QUERY_STANDARD = 0x00000000;
		public const uint DNS_QUERY_ACCEPT_TRUNCATED_RESPONSE = 0x00000001;
		public const uint DNS_QUERY_USE_TCP_ONLY = 0x00000002;
		public const uint DNS_QUERY_NO_RECURSION = 0x00000004;
		public const uint DNS_QUERY_BYPASS_CACHE = 0x00000008;
		public const uint DNS_QUERY_NO_WIRE_QUERY = 0x00000010;
		public const uint DNS_QUERY_NO_LOCAL_NAME = 0x00000020;
		public const uint DNS_QUERY_NO_HOSTS_FILE = 0x00000040;
		public const uint DNS_QUERY_NO_NETBT = 0x00000080;
		public const uint DNS_QUERY_WIRE_ONLY = 0x00000100;
		public const uint DNS_QUERY_RETURN_MESSAGE = 0x00000200;
		public const uint DNS_QUERY_TREAT_AS_FQDN = 0x00001000;
		public const uint DNS_QUERY_DONT_RESET_TTL_VALUES = 0x00100000;
		public const uint DNS_QUERY_RESERVED = 0xff000000;

		public const ushort DNS_CLASS_IN = 0x0001;
		public const ushort DNS_CLASS_CS = 0x0002;
		public const ushort DNS_CLASS_CH = 0x0003;
		public const ushort DNS_CLASS_HS = 0x0004;

		[DllImport("dnsapi.dll", SetLastError = true)]
		public static extern int DnsQueryConfig(
			int Config,
			bool Flags,
			string AdapterName,
			IntPtr Reserved,
			ref IntPtr Buffer,
			ref uint BufferLength);

		[DllImport("dnsapi.dll", EntryPoint = "DnsQuery_W", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int DnsQuery(
			string Name,
			ushort DnsType,
			uint Options,
			[MarshalAs(UnmanagedType.LPArray)]
			uint[] Ip4Array,
			ref IntPtr QueryResultSet,
			IntPtr Reserved);

		[DllImport("dnsapi.dll", SetLastError = true)]
		public static extern void DnsRecordListFree(IntPtr RecordList, int FreeType);

		[DllImport("dnsapi.dll", SetLastError = true)]
		public static extern void DnsFlushResolverCache();

		/// <summary>
		/// Reads a count-prefixed list: the first 32-bit value is the count, and the addresses
		/// follow. A buffer of 2, a, b gives { a, b }.
		/// </summary>
		public static unsafe UInt32[] BufferToIntArray(IntPtr buffer)
		{
			int Count = Marshal.ReadInt32(buffer);
			UInt32[] Ptr = new UInt32[Count];

			for (int i = 0; i < Count; i++)
			{
				Ptr[i] = *(UInt32*)( 
						((int*)(void*)buffer) + (i+1)
						);
			}

			return Ptr;
		}

		public static UInt32[] IntArrayToIPV4Array(UInt32[] array)
		{
			if (array == null || array.Length == 0)
				return null;

			// Builds the same count-prefixed layout for the Ip4Array argument of DnsQuery; e.g. {
			// a, b } becomes { 2, a, b }. Null or empty input gives null.
			UInt32[] Ptr = new UInt32[array.Length+1];
			Ptr[0] = (UInt32)(array.Length);

			for (int i = 0; i < array.Length; i++)
			{
				Ptr[i+1] = array[i];
			}
			
			return Ptr;
		}

		/// <summary>
		/// Skips the first pointer-sized slot and reads Count wide-string pointers after it.
		/// </summary>
		public static unsafe string[] PtrToStringArray(IntPtr ptr, int Count)
		{
			string[] Array = new string[Count];

			for (int i=0; i<Count; i++)
			{
				Array[i] = Marshal.PtrToStringUni(((IntPtr*)(void*)ptr)[i+1]);
			}

			return Array;                
		}
	}
}
