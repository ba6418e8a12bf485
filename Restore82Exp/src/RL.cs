/*
 * Looks up localized messages for this module through a translator built once, in the static
 * constructor, from the configured locale directory. The overload with arguments formats the
 * looked-up text with them.
 */
namespace Restore82Exp
{
    class RL
    {
        /// <summary>
        /// Key of the warning logged when a DSN is skipped because ColdFusion is absent;
        /// RestoreEngine passes the same key as a literal.
        /// </summary>
        public const string WRG_CF_NOT_INSTALLED_SKIP_CF_DSN = "WRG_CF_NOT_INSTALLED_SKIP_CF_DSN";

        private const string m_moduleName = "Restore82Exp";
        private static ForeignMigratorCore.NewTranslator m_translator = null;

        static RL()
        {
            string translatesDirectory = ForeignMigratorCore.MigratorConfig.LocaleDirectory;
            m_translator = new ForeignMigratorCore.NewTranslator(translatesDirectory, m_moduleName);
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
