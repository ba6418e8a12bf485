/*
 * Provides localized text for this migration module: the constants name lookup keys, and both
 * GetString overloads pass them to one shared NewTranslator, built once from the configured locale
 * directory under the module name.
 */
using ForeignMigratorCore;

namespace PsaMigrMng75
{
    // ------------------------------------------------------------------------
    /// <summary>
    /// Enables Psa Migration Manager 7.5 localization
    /// </summary>
    // ------------------------------------------------------------------------
    internal class PMMLocalization
    {
        #region Constants
        
        /// <summary>
        /// Each key's value is identical to its constant name, so callers pass these constants to
        /// GetString rather than literal strings.
        /// </summary>
        public const string ERR_KEY_LIMIT_EXCEED_MAIL_NAMES =
            "ERR_KEY_LIMIT_EXCEED_MAIL_NAMES";

        public const string ERR_KEY_LIMIT_EXCEED_WEB_USERS =
            "ERR_KEY_LIMIT_EXCEED_WEB_USERS";

        public const string ERR_KEY_LIMIT_EXCEED_DOMAINS =
            "ERR_KEY_LIMIT_EXCEED_DOMAINS";

        public const string ERR_KEY_LIMIT_EXCEED_CLIENTS =
            "ERR_KEY_LIMIT_EXCEED_CLIENTS";

        public const string ERR_UNABLE_FIND_TRANSFORMER =
            "ERR_UNABLE_FIND_TRANSFORMER";

        public const string ERR_UNABLE_TRANSFORM_ACCOUNTS =
            "ERR_UNABLE_TRANSFORM_ACCOUNTS";

        public const string ERR_CANNOT_PREPARE_PLATFORMMIGRATION =
            "ERR_CANNOT_PREPARE_PLATFORMMIGRATION";

        public const string ERR_CANNOT_UNISTALLPLATFORM =
            "ERR_CANNOT_UNISTALLPLATFORM";

        #endregion
        // --------------------------------------------------------------------
        #region Private members

        private const string m_moduleName = "PsaMigrMng75";
        /// <summary>
        /// Shared by every call and assigned only in the static constructor.
        /// </summary>
        private static NewTranslator	m_translator = null;

        #endregion
        // --------------------------------------------------------------------
        #region Constructors

        static PMMLocalization()
        {
            // Runs before the first GetString call, so the locale directory must already be
            // configured by then; later changes to it are not picked up.
            string localeDirectory = MigratorConfig.LocaleDirectory;
            m_translator = new NewTranslator(localeDirectory, m_moduleName);
        }

        #endregion
        // --------------------------------------------------------------------
        #region Public members

        public static string GetString(string key)
        {
            return m_translator.GetString(key);
        }

        /// <summary>
        /// A call with only a key binds to the overload above, not this one, because C# prefers the
        /// non-params form.
        /// </summary>
        public static string GetString(string key, params object[] objects)
        {
            return m_translator.Format(key, objects);
        }

        #endregion
        // --------------------------------------------------------------------
    }
}
