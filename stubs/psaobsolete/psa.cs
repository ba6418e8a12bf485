// Stand-in for the target panel's "psa" object (psaobsolete library): the panel's settings, taken
// from the registry key SOFTWARE\ZALNOTOR\PSA Config\Config, and its licence limits. The stand-in
// panel has no licence key, so every max*Count limit is 1.
using System;
using System.IO;
using Microsoft.Win32;

namespace psaobsolete
{
	public class psa
	{
		public const string ConfigKey = @"SOFTWARE\ZALNOTOR\PSA Config\Config";

		private static psa m_instance = null;

		private psa()
		{
		}

		public static psa getInstance()
		{
			if (m_instance == null)
			{
				m_instance = new psa();
			}
			return m_instance;
		}

		/// <summary>
		/// A panel setting (PRODUCT_ROOT_D, HTTPD_VHOSTS_D, MYSQL_BIN_D, ...); null when not set.
		/// </summary>
		public string this[string name]
		{
			get
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ConfigKey))
				{
					return key == null ? null : key.GetValue(name) as string;
				}
			}
		}

		/// <summary>
		/// The panel relaunches nothing here: Done stays false and the caller goes on as it is.
		/// </summary>
		public int runAsAdmin(ref bool Done)
		{
			Done = false;
			return 0;
		}

		/// <summary>
		/// Whether the system has a user of this name.
		/// </summary>
		public bool userExists(string userName)
		{
			foreach (string line in File.ReadAllLines("/etc/passwd"))
			{
				if (line.StartsWith(userName + ":"))
					return true;
			}
			return false;
		}

		public int maxClientsCount		{ get { return 1; } }
		public int maxDomainsCount		{ get { return 1; } }
		public int maxWebUsersCount		{ get { return 1; } }
		public int maxMailNamesCount	{ get { return 1; } }

		public static bool isVPS		{ get { return false; } }
	}
}
