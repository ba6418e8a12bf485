/*
 * Gives the module static access to localized strings held by a NewTranslator for module
 * DbMigrator, loaded from the locale directory named in DbMigratorConfig. The public constants are
 * message keys whose values equal their names, passed to GetString and Format.
 */
using ForeignMigratorCore;

namespace DbMigrMng
{
	public class Translator
	{
		/// <summary>
		/// Created once in the static constructor and shared by every caller.
		/// </summary>
		private static NewTranslator m_translator;
        
        //error code
        public const string ERR_DB_NOT_CONNECTED = "ERR_DB_NOT_CONNECTED";
        public const string ERR_NO_RESTORE_ENGINE = "ERR_NO_RESTORE_ENGINE";
        public const string ERR_CANNOT_CONNECT_TO_DB = "ERR_CANNOT_CONNECT_TO_DB";
        //hints
        public const string PROCESS_DBDOMAIN_IN_ZALNOTOR = "PROCESS_DBDOMAIN_IN_ZALNOTOR";
        public const string CONNECTING_TO_DBSERVER = "CONNECTING_TO_DBSERVER";
        public const string CONNECTED_TO_DBSERVER = "CONNECTED_TO_DBSERVER";
        public const string START_DB_BACKUP = "START_DB_BACKUP";
        public const string START_DB_RESTORE = "START_DB_RESTORE";
        public const string DB_BACKUP_SUCCESSFULL = "DB_BACKUP_SUCCESSFULL";
        public const string DB_RESTORE_SUCCESSFULL = "DB_RESTORE_SUCCESSFULL";
        public const string ERR_DB_BACKUP = "ERR_DB_BACKUP";
        public const string ERR_DB_RESTORE = "ERR_DB_RESTORE";
        public const string NEW_DBUSER_CREATED = "NEW_DBUSER_CREATED";
        public const string ROLLBACK_DOMAIN_DATABASE = "ROLLBACK_DOMAIN_DATABASE";
        public const string BACKUP_EXISTING_DATABASE = "BACKUP_EXISTING_DATABASE";
        public const string ERR_DB_VERSION = "ERR_DB_VERSION";
        public const string ERR_CANNOT_CONNECT_TO_DB_ON_ZALNOTOR = "ERR_CANNOT_CONNECT_TO_DB_ON_ZALNOTOR";
        public const string ERR_ADDINFO_FOR_RESTORE = "ERR_ADDINFO_FOR_RESTORE";
        public const string ERR_ADDINFO_FOR_BACKUP = "ERR_ADDINFO_FOR_BACKUP";
        public const string ERR_FILE_BACKUP = "ERR_FILE_BACKUP";
        public const string ERR_FILE_RESTORE = "ERR_FILE_RESTORE";
        public const string WRN_DBNAME_CHANGED = "WRN_DBNAME_CHANGED";
        public const string WRN_DBUSER_CREATED = "WRN_DBUSER_CREATED";
        public const string WRN_DBUSER_MAPPED = "WRN_DBUSER_MAPPED";
        public const string ERR_DB_ALREADY_EXISTS = "ERR_DB_ALREADY_EXISTS";
		private const string _moduleName = "DbMigrator";
		/// <summary>
		/// Runs on the class's first use; if it throws, every later use of Translator fails with
		/// TypeInitializationException.
		/// </summary>
		static Translator()
		{
			string moduleName = _moduleName;
			string configDir = DbMigratorConfig.DbMigratorLocaleDirectory;
			m_translator = new NewTranslator(configDir,moduleName);
		}

		/// <summary>
		/// Any exception from the lookup is swallowed and the key itself is returned; for example,
		/// GetString("ERR_DB_NOT_CONNECTED") yields that key text when the lookup throws.
		/// </summary>
		public static string GetString(string key)
		{
            string retrievedString = key;
            try
            {
                retrievedString = m_translator.GetString(key);
            }
            catch
            {
            }
		    return retrievedString;
		}

		/// <summary>
		/// Passes the objects straight to the translator with no fallback, so a failing lookup
		/// throws to the caller, such as the logging steps in DbProvider.
		/// </summary>
		public static string Format(string key, params object[] objects)
		{
			return m_translator.Format(key,objects);
		}
			
	}
}
