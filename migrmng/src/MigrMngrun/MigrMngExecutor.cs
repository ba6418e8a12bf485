/*
 * Wraps the migrmng entry point and string lookup in an instance object, forwarding calls to
 * App.Main and MMLocalization.
 */
using System;
using System.Text;

namespace MigrMngrun
{
    public class MigrMngExecutor
    {
        public MigrMngExecutor()
        {
        }

        public int Execute(string[] args)
        {
            return migrmng.App.Main(args);
        }

        public string GetLocaleString(String key)
        {
            return migrmng.MMLocalization.GetString(key);
        }
    }
}
