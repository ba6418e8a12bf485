/*
 * Escapes backslashes first, then single quotes, so text fits inside a single-quoted MySQL
 * literal; null is returned as null.
 */
namespace DraraNix
{
    internal static class MySqlText
    {
        public static string Escape(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
