/*
 * Describes how to reach a migration endpoint (host, port, URI, system type and admin credentials)
 * and works out whether that host is this machine. Both full constructors start an asynchronous
 * DNS lookup and do not wait for it. The callback stores the answer in m_IsLocal and signals
 * m_ResultEvent. IsLocal reads that answer, blocking on the event while the lookup runs, or
 * starting and awaiting a new lookup when no answer exists. CheckForLocal, CloseEvent and the
 * callback share m_ResultEvent, guarded by lock(this) where it is closed or set.
 */
using System;
using System.Net;
using System.Runtime;
using System.Threading;

namespace ForeignMigratorCore
{
	[Serializable]
	public class ConnectionParameters
	{
		/// <summary>
		/// The type of destination adress
		/// </summary>
		public SystemType		m_SystemType;
		public string           m_URI;
		public string			m_HostName;
		public int				m_Port;
		public Guid				m_sessionKey;

		public ConnectionParameters()
			: base()
		{
		}

		public ConnectionParameters(Uri uri, SystemType sysType, string adminLogin, string adminPass)
		{
			m_HostName = uri.Host;
			m_Port = uri.Port;
			m_SystemType = sysType;
			m_AdminLogin = adminLogin;
			m_AdminPassword = adminPass;

			m_URI = uri.ToString();
			CheckForLocal (false);
		}

		public ConnectionParameters (string host, int port, SystemType sysType, string adminLogin,
			string adminPass)
		{
			m_HostName = host;
			m_Port = port;
			m_SystemType = sysType;
			m_AdminLogin = adminLogin;
			m_AdminPassword = adminPass;
			
			UriBuilder builder = new UriBuilder("http", host, port);
			m_URI = builder.Uri.ToString();
			CheckForLocal (false);
		}
		
		public bool m_useWNet = true;

		[NonSerialized]
		private ManualResetEvent m_ResultEvent = null;
		/// <summary>
		/// Boxed so that null can mean no answer yet; it stays null while a lookup is in flight.
		/// </summary>
		private object m_IsLocal = null;

		public bool IsLocal
		{
			get
			{
				if (null == m_IsLocal)
					CheckForLocal (true);
				return (bool) m_IsLocal;
			}
		}

		public bool IsInplace {
			get {
				return m_SystemType == SystemType.Inplace;
			}
		}

		private void WaitForLocalResult()
		{
			if (null != m_ResultEvent)
			{
				m_ResultEvent.WaitOne();
				CloseEvent();
			}
		}

		private void CloseEvent() {
			if (null != m_ResultEvent) {
				lock (this) {
					m_ResultEvent.Close();
					m_ResultEvent = null;
				}
			}
		}
		
		public void CheckForLocal (bool WaitResult) {
			try {
				// With a lookup pending, a waiting caller blocks until it ends, closes the event
				// and then starts a fresh lookup; a non-waiting caller returns and leaves the
				// pending lookup alone.
				if (null != m_ResultEvent)
					if (WaitResult)
						WaitForLocalResult();
					else
						return;
				if (null != m_URI && String.Empty != m_URI)
				{
					UriBuilder builder = new UriBuilder(m_URI);
					if (null != builder.Host && String.Empty != builder.Host)
					{
						m_ResultEvent = new ManualResetEvent(false);
						Dns.BeginResolve
							( builder.Host
								, new AsyncCallback (dnsResolveCallback)
								, null);
						if (WaitResult)
							WaitForLocalResult();
						return;
					}
				}
			} catch (System.Exception) {
				CloseEvent();
			}
			// Reached when there is no URI or host, or when starting the lookup threw.
			m_IsLocal = false;
		}

		private void dnsResolveCallback (IAsyncResult ar)
		{
			try {
				// Set before EndResolve so that a failed lookup still leaves a definite false.
				m_IsLocal = false;
				IPHostEntry entry = Dns.EndResolve (ar);
				m_IsLocal = IsLocalAddress(entry);
				// Signals under the same lock that CloseEvent uses, so the event is not set while
				// it is being closed and nulled.
				lock (this)
				{
					if (null != m_ResultEvent)
						m_ResultEvent.Set();
				}
			} catch (System.Exception)
			{
				lock (this)
				{
					if (null != m_ResultEvent)
						m_ResultEvent.Set();
				}
			}
		}
		public string			m_AdminLogin;
		public string			m_AdminPassword;

		public static bool IsLocalAddress (string Address) {
			try	{
				return IsLocalAddress (Dns.Resolve(Address));
			} catch	(System.Exception) {
			}
			return false;
		}

		public static bool IsLocalAddress (IPHostEntry entry)
		{
			if (null != entry && null != entry.AddressList)
			{
				// A host that resolves to the loopback address alone counts as local without a
				// further lookup.
				if (1 == entry.AddressList.Length && entry.AddressList[0].Equals (IPAddress.Loopback))
					return true;
				IPHostEntry EnvEntry = Dns.Resolve (System.Environment.MachineName);

				if (null != EnvEntry && null != EnvEntry.AddressList)
					for (int j = 0; j < entry.AddressList.Length; j++)
						for (int i = 0; i < EnvEntry.AddressList.Length; i++)
							if (entry.AddressList[j].Equals (EnvEntry.AddressList[i]))
								return true;
			}
			return false;
		}
		public enum SystemType
		{
			Undefined	= 0,
			Windows		= 1,
			Unix		= 2,
			Inplace		= 3,
			/// <summary>
			/// These aliases share values with the base members, so they compare equal and
			/// IsInplace is true for ST_LOCAL as well.
			/// </summary>
			ZalnotorWin = Windows, ZalnotorLnx = Unix,
			ST_UNKNOWN = Undefined, ST_WINDOWS = Windows, ST_LINUX_LIKE_OS = Unix, ST_LOCAL = Inplace,
		}


	}
}
