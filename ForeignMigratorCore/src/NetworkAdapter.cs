using System;
using System.Management;

namespace ForeignMigratorCore
{
	/// <summary>
	/// A Win32_NetworkAdapter row, as listed by <see cref="NetworkAdapters"/>.
	/// </summary>
	public class NetworkAdapter
	{
		private readonly ManagementObject m_adapter;

		public NetworkAdapter(ManagementObject adapter)
		{
			m_adapter = adapter;
		}

		public string PublicName
		{
			get { return (string)m_adapter["NetConnectionID"] ?? (string)m_adapter["Name"]; }
		}

		public string MACAddress
		{
			get { return (string)m_adapter["MACAddress"]; }
		}

		public uint Index
		{
			get { return Convert.ToUInt32(m_adapter["Index"]); }
		}

		/// <summary>
		/// The adapter's Win32_NetworkAdapterConfiguration, or null when it has none.
		/// </summary>
		public NetworkAdapterConfiguration Configure()
		{
			foreach (ManagementObject configuration in m_adapter.GetRelated("Win32_NetworkAdapterConfiguration"))
				return new NetworkAdapterConfiguration(configuration);
			return null;
		}
	}

	/// <summary>
	/// A Win32_NetworkAdapterConfiguration row: the adapter's addresses and DNS servers.
	/// </summary>
	public class NetworkAdapterConfiguration
	{
		private readonly ManagementObject m_configuration;

		public NetworkAdapterConfiguration(ManagementObject configuration)
		{
			m_configuration = configuration;
		}

		public string[] IPAddress
		{
			get { return (string[])m_configuration["IPAddress"] ?? new string[0]; }
		}

		public string[] DNSServerSearchOrder
		{
			get { return (string[])m_configuration["DNSServerSearchOrder"]; }
		}

		public bool ContainsIPAddress(string address)
		{
			return Array.IndexOf(IPAddress, address) >= 0;
		}

		/// <summary>
		/// Removes the address from the adapter through EnableStatic, keeping the others with
		/// their masks; with <paramref name="dhcpIfEmpty"/> an adapter left without addresses
		/// goes back to DHCP.
		/// </summary>
		public void DeleteIPAddress(string address, bool dhcpIfEmpty)
		{
			string[] addresses = IPAddress;
			string[] masks = (string[])m_configuration["IPSubnet"];
			int index = Array.IndexOf(addresses, address);
			if (index < 0)
				return;
			string[] keptAddresses = new string[addresses.Length - 1];
			string[] keptMasks = new string[addresses.Length - 1];
			for (int i = 0, j = 0; i < addresses.Length; i++)
			{
				if (i == index)
					continue;
				keptAddresses[j] = addresses[i];
				keptMasks[j++] = masks[i];
			}
			if (keptAddresses.Length == 0 && dhcpIfEmpty)
			{
				m_configuration.InvokeMethod("EnableDHCP", null);
				return;
			}
			ManagementBaseObject parameters = m_configuration.GetMethodParameters("EnableStatic");
			parameters["IPAddress"] = keptAddresses;
			parameters["SubnetMask"] = keptMasks;
			m_configuration.InvokeMethod("EnableStatic", parameters, null);
		}
	}
}
