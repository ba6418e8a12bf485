/*
 * Looks up localized strings for this assembly through one shared NewTranslator, created once from
 * the configured locale directory.
 */
using System.Text;
using System.Reflection;
using ForeignMigratorCore;

namespace TransformSup
{
    class Translator
    {
        /// <summary>
        /// Message keys for skipped www aliases and alias and domain name clashes, passed to
        /// GetString or Format.
        /// </summary>
        public const string WRG_SKIP_WWW_ALIAS = "WRG_SKIP_WWW_ALIAS";
        public const string WRG_SKIP_EMPTY_DOMAIN_WITH_ALIAS_NAME = "WRG_SKIP_EMPTY_DOMAIN_WITH_ALIAS_NAME";
        public const string WRG_SKIP_ALIAS_WITH_DOMAIN_NAME = "WRG_SKIP_ALIAS_WITH_DOMAIN_NAME";

        static NewTranslator m_translator;
        /// <summary>
        /// Runs once before first use, passing the assembly's simple name and the locale directory
        /// to NewTranslator.
        /// </summary>
        static Translator()
        {
            string assemblyName = typeof(Translator).Assembly.GetName().Name;
            string directory = MigratorConfig.LocaleDirectory;
            m_translator = new NewTranslator(directory, assemblyName);
        }

        public static string GetString(string key)
        {
            return m_translator.GetString(key);
        }

        public static string Format(string key, params object[] objects)
        {
            return m_translator.Format(key, objects);
        }
    }
}
