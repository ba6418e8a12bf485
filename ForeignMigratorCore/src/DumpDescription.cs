/*
 * Carries everything about one dump through a migration: source platform, format, connection, file
 * locations, and the shared MigrationParameters from which the per-migrator parameter classes read
 * their settings.
 */
using System;
using System.Collections;
using ForeignMigratorCore;
using ForeignMigratorCore.Replication;

namespace ForeignMigratorCore
{
	[Serializable]
	public class DumpDescription
	{
		public readonly string m_SourcePlatformID;
		public readonly MigrationParameters m_MigrationParameters;

		public string m_FormatID;
		public Version m_FormatVersion;
		public ConnectionParameters m_ConnectionParameters;
		
		public string m_NativeQuickInfo;
		public string m_AccountsInfo;
		public string m_IPAddressesInfo;
		public ArrayList m_RemoteFileList;
		public string m_RemoteNativeDumpDirectory;
		public string m_LocalNativeDumpDirectory;
		public string m_LocalTransformedDumpDirectory;
		public Hashtable m_DumpCustomParameters;
		public ReplicatorParams[] m_DataBaseReplicators;
		public string m_DumpTransformMapFilename;
		public string m_BackupHistoryFileName;
		public string m_RestoreHistoryFileName;
		public string m_ClientAccountToRestore = null;

		public DumpDescription() {}

		/// <summary>
		/// The readonly platform ID and parameters are set only here; the parameterless constructor
		/// leaves them, and the custom-parameter table, null.
		/// </summary>
		public DumpDescription(string platformID, MigrationParameters migrParams) 
		{
			m_SourcePlatformID = platformID;
			m_MigrationParameters = migrParams;
			m_DumpCustomParameters = new Hashtable();
		}

		public DumpFormat dumpFormat 
		{ 
			// Returns a new DumpFormat on every read, so changing the returned object does not
			// alter this description; assign the property instead.
			get { return new DumpFormat( this.m_FormatID, this.m_FormatVersion); }
			set 
			{
				this.m_FormatID = value.ID;
				this.m_FormatVersion = value.Version;
			}
		}
	}
}
