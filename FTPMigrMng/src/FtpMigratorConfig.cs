using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;
using ForeignMigratorCore;

namespace FTPMigrMng
{
	#region FtpMigratorConfig
	/// <summary>
	/// Static FTP migration settings. The field initializers are the defaults for any file or
	/// attribute that is absent.
	/// </summary>
	public class FtpMigratorConfig
	{
		public const string FtpMigratorDirectory="FtpMigrator";

		private static readonly string m_configFileName="FTP.config";

		private static string m_ftpUsersDir="FtpUsers";
		private static bool m_migrateAnonymous=true;
		private static bool m_mergeExistingUsers=true;
		private static AnonymousFTPMigration m_anonymousMigration=AnonymousFTPMigration.CreateUser;
		private static ExistingContentMigration m_existingContent=ExistingContentMigration.Skip;
		private static bool m_skipContentBackup=false;
		private static string m_backupProvider;
		private static string m_restoreProvider;

		private static Hashtable m_providerParams=new Hashtable();

		/// <summary>
		/// Runs once, before first use of the type. Without the file, every setting keeps its
		/// default.
		/// </summary>
		static FtpMigratorConfig()
		{
			// Load config
			string configPath=Path.Combine(FtpMigratorConfigDirectory, m_configFileName);
			if(File.Exists(configPath))
			{
				FtpLogger.Debug("Read config file", configPath);
			
				using(StreamReader stream=new StreamReader(configPath))
				{
					ReadConfig(stream.ReadToEnd());
				}
			}
		}

		public static void ReadConfig(string configStrings)
		{
			// Attributes are applied one by one. A bad value stops at that attribute, so earlier
			// settings are kept and later ones keep their previous values.
			try{
				XmlDomAssistant xml=new XmlDomAssistant(configStrings, false);
                
				// readProviders handles its own exceptions, so a provider error does not prevent
				// the FTP settings from being read.
				readProviders(xml);
				XmlNode ftpNode=xml.SelectNode("/Platform/FTP");
				if(null!=ftpNode)
				{
					XmlAttribute a=ftpNode.Attributes["MigrateAnonymous"];
					if(null!=a)
						m_migrateAnonymous=bool.Parse(a.Value);

					a=ftpNode.Attributes["AnonymousFTP"];
					if(null!=a)
						m_anonymousMigration=(AnonymousFTPMigration)Enum.Parse(typeof(AnonymousFTPMigration), a.Value, true);

					a=ftpNode.Attributes["ExistingContent"];
					if(null!=a)
						m_existingContent=(ExistingContentMigration)Enum.Parse(typeof(ExistingContentMigration), a.Value, true);

					a=ftpNode.Attributes["MergeExistingUsers"];
					if(null!=a)
						m_mergeExistingUsers=bool.Parse(a.Value);

					a=ftpNode.Attributes["SkipContentBackup"];
					if(null!=a)
						m_skipContentBackup=bool.Parse(a.Value);

					a=ftpNode.Attributes["FtpUsersPath"];
					if(null!=a)
					{
						// Only relative paths are allowed. An absolute one throws, the exception
						// is handled below, and the previous directory is kept.
						if(Path.IsPathRooted(a.Value))
							throw new ApplicationException(string.Format("FtpUsersPath must not be absolute ('{0}')!", a.Value));

						m_ftpUsersDir=a.Value;
					}
				}
			}
			catch(Exception e)
			{
				FtpLogger.HandleException(e, false, true);
			}

		}

		private static void readProviders(XmlDomAssistant xml)
		{
			try{
				// Clearing makes a reread replace the provider parameters. Default backup and
				// restore providers are kept when their attributes are absent.
				m_providerParams.Clear();
		
				XmlNode ftpProvidersNode=xml.SelectNode("/Platform/Providers");

				if(null!=ftpProvidersNode)
				{
					XmlAttribute a=ftpProvidersNode.Attributes["backupProvider"];
					if(null!=a)
						m_backupProvider=a.Value;
					a=ftpProvidersNode.Attributes["restoreProvider"];
					if(null!=a)
						m_restoreProvider=a.Value;
				}

				XmlNodeList providerList=xml.SelectNodes("/Platform/Providers/Provider");
				if(null!=providerList && providerList.Count > 0)
				{
					for(int i=0; i<providerList.Count; i++)
					{
						ftpProvidersNode=providerList[i];
						// Providers without idString are skipped. A repeated idString makes
						// Hashtable.Add throw, and the providers after it are not read.
						XmlAttribute idAttr=ftpProvidersNode.Attributes["idString"]; 
						if(null!=idAttr)
						{
							Hashtable providerParams=new Hashtable();
							string providerType=idAttr.Value;
							foreach(XmlAttribute attr in ftpProvidersNode.Attributes)
							{
								if(attr.Name!=idAttr.Name)
								{
									// Attributes map to strings, and child elements map to an
									// ArrayList holding one Hashtable per child. Example:
									// <Provider idString="X" host="a"><Share name="s1"/><Share
									// name="s2"/></Provider> gives X → {host:"a",
									// Share:[{name:"s1"},{name:"s2"}]}.
									providerParams.Add(attr.Name, attr.Value);
								}
							}

							if(ftpProvidersNode.HasChildNodes)
							{
								foreach(XmlNode n in ftpProvidersNode.ChildNodes)
								{
									if(n.NodeType!=XmlNodeType.Element)
										continue;
									Hashtable h=new Hashtable();
									foreach(XmlAttribute attr in n.Attributes)
									{
										h.Add(attr.Name, attr.Value);
									}
									if(providerParams.Contains(n.Name))
									{
										((ArrayList)providerParams[n.Name]).Add(h);
									}
									else
									{
										ArrayList array=new ArrayList();
										array.Add(h);
										providerParams.Add(n.Name, array);
									}
								}
							}

							m_providerParams.Add(providerType, providerParams);
						}
					}
				}
			}
			catch(Exception e)
			{
				FtpLogger.HandleException(e, false, true);
			}
		}

