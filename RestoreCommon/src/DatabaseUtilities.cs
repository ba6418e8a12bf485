using System;
using System.Net;

namespace RestoreCommon
{
	public class DatabaseUtilities
	{
		private DatabaseUtilities()
		{
		}

		/// <summary>
		/// The name of a panel database type ("mysql", "mssql") as the logs show it.
		/// </summary>
		public static string GetFullDbTypeName(string dbType)
		{
			switch (dbType == null ? string.Empty : dbType.ToLower())
			{
				case "mysql":
					return "MySQL";
				case "mssql":
					return "Microsoft SQL Server";
				default:
					return dbType;
			}
		}

		/// <summary>
		/// True when a database server address ("host", "host\instance", "host,port" or
		/// "host:port") names this machine.
		/// </summary>
		public static bool IsLocalhostMSSQL(string host)
		{
			if (host == null || host.Trim() == string.Empty)
				return true;

			string name = host.Trim().Split('\\', ',', ':')[0].ToLower();
			if (name == "." || name == "(local)" || name == "localhost" || name == "127.0.0.1" || name == string.Empty)
				return true;
			if (name == Environment.MachineName.ToLower() || name == Dns.GetHostName().ToLower())
				return true;

			IPAddress address;
			if (!IPAddress.TryParse(name, out address))
				return false;
			if (IPAddress.IsLoopback(address))
				return true;
			foreach (IPAddress local in Dns.GetHostAddresses(Dns.GetHostName()))
			{
				if (local.Equals(address))
					return true;
			}
			return false;
		}
	}
}
