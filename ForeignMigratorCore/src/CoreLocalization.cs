/*
 * Looks up translated strings for the module "ForeignMigratorCore" through one shared translator,
 * built from the configured locale directory the first time the class is used.
 */
using System;

namespace ForeignMigratorCore
{
	public class CoreLocalization
	{
		public static string GetString(string key)
		{
			return m_translator.GetString(key);
		}
		public static string GetString(string key, params Object[] objects)
		{
			return m_translator.Format(key, objects) ;
		}
		
		public const string WRG_SKIP_JUNCTION = "WRG_SKIP_JUNCTION";

		private const string m_moduleName = "ForeignMigratorCore"; 
		private static NewTranslator m_translator = null;

		/// <summary>
		/// Runs on first access to any static member, so MigratorConfig.LocaleDirectory must
		/// already be set by then.
		/// </summary>
		static CoreLocalization()
		{
			string directoryWithLocaleResources = MigratorConfig.LocaleDirectory;
			m_translator = new NewTranslator(directoryWithLocaleResources, m_moduleName);
		}
	}
}
