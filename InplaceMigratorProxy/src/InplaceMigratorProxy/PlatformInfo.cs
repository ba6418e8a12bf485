/*
 * Holds one detected platform: its ID, display name, an InplaceMigrationInfo flag value and a
 * migrated marker. The Is/Can/Must/Backup accessors each read one bit of the flags as 0 or 1.
 * SaveTo writes the record as a panel XML element.
 */
using System.Xml;

namespace InplaceMigratorProxy
{
    /// <summary>
    /// Содержит информацию о платформах
    /// </summary>
    class PlatformInfo
    {        
        /// <summary>
        /// Имя платформы
        /// </summary>
        public string m_PlatformName;
        /// <summary>
        /// Ключ платформы в Registry
        /// </summary>
        public string m_PlatformID;

        /// <summary>
        /// Read as an int bit set: bit 0 can uninstall, bit 1 must uninstall, bit 2 backup first,
        /// bit 4 hosting, bit 5 component; bit 3 is not read here. For example, 19 (binary 10011)
        /// gives can 1, must 1, backup 0, hosting 1, component 0.
        /// </summary>
        public ForeignMigratorCore.InplaceMigrationInfo m_Info;

        public int m_wasmigrated;

        public int m_HasErrors;

        public PlatformInfo(
            string PlatformID,
            string PlatformName,
            ForeignMigratorCore.InplaceMigrationInfo Info,
            int backupWasDone)
        {
            m_PlatformName = PlatformName;
            m_PlatformID = PlatformID;
            m_Info = Info;
            // backupWasDone seeds the migrated marker, and the error marker always starts at 0.
            m_wasmigrated = backupWasDone;
            m_HasErrors = 0;
        }

        public override string ToString()
        {
            // Returning the ID lets getPlatformIndex match entries by platform ID through
            // ToString().
            return m_PlatformID;
        }

        
        /// <summary>
        /// PMM's host
        /// </summary>
        public int IsHostingPlatform() { return ((int)m_Info >> 4) & 1; }

        /// <summary>
        /// PMM's component
        /// </summary>
        public int IsComponentPlatform() { return ((int)m_Info >> 5) & 1; }


        /// <summary>
        /// Can be uninstalled
        /// </summary>
        public int CanUninstall() { return ((int)m_Info) & 1; }

        /// <summary>
        /// Must be uninstalled
        /// </summary>
        public int MustUninstall() { return ((int)m_Info >> 1) & 1; }
 
        /// <summary>
        /// Create backup before uninstall
        /// </summary>
        public int BackupBeforeUninstall() { return ((int)m_Info >> 2) & 1; }

        public int WasMigrated() { return m_wasmigrated; }

        public void SetWasMigrated(int value) { m_wasmigrated = value; }

        public void SaveTo(XmlWriter writer)
        {
            writer.WriteStartElement("panel");
            // The finally closes the panel element even if an attribute write throws, keeping the
            // writer's element nesting balanced.
            try
            {
                writer.WriteAttributeString("id", m_PlatformID);
                writer.WriteAttributeString("name", m_PlatformName);
                // The enum's ToString() writes member names or a number, not necessarily the raw
                // int.
                writer.WriteAttributeString("inplaceFlags", m_Info.ToString());
                // Done is written only for a non-zero migrated marker and is omitted otherwise.
                if (m_wasmigrated != 0)
                {
                    writer.WriteAttributeString("Done", "1");
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }
    }
}
