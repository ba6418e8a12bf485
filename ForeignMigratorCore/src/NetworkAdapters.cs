/*
 * Builds WMI queries over Win32_NetworkAdapter, wraps each returned object in a NetworkAdapter and
 * keeps them in an ArrayList for counting, indexing and enumeration. The constructor chain narrows
 * the query with flags and an optional raw condition; only the parameterless form filters on
 * NetConnectionStatus = 2. The static properties and lookups each build a fresh collection, so
 * every call queries WMI again. They then walk the adapters and their configurations to gather
 * addresses, DNS servers, MAC addresses, names or Index-to-name pairs. IPAddressStringList alone
 * bypasses WMI on Unix.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Management;
namespace ForeignMigratorCore
{
	public class NetworkAdapters : IEnumerable
	{
		public NetworkAdapters() : this(false, false, true)
		{
		}

		/// <summary>
		/// Chains to the two-flag form with MACAddressIsNotNull false, which in turn passes
		/// Connected false.
		/// </summary>
		public NetworkAdapters(bool InterfaceIndexIsNotNull) : 
                this(InterfaceIndexIsNotNull, false) {}

        public NetworkAdapters(bool InterfaceIndexIsNotNull, bool MACAddressIsNotNull)
            : this(InterfaceIndexIsNotNull, MACAddressIsNotNull, false) { }

        public NetworkAdapters(bool InterfaceIndexIsNotNull, 
            bool MACAddressIsNotNull, bool Connected) : 
            this(InterfaceIndexIsNotNull, MACAddressIsNotNull, Connected, "") {}

        public NetworkAdapters(string addQuery) :
            this(false, false, false, addQuery) { }

        /// <summary>
        /// Filled once by the constructor and not changed afterwards by this class; the indexers
        /// cast its items back to NetworkAdapter.
        /// </summary>
        protected ArrayList adapters = new ArrayList();
		public NetworkAdapters(bool InterfaceIndexIsNotNull, 
            bool MACAddressIsNotNull, bool Connected, string addQuery)
		{
            // Every query keeps only adapters with a non-null Index and NetConnectionStatus and
            // drops those whose ServiceName is 'PSched'; the optional filters below are joined to
            // it with AND.
            StringBuilder query = new StringBuilder(
                "SELECT * FROM Win32_NetworkAdapter " + 
                "WHERE (Index IS NOT NULL) AND (NetConnectionStatus IS NOT NULL) AND (" +
                "(ServiceName IS NULL) OR ServiceName != 'PSched'" + 
                ")");

            if (InterfaceIndexIsNotNull)
                query.Append(" AND (InterfaceIndex IS NOT NULL)");
            if (MACAddressIsNotNull)
                query.Append(" AND (MACAddress IS NOT NULL)");
            if (Connected)
                query.Append(" AND (NetConnectionStatus = 2)");

            // The extra condition is inserted as raw WQL inside its own parentheses, so values
            // placed in it must already be escaped, as SettingID2Adapter does. An empty string
            // adds nothing, and a null one throws at the Length check.
            if (0 < addQuery.Length)
            {
                query.Append(" AND (");
                query.Append(addQuery);
                query.Append(")");
            }

            ManagementObjectSearcher mos = new ManagementObjectSearcher(query.ToString());
            // Get runs the query, and the adapters are stored in the order WMI returns them.
            ManagementObjectCollection moc = mos.Get();
            foreach(ManagementObject mo in moc)
            {
                adapters.Add(new NetworkAdapter(mo));
            }
        }

        public int Count
        {
            get { return adapters.Count; }
        }
        public NetworkAdapter this[int index]
        {
            get { return (NetworkAdapter)adapters[index]; }
        }
        public NetworkAdapter this[string name]
        {
            get 
            {
                // Both sides are upper-cased, so matching ignores case; the first adapter whose
                // PublicName matches wins, and null means no match.
                string uname = name.ToUpper();
                for (int i = 0 ; i < this.Count ; ++i)
                {
                    NetworkAdapter na = (NetworkAdapter)adapters[i];
                    if (na.PublicName.ToUpper() == uname)
                        return na;
                }
                return null; 
            }
        }

        public IEnumerator GetEnumerator()
        {
            return adapters.GetEnumerator();
        }

        public void DeleteIPAddress(string addr)
        {
            // Only the first adapter whose configuration holds the address is changed and the loop
            // stops there; an address found on no adapter leaves everything as it was.
            foreach (NetworkAdapter na in this)
            {
                NetworkAdapterConfiguration cfg = na.Configure();
                if (cfg.ContainsIPAddress(addr))
                {
                    cfg.DeleteIPAddress(addr, false);
                    break;
                }
            }
        }

        public static IPAddress [] IPAddressList
        {
            get
            {
                ArrayList ar = new ArrayList();
                // The parameterless constructor limits the search to adapters with
                // NetConnectionStatus 2, and adapters without a configuration are skipped.
                NetworkAdapters nas = new NetworkAdapters();

                foreach (NetworkAdapter na in nas)
                {
                    NetworkAdapterConfiguration cfg = na.Configure();
                    if (null != cfg)
                    {
                        foreach (string ip in cfg.IPAddress)
                        {
                            // The all-zero address is left out; any other string must parse, as
                            // IPAddress.Parse throws on malformed text.
                            if (ip != "0.0.0.0")
                                ar.Add(IPAddress.Parse(ip));
                        }
                    }
                }


                return (IPAddress[])ar.ToArray(typeof(IPAddress));
            }
        }

        public static string [] IPAddressStringList
        {
            get
            {
                ArrayList ar = new ArrayList();
                // No WMI off Windows: the addresses of the interfaces that are up, loopback aside.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    foreach (System.Net.NetworkInformation.NetworkInterface ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                        if (ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && ni.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                            foreach (System.Net.NetworkInformation.UnicastIPAddressInformation address in ni.GetIPProperties().UnicastAddresses)
                                ar.Add(address.Address.ToString());
                    // Returning here keeps the WMI query below from running on Unix. This branch
                    // keeps every unicast address, IPv6 included, and does not filter 0.0.0.0.
                    return (string [])ar.ToArray(typeof(string));
                }
                NetworkAdapters nas = new NetworkAdapters();

                foreach (NetworkAdapter na in nas)
                {
                    NetworkAdapterConfiguration cfg = na.Configure();
                    if (null != cfg)
                    {
                        foreach (string ip in cfg.IPAddress)
                        {
                            if (ip != "0.0.0.0")
                                ar.Add(ip);
                        }
                    }
                }


                return (string [])ar.ToArray(typeof(string));
            }
        }

        public static IPAddress [] DNSList
        {
            get
            {
                ArrayList ar = new ArrayList();
                NetworkAdapters nas = new NetworkAdapters();

                foreach (NetworkAdapter na in nas)
                {
                    NetworkAdapterConfiguration cfg = na.Configure();
                    // Either the configuration or its DNSServerSearchOrder may be null, and either
                    // one skips the adapter; a server listed by several adapters appears once per
                    // adapter.
                    if (null != cfg && null != cfg.DNSServerSearchOrder)
                    {
                        foreach (string ip in cfg.DNSServerSearchOrder)
                        {
                            if (ip != "0.0.0.0")
                                ar.Add(IPAddress.Parse(ip));
                        }
                    }
                }


                return (IPAddress[])ar.ToArray(typeof(IPAddress));
            }
        }

        public static string [] DNSStrList
        {
            get
            {
                ArrayList ar = new ArrayList();
                NetworkAdapters nas = new NetworkAdapters();

                foreach (NetworkAdapter na in nas)
                {
                    NetworkAdapterConfiguration cfg = na.Configure();
                    if (null != cfg && null != cfg.DNSServerSearchOrder)
                    {
                        foreach (string ip in cfg.DNSServerSearchOrder)
                        {
                            if (ip != "0.0.0.0")
                                ar.Add(ip);
                        }
                    }
                }


                return (string [])ar.ToArray(typeof(string));
            }
        }

        public static string [] MacAddressList
        {
            get
            {
                ArrayList ar = new ArrayList();
                // Requires a MAC address but not a connection, so disconnected adapters are listed
                // too.
                NetworkAdapters nas = new NetworkAdapters(false, true);

                foreach (NetworkAdapter na in nas)
                {
                    ar.Add(na.MACAddress);
                }


                return (string[])ar.ToArray(typeof(string));
            }
        }

        public static string [] InterfaceList
        {
            get
            {
                ArrayList ar = new ArrayList();
                // All three flags are false, so the list covers every adapter that passes the base
                // filters, connected or not.
                NetworkAdapters nas = new NetworkAdapters(false, false, false);

                foreach (NetworkAdapter na in nas)
                {
                    ar.Add(na.PublicName);
                }


                return (string[])ar.ToArray(typeof(string));
            }
        }

        public static string Name2Setting(string name)
        {
            NetworkAdapters nas = new NetworkAdapters(false, false, false);
            foreach (NetworkAdapter na in nas)
            {
                // The name comparison ignores case; the result is the adapter's Index as text, or
                // null when no adapter has that name.
                if (0 == String.Compare(name, na.PublicName, true))
                {
                    return na.Index.ToString();
                }
            }

            return null;
        }

        public static string Setting2Name(string settId)
        {
            NetworkAdapters nas = new NetworkAdapters(false, false, false);
            foreach (NetworkAdapter na in nas)
            {
                // Compares the given text with the Index rendered as a string, so '7' matches
                // Index 7 while '07' does not.
                if (0 == String.Compare(settId, na.Index.ToString(), true))
                {
                    return na.PublicName;
                }
            }

            return null;
        }

        public static NetworkAdapter SettingID2Adapter(string settId)
        {
            return SettingID2Adapter(settId, true);
        }

        public static NetworkAdapter SettingID2Adapter(string settId, 
            bool InterfaceIndexIsNotNull)
        {
            // The Index value goes into the WQL text, so it is escaped first; the first matching
            // adapter is returned, or null if none matches.
            NetworkAdapters nas = new NetworkAdapters(InterfaceIndexIsNotNull, false, false, "Index = '" + escapeWql(settId) + "'");

            foreach (NetworkAdapter na in nas)
            {
                return na;
            }
            return null;
        }

        private static string escapeWql(string value)
        {
            if (null == value)
                return value;

            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again: a'b becomes a\'b and a\b becomes a\\b. Null passes
            // through unchanged.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        public static DictionaryEntry [] Settings
        {
            get
            {
                ArrayList ar = new ArrayList();
                NetworkAdapters nas = new NetworkAdapters();

                foreach (NetworkAdapter na in nas)
                {
                    // Each entry maps the adapter's Index, as text, to its PublicName, taken from
                    // the parameterless query.
                    ar.Add(new DictionaryEntry(na.Index.ToString(), 
                        na.PublicName));
                }


                return (DictionaryEntry [])ar.ToArray(typeof(DictionaryEntry));
            }
        }
    }
}
