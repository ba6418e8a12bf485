using System;
using System.Collections.Specialized;
using ForeignMigratorCore;

namespace RestoreCommon
{
	/// <summary>
	/// The names under which the databases and database users of a dump are restored: a restore
	/// that has to rename one (name taken, too long) records it here, and the content restore
	/// reads the dump under the original name.
	/// </summary>
	public interface IDatabaseMappingManager
	{
		void AddDatabaseMapping(string dbType, string originalName, string newName);
		string GetNewDatabaseName(string dbType, string originalName);
		string GetOriginalDatabaseName(string dbType, string newName);
	}

	public class DatabaseMappingManager : IDatabaseMappingManager
	{
		private StringDictionary m_newNames = new StringDictionary();
		private StringDictionary m_originalNames = new StringDictionary();

		private DatabaseMappingManager()
		{
		}

		/// <summary>
		/// An empty mapping for the restore of the dump: names are added as the restore renames.
		/// </summary>
		public static IDatabaseMappingManager Create(DumpDescription dumpDesc)
		{
			return new DatabaseMappingManager();
		}

		public void AddDatabaseMapping(string dbType, string originalName, string newName)
		{
			m_newNames[key(dbType, originalName)] = newName;
			m_originalNames[key(dbType, newName)] = originalName;
		}

		/// <summary>
		/// The name the database gets on the panel; the original name when it was not renamed.
		/// </summary>
		public string GetNewDatabaseName(string dbType, string originalName)
		{
			string name = m_newNames[key(dbType, originalName)];
			return name != null ? name : originalName;
		}

		/// <summary>
		/// The name the database has in the dump; the given name when it was not renamed.
		/// </summary>
		public string GetOriginalDatabaseName(string dbType, string newName)
		{
			string name = m_originalNames[key(dbType, newName)];
			return name != null ? name : newName;
		}

		private static string key(string dbType, string name)
		{
			return dbType + ":" + name;
		}
	}
}
