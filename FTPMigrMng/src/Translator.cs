/*
 * Holds the message keys used in log and admin messages and resolves them through one shared
 * NewTranslator built for this module from the configured locale directory.
 */
using ForeignMigratorCore;

namespace FTPMigrMng
{
	public class Translator
	{
		private const string	_moduleName = "FtpMigrator";

		/// <summary>
		/// Each key constant equals its own name, so code may pass either the constant or the
		/// literal string, as FtpProvider does.
		/// </summary>
		public const string ERR_DOMAINLIST = "ERR_DOMAINLIST";
		public const string START_DOMAINLIST_BACKUP = "START_DOMAINLIST_BACKUP";
		public const string END_DOMAINLIST_BACKUP = "END_DOMAINLIST_BACKUP";
		public const string START_DOMAIN_BACKUP = "START_DOMAIN_BACKUP";
		public const string END_DOMAIN_BACKUP = "END_DOMAIN_BACKUP";
		public const string ERR_DOMAIN_BACKUP = "ERR_DOMAIN_BACKUP";
		public const string ERR_DOMAIN_USER_BACKUP_HAS_ERRORS = "ERR_DOMAIN_USER_BACKUP_HAS_ERRORS";
		public const string ERR_DOMAIN_BACKUP_HAS_ERRORS = "ERR_DOMAIN_BACKUP_HAS_ERRORS";

		public const string FINISH_WORK = "FINISH_WORK";
		
		public const string PROCESS_DOMAIN = "PROCESS_DOMAIN";
		public const string MIGRATION_DOMAIN_FAILED = "MIGRATION_DOMAIN_FAILED";
		
		public const string DOMAIN_SETTINGS = "DOMAIN_SETTINGS";
		public const string WRN_ANONYMOUS_SKIPPED = "WRN_ANONYMOUS_SKIPPED";
				
		public const string ANONYMOUS_CREATED = "ANONYMOUS_CREATED";
		public const string USEREXIST_IN_OTHERDOMAIN = "USEREXIST_IN_OTHERDOMAIN";

		public const string UNKNOWN_PASSWORD = "UNKNOWN_PASSWORD";		
		public const string FTP_USER_CREATED = "FTP_USER_CREATED";
		public const string ANONYNOUS_TO_DOMAINUSER = "ANONYNOUS_TO_DOMAINUSER";
		public const string ANONYNOUS_FOR_DOMAIN = "ANONYNOUS_FOR_DOMAIN";

		public const string MIGRATION_CONTENT_ERROR = "MIGRATION_CONTENT_ERROR";
		public const string MIGRATION_FILE_SKIPPED = "MIGRATION_FILE_SKIPPED";
		public const string MIGRATION_FILE_RENAMED = "MIGRATION_FILE_RENAMED";
		public const string MIGRATION_FOLDER_RENAMED = "MIGRATION_FOLDER_RENAMED";

		private static NewTranslator m_translator;

		/// <summary>
		/// Runs once on first use of Translator; if building the translator throws, every later use
		/// of the class fails with TypeInitializationException.
		/// </summary>
		static Translator()
		{			
			string module = _moduleName;
			string path = FtpMigratorConfig.FtpMigratorLocaleDirectory;

			m_translator = new NewTranslator(path, module);
		}

		/// <summary>
		/// Falls back to the key itself when lookup throws for any reason, so a missing entry shows
		/// the raw key.
		/// </summary>
		public static string GetString(string key)
		{
			string res = key;
			try
			{
				res = m_translator.GetString(key);
			}
			catch
			{
			}

			return res;
		}

		/// <summary>
		/// Catches nothing here, so errors from NewTranslator.Format reach the caller, unlike
		/// GetString.
		/// </summary>
		public static string Format(string key, params object[] objects)
		{
			return m_translator.Format(key, objects);
		}
	}
}
