using ForeignMigratorCore;

namespace DNSMigrMng
{
	/// <summary>
	/// Static gateway to the localized messages of the DnsMigrator module.
	/// </summary>
	public class Translator
	{
		private static NewTranslator m_translator;
		private const string _moduleName = "DnsMigrator";

		static Translator()
		{
			// This runs once, on first use, so a later change to the locale directory is not
			// picked up.
			m_translator = new NewTranslator(DnsMigratorConfig.DnsMigratorLocaleDirectory, _moduleName);
		}

		public static string GetString(string key)
		{
			string retrievedString = key;
			// Any lookup failure returns the key itself, so a missing message shows its key.
			// Format has no such fallback.
			try
			{
				retrievedString = m_translator.GetString(key);
			}
			catch
			{
			}
			return retrievedString;
		}

		public static string Format(string key, params object[] objects)
		{
			return m_translator.Format(key, objects);
		}
	}
}
