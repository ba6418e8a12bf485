using ForeignMigratorCore;

namespace Restore76Exp
{
	/// <summary>
	/// Access to the localized strings of the module.
	/// </summary>
	internal class RL
	{
		private const string m_moduleName = "Restore76Exp";
		private static NewTranslator m_translator;

		static RL()
		{
			// The translator is built once, on first use of RL, so a later change to
			// MigratorConfig.LocaleDirectory is not picked up.
			m_translator = new NewTranslator(MigratorConfig.LocaleDirectory, m_moduleName);
		}

		public static string GetString(string key)
		{
			return m_translator.GetString(key);
		}

		public static string GetString(string key, params object[] objects)
		{
			return m_translator.Format(key, objects);
		}
	}
}
