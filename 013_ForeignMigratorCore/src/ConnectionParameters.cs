/*
 * Holds the address, port, platform type and admin credentials of a migration server, and works
 * out in the background whether that server is this machine. Both full constructors build the URI
 * and call CheckForLocal(false), which starts an asynchronous DNS lookup and returns at once.
 * dnsResolveCallback stores the answer in m_IsLocal and signals m_ResultEvent. IsLocal blocks on
 * that event only when no answer is stored yet. The lock on the instance keeps the callback from
 * signalling the event while CloseEvent is disposing it.
 */
using System;
using System.Net;
using System.Threading;
using ForeignMigratorCore.Logger;

namespace ForeignMigratorCore
{
	#region ConnectionParameters
	// Параметры подключения к серверу 
    [Serializable]
	public class ConnectionParameters
	{
		public enum SystemType
        {
            Undefined = 0,
            Windows = 1,
            Unix = 2,
            Inplace = 3
        }
        public SystemType m_SystemType;
        public string     m_URI;
        public string     m_HostName;
        public int        m_Port;
        public Guid       m_sessionKey;
        public string     m_AdminLogin;
        public string     m_AdminPassword;
        public bool       m_useWNet = true;

        /// <summary>
        /// Boxed bool, where null means no answer yet; IsLocal treats null as the cue to run a
        /// blocking check.
        /// </summary>
        private object m_IsLocal = null;
        /// <summary>
        /// Non-null only while a lookup is pending, and always null after deserialization, so a
        /// deserialized instance starts a fresh lookup if m_IsLocal is null.
        /// </summary>
        [NonSerialized]
        private ManualResetEvent m_ResultEvent = null;

        public ConnectionParameters(Uri uri, SystemType sysType, string adminLogin, string adminPass)
		{
            m_HostName    = uri.Host;
            m_Port        = uri.Port;
            m_SystemType  = sysType;
            m_AdminLogin  = adminLogin;
            m_AdminPassword = adminPass;
            m_URI         = uri.ToString();
            // Passing false starts the lookup without waiting, so construction never blocks on
            // DNS.
            CheckForLocal(false);
        }
        public ConnectionParameters(string host, int port, SystemType sysType, string adminLogin, string adminPass)
        {
            m_HostName      = host;
            m_Port          = port;
            m_SystemType    = sysType;
            m_AdminLogin    = adminLogin;
            m_AdminPassword = adminPass;
            UriBuilder ub = new UriBuilder(Uri.UriSchemeHttp, host, port);
            m_URI = ub.Uri.ToString();
            CheckForLocal(false);
        }
        /// <summary>
        /// Starts no lookup, so the first IsLocal read does it and waits; with m_URI still null
        /// that yields false.
        /// </summary>
        public ConnectionParameters()
        {}

        public bool IsLocal
        {
            get
            {
                if(m_IsLocal == null)
                    CheckForLocal(true);
                return (bool)m_IsLocal;
            }
        }

        public bool IsInplace
        {
            get
            {
                return (m_SystemType == SystemType.Inplace);
            }
        }
        
        private void WaitForLocalResult()
        {
            if (m_ResultEvent != null)
            {
                m_ResultEvent.WaitOne();
                CloseEvent();
            }
        }
        private void CloseEvent()
        {
            if (m_ResultEvent != null)
                lock (this)
                {
                    m_ResultEvent.Close();
                    m_ResultEvent = null;
                    
                }
        }

        public  void CheckForLocal(bool WaitResult)
        {
            try{ 
            if(m_ResultEvent != null)
                {
                    if (WaitResult)
                        WaitForLocalResult();
                    else
                        return;
                }
            // A null or empty URI, or one with no host, skips the lookup and falls through to
            // m_IsLocal = false.
            if (null != m_URI && m_URI != "")
            {               
                UriBuilder ub = new UriBuilder(m_URI);
                if(null != ub.Host && ub.Host != "")
                {
                    m_ResultEvent = new ManualResetEvent(false);
                    // No state object is passed, so the callback works only through this
                    // instance's fields.
                    Dns.BeginResolve(ub.Host, new AsyncCallback(dnsResolveCallback), null);
                    if (WaitResult)
                        WaitForLocalResult();
                    // Returning here leaves m_IsLocal unset when not waiting; the callback fills
                    // it later.
                    return;
                }
            }
            }catch(Exception e)
            {
                Logger.Logger.Debug("ConnectionParameters::CheckForLocal", e.Message);
                // Any failure closes a half-created event and falls through to the false result
                // below.
                CloseEvent();
            }
            m_IsLocal = false; 
        }

        private void dnsResolveCallback(IAsyncResult ar)
        {
            try
            {
                // Set before EndResolve so that a throwing lookup still leaves a definite false
                // rather than null.
                m_IsLocal = false;
                // Получение результата разрешения IP-адреса
                IPHostEntry hostEntry = Dns.EndResolve(ar);
                m_IsLocal = IsLocalAddress(hostEntry);
                lock (this)
                {
                    // The null check under the lock covers an event that CloseEvent has already
                    // disposed.
                    if (m_ResultEvent != null)
                        m_ResultEvent.Set();
                }
            }
            catch (Exception e)
            {
                Logger.Logger.Debug("ConnectionParameters::dnsResolveCallback", e.Message);
                lock (this)
                {
                    if (m_ResultEvent != null)
                        m_ResultEvent.Set();
                }
            }
        }

        public static bool IsLocalAddress(string Address)
        {
            // Resolves synchronously, unlike CheckForLocal.
            return IsLocalAddress(Dns.Resolve(Address));
        }

        public static bool IsLocalAddress(IPHostEntry entry)
        {
            if (null != entry && null != entry.AddressList)
            {
                if(entry.AddressList.Length == 1 && entry.AddressList[0].Equals(IPAddress.Loopback))
                    return true;
                // Otherwise, the host is local if any of its addresses equals any address of this
                // machine's own name.
                IPHostEntry hostEntry = Dns.Resolve(Environment.MachineName);
                if (null != hostEntry && null != hostEntry.AddressList)
                {
                    for (int a1 = 0; a1 < entry.AddressList.Length; a1++)
                        for (int a2 = 0; a2 < hostEntry.AddressList.Length; a2++)
                            if (entry.AddressList[a1].Equals(hostEntry.AddressList[a2]))
                                return true;
                }
            }
            return false;
        }
    }
	#endregion
	
}