		/// <summary>
		/// Returns directory where this config file is located.
		/// </summary>
		public static string FtpMigratorConfigDirectory
		{
			get
			{
				// Precedence is platforms directory, then service directory, then the folder of
				// the calling assembly.
				if(null!=MigratorConfig.PlatformsDirectory)
					return Path.Combine(MigratorConfig.PlatformsDirectory, FtpMigratorDirectory);
				if(null!=MigratorConfig.ServiceDirectory)
					return Path.Combine(MigratorConfig.ServiceDirectory, FtpMigratorDirectory);
				return Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
			}
		}

		/// <summary>
		/// Returns work directory, or the config directory if no work directory is set.
		/// </summary>
		public static string PMMDirectory
		{
			get
			{
				if(null!=MigratorConfig.WorkDirectory)
					return MigratorConfig.WorkDirectory;
				return FtpMigratorConfigDirectory;
			}
		}

		/// <summary>
		/// Gets locale directory for FtpMigrator. Please, note that Ftp migrator uses ForeignMigratorCore's locale translation service.
		/// </summary>
		public static string FtpMigratorLocaleDirectory
		{
			get{
				string locDir=MigratorConfig.LocaleDirectory;
				if(null==locDir)
				{
					locDir=Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "locale");
				}
				return locDir;
			}
		}

		/// <summary>
		/// Return parameters provided for specified provider. You can provide custom provider parameters in the 
		/// global configuration file and they will be returned by this method.  
		/// </summary>
		public static Hashtable GetProviderParameters(string ProviderIdString)
		{
			// Returns null for an unknown id. Hashtable.Contains throws for a null id.
			if(m_providerParams.Contains(ProviderIdString))
				return (Hashtable)m_providerParams[ProviderIdString];
			return null;
		}


		/// <summary>
		/// DefaultBackupProvider is read from the configuration file and can be null.
		/// </summary>
		public static string DefaultBackupProvider
		{
			get{ 
				// An empty attribute and an absent one both mean there is no default, and the
				// property returns null.
				if(m_backupProvider==string.Empty)
					return null;
				return m_backupProvider;
			}
		}

		/// <summary>
		/// DefaultRestoreProvider given in the configuration file and can be null.
		/// </summary>
		public static string DefaultRestoreProvider
		{
			get
			{ 
				if(m_restoreProvider==string.Empty)
					return null;
				return m_restoreProvider;
			}
		}

		/// <summary>
		/// Current config FtpUsers directory
		/// </summary>
		public static string FtpUsersDir
		{
			get{ return m_ftpUsersDir; }
		}

		/// <summary>
		/// Current configuration "Migrate Anonymous" setting
		/// </summary>
		public static bool DoMigrateAnonymous
		{
			get{ return m_migrateAnonymous; }
		}

		/// <summary>
		/// Gets flag that tells migrator whether it should merge existing users for different domains in one Passwd file or create a new one.
		/// </summary>
		public static bool MergeExistingUsers
		{
			get{ return m_mergeExistingUsers; }
		}

		/// <summary>
		/// Gets current configuration "Anonymous migration option"
		/// </summary>
		public static AnonymousFTPMigration AnonymousFTP
		{
			get{ return m_anonymousMigration; }
		}

		/// <summary>
		/// Gets current configuration "Migration existing content mode"
		/// </summary>
		public static ExistingContentMigration ExistingContent
		{
			get{ return m_existingContent; }
		}

		/// <summary>
		/// Gets flag that shows whether content under FTP domain root folders should be backedup or restored.
		/// <p>True value should be returned if Ftp server doesn't store content except virtual folder definitions and FTP user profiles.</p>
		/// </summary>
		public static bool SkipContentBackup{
			get{ return m_skipContentBackup; }
			set{ m_skipContentBackup=value; }
		}
	}
	#endregion FtpMigratorConfig
}
