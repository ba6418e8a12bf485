using System;

namespace ForeignMigratorCore.ZalnotorData
{
	/// <summary>
	/// A database server registered in the panel, as <see cref="IUserDatabases.GetDbServersList"/>
	/// lists it.
	/// </summary>
	[Serializable]
	public class ZalnotorDBServerInfo
	{
		public string Id;
		public string Host;
		public string Port;
		public string Type;
		public string User;
		public string Password;
		public bool IsDefualt;

		public bool HasPort
		{
			get { return Port != null && Port.Length > 0 && Port != "0"; }
		}

		/// <summary>
		/// The panel's server of that type at that address and port (any port when none is
		/// given), or null.
		/// </summary>
		public static ZalnotorDBServerInfo FindZalnotorDBServerInfo(ZalnotorDBServerType type, string address, string port)
		{
			IUserDatabases userDatabases = MigratorZalnotorDataManager.GetZalnotorObjectFactory().UserDatabases;
			foreach (ZalnotorDBServerInfo server in userDatabases.GetDbServersList(type))
			{
				if (string.Compare(server.Host, address, true) != 0)
					continue;
				if (port == null || port.Length == 0 || !server.HasPort || server.Port == port)
					return server;
			}
			return null;
		}
	}
}
