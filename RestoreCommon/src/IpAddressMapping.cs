using System;
using System.Collections.Specialized;
using System.Xml;

namespace RestoreCommon
{
	/// <summary>
	/// The IP map of a migration (--set-ip-map): &lt;map&gt;&lt;...&gt;&lt;ip&gt;&lt;source&gt;S&lt;/source&gt;&lt;destination&gt;D&lt;/destination&gt;&lt;/ip&gt;...
	/// where S is a source IP address or a domain name and D the panel IP address it goes to.
	/// </summary>
	public class IpAddressMapping
	{
		private IpAddressMapping()
		{
		}

		/// <summary>
		/// Adds the source -> destination pairs of the map to pairs; a null or empty map adds none.
		/// </summary>
		public static void PrepareIpAddressesPairs(StringDictionary pairs, string ipMapXml)
		{
			if (pairs == null)
				throw new ArgumentNullException("pairs");
			if (ipMapXml == null || ipMapXml == string.Empty)
				return;

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(ipMapXml);
			foreach (XmlElement ip in doc.SelectNodes("map/*/ip"))
			{
				XmlElement source = ip["source"];
				XmlElement destination = ip["destination"];
				if (source != null && destination != null && source.InnerText != string.Empty && destination.InnerText != string.Empty)
					pairs[source.InnerText.Trim()] = destination.InnerText.Trim();
			}
		}

		/// <summary>
		/// Replaces ip by its destination and returns true when the map holds it.
		/// </summary>
		public static bool MapIpAddress(StringDictionary pairs, ref string ip)
		{
			if (pairs == null || ip == null || !pairs.ContainsKey(ip))
				return false;

			ip = pairs[ip];
			return true;
		}
	}
}
