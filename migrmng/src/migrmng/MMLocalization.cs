/*
 * Looks up migrmng's localized strings through one shared NewTranslator, which the static
 * constructor builds once from the configured locale directory and this module's name.
 */
using System;
using System.Text;
using ForeignMigratorCore;

namespace migrmng
{
    internal class MMLocalization
    {
        const string m_moduleName = "migrmng";
        static NewTranslator m_translator = null;

        static MMLocalization()
        {
            string locale_dir = MigratorConfig.LocaleDirectory;
            m_translator = new NewTranslator(locale_dir, m_moduleName);
        }

        public static string GetString(String key)
        {
            return m_translator.GetString(key);
        }

        /// <summary>
        /// Fills the string for key with the given arguments through the translator's Format,
        /// rather than returning it unformatted.
        /// </summary>
        public static string GetString(String key, params Object[] objects)
        {
            return m_translator.Format(key, objects);
        }
    }
}
