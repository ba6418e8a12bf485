using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;

using ForeignMigratorCore;
using ForeignMigratorCore.ZalnotorData;
using MigrModels76;
using RestoreCommon;

namespace Restore76Exp
{
	public class RestoreStructure
	{
		protected Domain m_currDomain = null;
		protected SubDomain m_currSubDomain = null;
		protected MailBox m_currMailBox = null;
		protected ZalnotorDBServerInfo m_currentDBServer = null;

		private readonly string m_clientLogin;
		private readonly string m_backupDirectory;
		private readonly MigrationEngine m_engine;
		private readonly IDatabaseMappingManager m_databaseMappingManager;
		private string m_transformMappingFilename = null;
		private StringDictionary m_ipAddressesPairs = new StringDictionary();
		private StringCollection m_domainsMigrated = new StringCollection();

		public RestoreStructure(string clientLogin, string backupDirectory, MigrationEngine migrationEngine, IDatabaseMappingManager databaseMappingManager)
		{
			m_clientLogin = clientLogin;
			m_backupDirectory = backupDirectory;
			m_engine = migrationEngine;
			m_databaseMappingManager = databaseMappingManager;
		}

		public string TransformMappingFilename
		{
			get { return m_transformMappingFilename; }
			set { m_transformMappingFilename = value; }
		}

		public StringCollection DomainsMigrated
		{
			get { return m_domainsMigrated; }
		}

		public void PrepareIpAddressesPairs(string ipMapXml)
		{
			IpAddressMapping.PrepareIpAddressesPairs(m_ipAddressesPairs, ipMapXml);
		}

		public void Do(AdminRestoringFlags adminRestoringFlags, string structureFile)
		{
		}

		protected virtual psabackup.hosting getPsaBackupHosting(Hosting hosting)
		{
			return MigrModel76toPsaBackup.Hosting(hosting);
		}

		protected virtual psabackup.subdomain getPsaBackupSubdomain(SubDomain subdomain)
		{
			return MigrModel76toPsaBackup.SubDomain(subdomain);
		}

		protected virtual psabackup.domain_alias getPsaBackupDomainAlias(DomainAlias domainAlias)
		{
			return MigrModel76toPsaBackup.DomainAlias(domainAlias);
		}

		protected virtual psabackup.data_base getPsaBackupDatabase(DataBase dataBase)
		{
			return MigrModel76toPsaBackup.DataBase(dataBase);
		}

		protected virtual bool isComplexSubdomainNameSupport()
		{
			return false;
		}

		protected virtual bool beginAddMailBox()
		{
			return true;
		}

		protected virtual int maxMSSQLDatabaseName
		{
			get { return 32; }
		}

		protected virtual int maxMSSQLDatabaseUserName
		{
			get { return 32; }
		}

		protected virtual int maxMySQLDatabaseName
		{
			get { return 32; }
		}

		protected virtual void setDBServerInfo()
		{
		}

		protected virtual bool processCFDSN(object obj, ReadStage stage)
		{
			return true;
		}

		protected virtual bool processCFDSNParam(object obj, ReadStage stage)
		{
			return true;
		}
	}
}
