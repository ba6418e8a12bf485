using System.Resources;

namespace ForeignMigratorCore
{
	public class InstallLog
	{
		protected InstallLog()
		{
		}

		protected static ResourceManager m_resMng = null;

		/// <summary>
		/// Adds the resource string with the given id to the log
		/// </summary>
		/// <param name="resId"></param>
		public static void AddToLogId(string resId)
		{
			// Without a resource manager the id itself is logged as the message.
			string msg = m_resMng != null ? m_resMng.GetString(resId) : resId;
						
			AddToLog(msg);						
		}

		/// <summary>
		/// Adds message to the migration log
		/// </summary>
		/// <param name="msg"></param>
		public static void AddToLog(string msg)
		{
            MigrationEvents.AddLog(msg);
        }
		/// <summary>
		/// Adds formatted message to the migration log
		/// </summary>
		/// <param name="_msg"></param>
		public static void AddToLogFormattedEntry(string _msg,  params object[] args)
		{
			// Braces in _msg are format placeholders; a stray brace makes string.Format throw.
			string msg = string.Format(_msg, args);
			
            MigrationEvents.AddLog(msg);
		}		
	}
}
