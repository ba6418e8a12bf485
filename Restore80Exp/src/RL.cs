using ForeignMigratorCore;

namespace Restore80Exp
{
    /// <summary>
    /// Access to the localized strings of the module.
    /// </summary>
    internal class RL
    {
        private const string m_moduleName = "Restore80Exp";
        private static NewTranslator m_translator;

        /// <summary>
        /// The translator is built once per process from the configured locale directory, and
        /// GetString depends on it.
        /// </summary>
        static RL()
        {
            m_translator = null;

            string localeDirectory = MigratorConfig.LocaleDirectory;
            m_translator = new NewTranslator(localeDirectory, m_moduleName);
        }

        public static string GetString(string key)
        {
            return m_translator.GetString(key);
        }

        /// <summary>
        /// Fills the placeholders in the localized text, for example the PHP version and the domain
        /// name.
        /// </summary>
        public static string GetString(string key, params object[] objects)
        {
            return m_translator.Format(key, objects);
        }


        #region UI
        // indexes
        /// <summary>
        /// %1% is unable to be configured. Will be installed with original settings.
        /// Params: php-version(4 or 5), domain name.
        /// </summary>
        public const string WRG_DOMAIN_UNABLE_SET_PHP = "WRG_DOMAIN_UNABLE_SET_PHP";
        #endregion

        #region SPW & log reports
        /// <summary>
        /// Takes the PHP version and the full subdomain name as its parameters.
        /// </summary>
        public const string WRG_SUBDOMAIN_UNABLE_SET_PHP = "WRG_SUBDOMAIN_UNABLE_SET_PHP";
        #endregion
    }
}
