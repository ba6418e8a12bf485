using System;
using ForeignMigratorCore;

namespace DbMigratorPlatform
{
	/// <summary>
	/// The database source platform: its agent lists, checks and backs up the databases of the
	/// database server the migration parameters name, through DbMigrMng and its providers.
	/// </summary>
	public class DbMigratorPlatform : IMigratorPlatform, ILocalMigratorPlatform
	{
		public string PlatformID
		{
			get { return DatabaseMigratorConfigs.DatabaseMigratorPlatformID; }
		}

		public string PlatformName
		{
			get { return "Databases"; }
		}

		public string PlatformDescription
		{
			get { return "Migration of MySQL, Microsoft SQL Server and ODBC databases"; }
		}

		/// <summary>
		/// The database server is named by the migration parameters, not found on the host, so the
		/// platform is always there.
		/// </summary>
		public bool PlatformDetected
		{
			get { return true; }
		}

		public Version AgentVersion
		{
			get { return GetType().Assembly.GetName().Version; }
		}

		public IAgent GetAgent(Guid sessionKey)
		{
			return new DbMigratorAgent();
		}
	}

	public class DbMigratorAgent : IAgent
	{
		private DatabaseMigratorParameters m_databaseMigratorParameters = null;

		public string PlatformID
		{
			get { return DatabaseMigratorConfigs.DatabaseMigratorPlatformID; }
		}

		public Version AgentVersion
		{
			get { return GetType().Assembly.GetName().Version; }
		}

		public AgentStatus Status
		{
			get { return AgentStatus.Success; }
		}

		public bool Initialize(MigrationParameters param)
		{
			DbMigrMng.DbLogger.Debug("DbMigratorAgent::Initialize");
			m_databaseMigratorParameters = DatabaseMigratorParameters.GetDatabaseMigratorParameters(param);
			return true;
		}

		/// <summary>
		/// The ';' list of the databases the provider sees; when the manager asks for the
		/// connection check, the backup connection is checked instead (its errors go back to the
		/// manager) and the list is empty.
		/// </summary>
		public string GetQuickInfoXml()
		{
			DbMigrMng.DbLogger.Debug("DbMigratorAgent::GetQuickInfoXml");
			DbMigrMng.DbMigrMng mng = new DbMigrMng.DbMigrMng();
			if (m_databaseMigratorParameters.CheckDatabaseConnection)
			{
				mng.CheckBackupConnection(m_databaseMigratorParameters);
				return String.Empty;
			}
			mng.LoadParemeters(m_databaseMigratorParameters);
			return DbMigrMng.DbMigrMng.DatabasesToString(mng.GetDatabases());
		}

		public string GetIPAddressesXml(string selectedAccounts)
		{
			return String.Empty;
		}

		public DumpDescription InitializeDump(DumpDescription dumpDesc)
		{
			dumpDesc.m_FormatID = "{0F34DC20-1EB5-454d-8A99-F70392C240D1}";
			dumpDesc.m_FormatVersion = new Version(1, 0);
			return dumpDesc;
		}

		/// <summary>
		/// Backs up the selected databases (a ';' list) into the dump with the backup connection.
		/// </summary>
		public DumpDescription PrepareDump(DumpDescription dumpDesc, string selectedAccounts)
		{
			DbMigrMng.DbLogger.Debug("DbMigratorAgent::PrepareDump", selectedAccounts);
			DatabaseMigratorParameters dbParams = DatabaseMigratorParameters.GetDatabaseMigratorParameters(dumpDesc);
			dbParams.PrepareForBackup(dumpDesc);
			DbMigrMng.DbMigrMng mng = new DbMigrMng.DbMigrMng();
			mng.LoadParemeters(dbParams);
			mng.BackupDatabases(dumpDesc, selectedAccounts);
			return dumpDesc;
		}
	}
}
