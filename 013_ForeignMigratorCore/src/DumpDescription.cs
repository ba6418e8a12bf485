/*
 * Describes a migration dump. DumpFormat pairs a format ID with a version. It compares them with
 * the ID case-insensitive, and it converts to a readable string. DumpDescription holds the format
 * as two plain fields and exposes it through a property that builds a new DumpFormat on each read.
 * It also carries the source platform, migration and connection settings, file and directory
 * locations, and custom parameters gathered for the dump.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Class with version of a particular dump creator.
	/// </summary>
	public class DumpFormat
	{
		private String	m_FormatID;
		private Version	m_FormatVersion;

		/// <summary>
		/// Uses an empty ID and version 0.0, so comparisons and string conversion have non-null
		/// values to work on.
		/// </summary>
		public DumpFormat()
		{
			m_FormatID		= "";
			m_FormatVersion	= new Version();
		}

		public DumpFormat(String formatID, Version formatVersion)
		{
			m_FormatID		= formatID;
			m_FormatVersion	= formatVersion;
		}

		public String ID
		{
			get
			{
				return m_FormatID;
			}
			set
			{
				m_FormatID = value;
			}
		}

		public Version Version
		{
			get
			{
				return m_FormatVersion;
			}
			set
			{
				m_FormatVersion = value;
			}
		}

		public override bool Equals(object o)
		{
			if (o == null || !(o is DumpFormat))
				return false;

			DumpFormat	a = o as DumpFormat;

			// IDs are lowercased before comparing, so "Abc" at 1.0 equals "ABC" at 1.0; Version
			// equality compares by value.
			return m_FormatID.ToLower() == a.m_FormatID.ToLower() &&
				m_FormatVersion == a.m_FormatVersion;
		}

		public static bool operator ==(DumpFormat format1, DumpFormat format2)
		{
			// Casts to object so the null checks do not call this operator again.
			if ((object)format1 == null && (object)format2 == null)
				return true;

			if ((object)format1 == null || (object)format2 == null)
				return false;

			return format1.m_FormatID.ToLower() == format2.m_FormatID.ToLower() &&
				format1.m_FormatVersion == format2.m_FormatVersion;
		}

		public static bool operator !=(DumpFormat format1, DumpFormat format2)
		{
			return !(format1 == format2);
		}

		public static implicit operator String(DumpFormat format)
		{
			// For example, ID "X" with version 1.2 gives "X (1.2)"; a null format throws
			// NullReferenceException.
			return format.m_FormatID +
				" (" +
				format.Version.ToString() +
				")";
		}
	}

	[Serializable]
	public class DumpDescription
	{
		public DumpFormat dumpFormat
		{
			set
			{
                // Copies the ID and Version out of the given format, so later changes to that
                // DumpFormat object do not reach this description.
                m_FormatID = value.ID;
                m_FormatVersion = value.Version;
            }
			get
			{
                // Each read returns a new object, so changing its ID or Version does not change
                // this description.
                return new DumpFormat(m_FormatID, m_FormatVersion);
			}
		}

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
        public Replication.ReplicatorParams[] m_DataBaseReplicators;
        public string m_DumpTransformMapFilename;
        public string m_BackupHistoryFileName;
        public string m_RestoreHistoryFileName;

        /// <summary>
        /// Leaves the readonly fields and m_DumpCustomParameters null.
        /// </summary>
        public DumpDescription()
        {
		}

        public DumpDescription(string platformID, MigrationParameters migrParams)
        {
            m_SourcePlatformID          = platformID;
            m_MigrationParameters       = migrParams;
            // Only this constructor sets the readonly fields and creates the custom parameter
            // table.
            m_DumpCustomParameters      = new Hashtable();
        }
    }
}
