using System;
using System.Data.SqlClient;
using System.IO;
using Microsoft.Win32;

namespace ForeignMigratorCore.Replication
{
	/// <summary>
	/// Helper methods for Microsoft SQL Server instances.
	/// </summary>
	public class MSSQLServerHelper
	{
		/// <summary>
		/// Retrieve the instance name for a specified connection string.
		/// </summary>
		/// <param name="connectionString">SqlConnectionString</param>
		public static string GetInstanceName(string connectionString)
		{
			if ((connectionString == null) || (connectionString == string.Empty))
				throw new ArgumentException("connectionString");

			using (var sqlConnection = new SqlConnection(connectionString))
			{
				sqlConnection.Open();
				return GetInstanceName(sqlConnection);
			}
		}
		
		/// <summary>
		/// Retrieve the instance name for a specified connection.
		/// </summary>
		/// <param name="sqlConnection">SqlConnection</param>
		public static string GetInstanceName(SqlConnection sqlConnection)
		{
			if (sqlConnection == null)
				throw new ArgumentNullException("sqlConnection");

			//	Connect to the database and report the name of the instance
			var sqlCommand = sqlConnection.CreateCommand();
			// This returns NULL for a default instance, which is mapped to null below and selects
			// the MSSQLSERVER registry keys.
			sqlCommand.CommandText = "SELECT SERVERPROPERTY('InstanceName')";
			var instanceName = sqlCommand.ExecuteScalar();
			return instanceName is DBNull ? null : instanceName.ToString();
		}

		/// <summary>
		/// Retrieve the file locations in the registry for data and log files.
		/// </summary>
		/// <param name="instance">Name of the server instance.</param>
		/// <param name="sqlDataPath">Data files (system database files)</param>
		/// <param name="sqlLogPath">Log files (system database log files)</param>
		public static void GetDataLocations(string instance, ref string sqlDataPath, ref string sqlLogPath)
		{
			sqlDataPath = null;
			sqlLogPath = null;

			// Used only when the Instance Names key has no entry. It is the older registry layout,
			// where the key is named after the instance itself.
			string serverKey = instance == null
				? "SOFTWARE\\Microsoft\\MSSQLServer"
				: "SOFTWARE\\Microsoft\\Microsoft SQL Server\\" + instance;

			RegistryKey regInstanceKey;

			//	Check Instance Names in HKLM
			regInstanceKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Microsoft SQL Server\\Instance Names\\SQL");
			if (regInstanceKey!=null)
			{
				// The Instance Names key maps an instance name to its installation id, for example
				// MSSQLSERVER to an id such as MSSQL10.MSSQLSERVER; the id names the key that
				// holds the settings.
				string instanceId = (string)regInstanceKey.GetValue(instance==null ? "MSSQLSERVER" : instance);
				if (instanceId!=null)
					serverKey = "SOFTWARE\\Microsoft\\Microsoft SQL Server\\" + instanceId;
			}

			RegistryKey regKey;

			//	Determine the locations of data and log files
			regKey = Registry.LocalMachine.OpenSubKey(serverKey + "\\MSSQLServer");
			if (regKey!=null)
			{
				sqlDataPath = (string)regKey.GetValue("DefaultData");
				sqlLogPath = (string)regKey.GetValue("DefaultLog");
			}

			// DefaultData and DefaultLog are missing when the defaults were never changed, so the
			// Data folder under SQLDataRoot is used. Both paths may still stay null.
			if ((sqlDataPath == null) || (sqlLogPath == null))
			{
				//	Fall back to the data root of the installation
				regKey = Registry.LocalMachine.OpenSubKey(serverKey + "\\Setup");
				if (regKey!=null)
				{
					string instRoot = (string)regKey.GetValue("SQLDataRoot");
					if (instRoot != null)
					{
						if (sqlDataPath == null)
							sqlDataPath = Path.Combine(instRoot, "Data");
						if (sqlLogPath == null)
							sqlLogPath = Path.Combine(instRoot, "Data");
					}
				}
			}
		}
	}
}
