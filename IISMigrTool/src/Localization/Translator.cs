using ForeignMigratorCore;

namespace IISMigrTool.Localization
{
	/// <summary>
	/// This class provides functionality of Localization of all messages.
	/// </summary>
	class Translator
	{
		/// <summary>Key for localization of warning message "Skip process file with custom errors"</summary>
		public const string WRG_SKIP_ALL_FILE_CUSTOM_ERRORS		= "WRG_SKIP_ALL_FILE_CUSTOM_ERRORS";
		/// <summary>Key for localization of warning message "Do not move files included in junction"</summary>
		public const string WRG_SKIP_JUNCTION					= "WRG_SKIP_JUNCTION";
		/// <summary>Key for localization of warning messages "Skip process file with long path"</summary>
		public const string WRG_SKIP_LONG_PATH					= "WRG_SKIP_LONG_PATH";
		// Cleaning
		// IISManager
		/// <summary>Key for localization of warning message "Stopping web site"</summary>
		public const string STOPPING_WEB_SITE					= "STOPPING_WEB_SITE";
		/// <summary>Key for localization of warning message "Stopping FTP site"</summary>
		public const string STOPPING_FTP_SITE					= "STOPPING_FTP_SITE";
		/// <summary>Key for localization of warning message "Deleting old site"</summary>
		public const string DELETE_WEB_SITE						= "DELETE_WEB_SITE";
		/// <summary>Key for localization of warning message "Deleting old FTP site"</summary>
		public const string DELETE_FTP_SITE						= "DELETE_FTP_SITE";
		/// <summary>Key for localization of error message "Cannot delete IIS object"</summary>
		public const string ERR_DELETE_IIS						= "ERR_DELETE_IIS";
		/// <summary>Key for localization of warning message "Deleting old application pool"</summary>
		public const string DELETE_APP_POOL						= "DELETE_APP_POOL";
		/// <summary>Key for localization of error message "Cannot delete Application Pool"</summary>
		public const string ERR_DELETE_APP_POOL					= "ERR_DELETE_APP_POOL";
		// ContentManager
		/// <summary>Key for localization of error messages "Cannot delete folder. Folder is network"</summary>
		public const string ERR_DELETE_NETWORK_FOLDER			= "ERR_DELETE_NETWORK_FOLDER";
		/// <summary>Key for localization of error message "Cannot delete folder. Folder is junction system"</summary>
		public const string ERR_DELETE_SYSTEM_FOLDER			= "ERR_DELETE_SYSTEM_FOLDER";
		/// <summary>Key for localization of warning message "Deleting folder"</summary>
		public const string DELETE_FOLDER						= "DELETE_FOLDER";
		/// <summary>Key for localization of error message "Cannot delete folder. Folder is root folder"</summary>
		public const string ERR_DELETE_FOLDER					= "ERR_DELETE_FOLDER";
		/// <summary>Key for localization of warning message "Stop migration"</summary>
		public const string DELETE_OUTSIDE_FOLDER				= "DELETE_OUTSIDE_FOLDER";
		/// <summary>Key for localization of error message "Cannot delete rootdrive volume folder"</summary>
		public const string ERR_ROOTDRIVE_FOLDER				= "ERR_ROOTDRIVE_FOLDER";
		
		private const string m_moduleName									= "IISMigrTool";
		private static NewTranslator m_localization							= null;
		private static string m_path										= null;

		/// <summary>
		/// Reads the locale directory once, on first use of the class, and builds the translator
		/// for the "IISMigrTool" module from it.
		/// </summary>
		static Translator()
		{
			m_path = MigratorConfig.LocaleDirectory;
			m_localization = new NewTranslator(m_path, m_moduleName);
		}
		/// <summary>
		/// This method reloads localization
		/// </summary>
		/// <returns>true if reload is succesful, false in another case</returns>
		public static bool Reload()
		{
			if(m_path != null)
			{
				m_localization = new NewTranslator(m_path, m_moduleName);
				return true;
			}
			return false;
		}
		public static string GetString(string key)
		{
			// With no translator loaded, the key itself is returned, so callers always get a
			// non-null string to show.
			if(m_localization == null) return key;
			return m_localization.GetString(key);
		}		  
		public static string GetString(string key, params object[] objects)
		{
			// Without a translator the arguments are dropped and only the raw key is returned.
			if(m_localization == null) return key;
			return m_localization.Format(key, objects);
		} 
		public static string Path
		{
			set{m_path = value;}
			get{return m_path;}
		}
		/// <summary>
		/// Assigning null here makes both GetString overloads fall back to returning keys.
		/// </summary>
		public static NewTranslator Localization
		{
			set{m_localization = value;}
			get{return m_localization;}
		}
	}
}
