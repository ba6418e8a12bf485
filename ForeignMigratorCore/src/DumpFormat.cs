/*
 * Pairs a format identifier with a version and compares formats while ignoring case in the
 * identifier; DumpDescription builds one from its own fields.
 */
using System;

namespace ForeignMigratorCore
{
	public class DumpFormat
	{
		private string m_FormatID;
		private Version m_FormatVersion;

		public DumpFormat()
		{
			m_FormatID = "";
			m_FormatVersion = new Version();
		}

		public DumpFormat(string formatID, Version formatVersion)
		{
			// Nulls become an empty ID and version 0.0, so the comparison and hashing members can
			// call ToLower and GetHashCode.
			if (null == formatID) formatID = string.Empty;
			if (null == formatVersion) formatVersion = new Version();

			m_FormatID = formatID;
			m_FormatVersion = formatVersion;
		}

		public string ID 
		{
			get { return this.m_FormatID; }
			set { this.m_FormatID = value; }
		}

		public Version Version
		{
			get { return this.m_FormatVersion; }
			set { this.m_FormatVersion = value; }
		}

		public override bool Equals(object o)
		{
			if (null == o || !(o is DumpFormat)) return false;

			DumpFormat dumpFormat2 = o as DumpFormat;

			// Ignores case on the ID but requires an exact version, so "Tar" 1.0 equals "TAR" 1.0
			// but not "TAR" 1.1.
			return this.m_FormatID.ToLower() == dumpFormat2.m_FormatID.ToLower() &&
				this.m_FormatVersion == dumpFormat2.m_FormatVersion;
		}

		public override int GetHashCode()
		{
			// Hashes the lowercased ID so that formats equal under Equals also hash alike.
			return this.m_FormatID.ToLower().GetHashCode() ^ this.m_FormatVersion.GetHashCode();
		}

		public static bool operator ==(DumpFormat format1, DumpFormat format2)
		{
			// The casts to object stop this operator from calling itself; two nulls are equal, and
			// one null is not.
			if ((object) format1 == null && (object) format2 == null) return true;
			if ((object) format1 == null || (object) format2 == null) return false;
						
			return (format1.m_FormatID.ToLower() == format2.m_FormatID.ToLower()) &&
				(format1.m_FormatVersion == format2.m_FormatVersion);
			
		}

		public static bool operator !=(DumpFormat format1, DumpFormat format2)
		{
			return !(format1 == format2);
		}

		public static implicit operator string(DumpFormat format) 
		{
			// Produces text such as "Tar (1.0)", the same as ToString.
			return format.m_FormatID + " (" + format.Version.ToString() + ")"; 
		}

		public override string ToString()
		{
			return this.m_FormatID.ToString() + " (" + this.Version.ToString() + ")";
		}
	}
}
