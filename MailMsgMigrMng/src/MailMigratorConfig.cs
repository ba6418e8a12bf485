/*
 * Holds mail migration settings in static fields. The static constructor finds the configuration
 * directory, reads Mail.config from it if present, and passes the text to ReadConfig, which fills
 * the fields from the Providers and Accounts elements. The properties below expose the results.
 * ReadConfig can be called again later, and each value it finds overwrites the current one.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using ForeignMigratorCore;
using MailMsgMigrMng;

namespace	MailMsgMigrMng
{
	public class MailMigratorConfig
	{
		private const string		MailMsgMigratorDirectory = "MailMsgMigrator";

		//readed from config parameters
		private static string		m_providerParameters = null; // all paramenters as string <Poviders><Provider Iid="1"...>...
		private static string		m_defaultRestoreProvider = null;
		private static string		m_defaultBackupProvider = null;
		/// <summary>
		/// Keeps "file" unless the Providers element has a non-empty Dumper attribute.
		/// </summary>
		private static string		m_dumperType = "file";

		private static string		m_accounts = null;
		private static bool			m_skipBackupMailMessages = false;
		private static bool			m_smartRestore = true;

		private static int			m_imapSendDelay = 0;

		/// <summary>
		/// Gets Mail Migrator configuration directory
		/// </summary>
		public static string MailMigratorConfigDirectory
		{
			get 
			{
				// Precedence is platforms directory, then service directory, then the folder of
				// the assembly that calls this getter.
				if (MigratorConfig.PlatformsDirectory != null)
					return Path.Combine(MigratorConfig.PlatformsDirectory, MailMsgMigratorDirectory);
				if (MigratorConfig.ServiceDirectory != null)
					return Path.Combine(MigratorConfig.ServiceDirectory, MailMsgMigratorDirectory);
				return Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
			}
		}

		/// <summary>
		/// Gets PMM work path
		/// </summary>
		public static string PMMDirectory
		{
			get
			{
				if (MigratorConfig.WorkDirectory != null)
					return MigratorConfig.WorkDirectory;
				return MailMigratorConfigDirectory;
			}
		}

		/// <summary>
		/// Gets Mail Migration locale path
		/// </summary>
		public static string MailMigratorLocaleDirectory
		{ 
			get 
			{ 
				string localeDir = MigratorConfig.LocaleDirectory;
				if (localeDir == null)
					localeDir = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "locale");
				return localeDir;
			}
		}

		/// <summary>
		/// Runs before the first use of any static member. If Mail.config is missing, every field
		/// keeps its initial value.
		/// </summary>
		static MailMigratorConfig()
		{
			string FileName = Path.Combine(MailMigratorConfigDirectory, "Mail.config");
			if (File.Exists(FileName))
			{
				using (StreamReader sr = new StreamReader(FileName))
					ReadConfig(sr.ReadToEnd());
			}
		}

		private static bool m_donotLoadProviders = false;
		public static bool DoNotLoadProviders
		{
			get { return m_donotLoadProviders; }
			set { m_donotLoadProviders = value; }
		}

		public static void ReadConfig(string XmlString)
		{
			try
			{
				StringReader		sr = new StringReader(XmlString);
				XmlTextReader		tr = new XmlTextReader(sr);
				tr.XmlResolver = null;

				string NodeName = null;
				bool readed = false;
				// ReadOuterXml already moves the reader past the element to the next node. The
				// readed flag skips one Read so that node is handled rather than skipped.
				while (readed || tr.Read())
				{
					readed = false;
					if (tr.NodeType == XmlNodeType.Element)
					{
						NodeName = tr.Name;
						if (NodeName == "Providers")
						{
							// read providers settings;
							string value = tr.GetAttribute("Dumper");
							if (value != null && value != String.Empty)
								// current DataFinder variant: file|script|xml
								m_dumperType = value; 
								
							m_defaultBackupProvider = tr.GetAttribute("backupProvider");
							m_defaultRestoreProvider = tr.GetAttribute("restoreProvider");
							// An empty attribute is stored as null, so it counts the same as a
							// missing one.
							if (m_defaultBackupProvider == String.Empty) m_defaultBackupProvider = null;
							if (m_defaultRestoreProvider == String.Empty) m_defaultRestoreProvider = null;

							value = tr.GetAttribute("SkipMailMsgBackup");
							if (value != null && value != String.Empty)
								m_skipBackupMailMessages = Boolean.Parse(value);

							value = tr.GetAttribute("SmartRestore");
							if (value != null && value != String.Empty)
								m_smartRestore = Boolean.Parse(value);

							value = tr.GetAttribute("ImapSendDelay");
							if (value != null && value != String.Empty)
								m_imapSendDelay = Int32.Parse(value);

							// Keeps the whole Providers element, child provider entries included,
							// as one XML string.
							m_providerParameters = tr.ReadOuterXml();
							readed = true;

							continue;
						} // if node "Providers"

						if (NodeName == "Accounts")
						{
							string fromFile = tr.GetAttribute("fromFile"); // Accounts can be acquered also from file
							// When the named file exists, its full text replaces the accounts. The
							// reader is not advanced, so the inline children are walked by the
							// loop but not stored.
							if (fromFile != null && fromFile != String.Empty && File.Exists(fromFile))
							{
								// if exists, always overwrites previous info
								using (StreamReader sr2 = new StreamReader(fromFile))
									m_accounts = sr2.ReadToEnd();
							}
							else
							{
								m_accounts = tr.ReadOuterXml();
								readed = true;
							}
						}

					}
					else if (tr.NodeType == XmlNodeType.EndElement)
						NodeName = null;
				}

			}
			catch (Exception e)
			{
				// Failures are only logged. Fields set before the failing step keep their new
				// values.
				MailLogger.HandleException(e, false, true);
			}
		}

		public static string ProviderParameters
		{
			get { return m_providerParameters; }
		}

		public static string DefaultBackupProvider
		{
			get { return m_defaultBackupProvider; }
		}

		public static string DefaultRestoreProvider
		{
			get { return m_defaultRestoreProvider; }
		}

		public static string DumperType
		{ 
			get { return m_dumperType; }
		}

		public static string Accounts
		{
			get { return m_accounts; }
		}

		public static bool SkipBackupMailMessages
		{
			get { return m_skipBackupMailMessages; }
			set { m_skipBackupMailMessages = value; }
		}

		public static bool SmartRestore
		{
			get { return m_smartRestore; }
		}

		
		public static int ImapSendDelay
		{ 
			get 
			{
				// A negative setting such as -5 is reported as 0.
				if (m_imapSendDelay < 0)
					return 0;
				return m_imapSendDelay;
			}
		}

	}
}
