/*
 * Gives the module's code translated strings. They come from a translator built once, by the
 * static constructor, from the configured locale directory, the module name and the UI culture of
 * the thread that first uses the class.
 */
using System;
using System.Text;
using System.Threading;

namespace ForeignMigratorCore
{
    class CoreLocalization
    {
        public const string WRG_SKIP_JUNCTION = "WRG_SKIP_JUNCTION";

        private const string m_moduleName = "ForeignMigratorCore";

        private static NewTranslator m_translator = null;

        private static string m_cultureName = null;

        static CoreLocalization()
        {
            m_cultureName = Thread.CurrentThread.CurrentUICulture.Name;

            String localeDir = MigratorConfig.LocaleDirectory;
            m_translator = new NewTranslator(localeDir, m_cultureName, m_moduleName);
        }

        public static string GetString(String key)
        {
            // Each call goes to the one shared translator, so all threads get the culture captured
            // at first use.
            return m_translator.GetString(key);
        }
        public static string GetString(String key, params Object[] objects)
        {
            return m_translator.Format(key, objects);
        }

        public string CultureName
        {
            get
            {
                return m_cultureName;
            }
            // The setter only replaces the stored name; the translator made in the static
            // constructor is not rebuilt here.
            set
            {
                m_cultureName = value;
            }
        }
    }
}
