/*
 * Holds the DNS migration settings in static fields, set to defaults and then from DNS.config by
 * the static constructor the first time any member is used. ReadConfig reads provider names and
 * per-provider attribute tables from /Platform/Providers, boolean switches from /Platform/DNS, and
 * the backup folder and skip flag from /Platform/ExistingDNS. Each reading step catches its own
 * errors and hands them to HandleException without rethrowing, so settings read before a failure
 * stay set and the rest keep their earlier values. The directory properties fall back from the
 * platform directory to the service directory to the calling assembly's folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Net.Sockets;
using ForeignMigratorCore;

namespace DNSMigrMng
{
    public class DnsMigratorConfig
    {
        /// <summary>
        /// Folder name appended to the platform or service directory to form the config directory.
        /// </summary>
        private const string DnsMigratorDirectory = "DnsMigrator";
        private static readonly string m_configFileName;
        private static bool m_overwriteExistingRecords;
        private static bool m_useZalnotorDNStemplate;
        private static bool m_addPrimaryDNStoMasterServer;
        private static bool m_addSecondaryDNStoAllowTransfer;
        private static bool m_skipDNSBackup;
        private static string m_dnsBackupFolder;
        private static bool m_mapAllIpAdressesToDomainIpAddress;
        /// <summary>
        /// No default: stays null until a Providers node sets it.
        /// </summary>
        private static string m_backupProvider;
        private static string m_restoreProvider;
        /// <summary>
        /// Maps each provider's idString to a Hashtable of that provider's other attributes.
        /// </summary>
        private static Hashtable m_providerParams;

        static DnsMigratorConfig()
        {
            m_configFileName = "DNS.config";
            m_overwriteExistingRecords = false;
            m_useZalnotorDNStemplate = false;
            m_addPrimaryDNStoMasterServer = false;
            m_addSecondaryDNStoAllowTransfer = false;
            m_skipDNSBackup = false;
            // Backup root used by BackupUniqueFolder unless ExistingDNS/BackupDir replaces it.
            m_dnsBackupFolder = @"C:\OldBackups";
            m_mapAllIpAdressesToDomainIpAddress = false;
            m_providerParams = new Hashtable();
            // The config path is computed once, during type initialisation, from MigratorConfig as
            // it stands at that moment.
            string fileName = Path.Combine(DnsMigratorConfigDirectory, m_configFileName);
            // Without the file every setting keeps the default assigned above.
            if (File.Exists(fileName))
            {
                DnsLogger.Debug("Read config file", fileName);
                using (StreamReader config = new StreamReader(fileName))
                {
                    if (config!=null)
                    {
                        ReadConfig(config.ReadToEnd());
                    }
                }
            }
        }

        /// <summary>
        /// Public, so it can be called again with other XML; flags whose attribute is absent keep
        /// their current value, and bool.Parse takes true or false in any case while other text
        /// throws FormatException into the catch below.
        /// </summary>
        public static void ReadConfig(string configStrings)
        {
            try
            {
                XmlDomAssistant xmlc = new XmlDomAssistant(configStrings,false);
                // Providers are read first and in their own try block, so a provider error does
                // not stop the DNS settings from being read.
                readProviders(xmlc);
                System.Xml.XmlNode dnsNode = xmlc.SelectNode("/Platform/DNS");

                if (dnsNode != null)
                {
                    System.Xml.XmlAttribute param;

                    param = dnsNode.Attributes["AddSecondaryDNStoAllowTransfer"];
                    if (param != null)
                    {
                        m_addSecondaryDNStoAllowTransfer = bool.Parse(param.Value);
                    }

                    param = dnsNode.Attributes["AddPrimaryDNStoMasterServer"];
                    if (param != null)
                    {
                        m_addPrimaryDNStoMasterServer = bool.Parse(param.Value);
                    }

                    // Attribute lookups are exact and case-sensitive, so the config file must
                    // spell UseZalnotorDNSTempate the same way.
                    param = dnsNode.Attributes["UseZalnotorDNSTempate"];
                    if (param != null)
                    {
                        m_useZalnotorDNStemplate = bool.Parse(param.Value);
                    }

                    param = dnsNode.Attributes["OverwriteExistingRecords"];
                    if (param != null)
                    {
                        m_overwriteExistingRecords = bool.Parse(param.Value);
                    }
                }

                // The same XmlNode variable is reused for the ExistingDNS node.
                dnsNode = xmlc.SelectNode("/Platform/ExistingDNS");

                if (dnsNode != null)
                {
                    System.Xml.XmlAttribute param;

                    param = dnsNode.Attributes["BackupDir"];
                    if (param != null)
                    {
                        m_dnsBackupFolder = param.Value;
                    }

                    param = dnsNode.Attributes["SkipBackup"];
                    if (param != null)
                    {
                        m_skipDNSBackup = bool.Parse(param.Value);
                    }
                }
            }
            catch (Exception e)
            {
                DnsLogger.HandleException(e, false, true);
            }
        }

        private static void readProviders (XmlDomAssistant xml)
        {
            try
            {
                // Clearing first lets ReadConfig run again without duplicate-key errors from an
                // earlier call; the two default provider names are not cleared and keep earlier
                // values when the new XML lacks them.
                m_providerParams.Clear();

                System.Xml.XmlNode  providersNode = xml.SelectNode("/Platform/Providers");

                if (providersNode != null)
                {
                    System.Xml.XmlAttribute param;
                    param = providersNode.Attributes["backupProvider"];
                    if (param != null)
                    {
                        m_backupProvider = param.Value;
                    }

                    param = providersNode.Attributes["restoreProvider"];
                    if (param != null)
                    {
                        m_restoreProvider = param.Value;
                    }
                }

                System.Xml.XmlNodeList providerList = xml.SelectNodes("/Platform/Providers/Provider");
                if (providerList != null)
                {
                    if (providerList.Count > 0)
                    {
                        for (int i = 0; i < providerList.Count; i++)
                        {
                            providersNode = providerList[i];
                            // Provider elements without idString are skipped.
                            System.Xml.XmlAttribute idString = providersNode.Attributes["idString"];

                            if (idString != null)
                            {
                                string providerIdString = idString.Value;
                                Hashtable parameters = new Hashtable();
                                // Every attribute except idString is copied, so Provider
                                // idString="x" host="h" port="53" becomes the entry x mapped to
                                // host=h and port=53.
                                foreach (System.Xml.XmlAttribute param in providersNode.Attributes)
                                {
                                    if (param.Name != idString.Name) {
                                        parameters.Add(param.Name, param.Value);
                                    }
                                }
                                // Hashtable.Add throws on a repeated idString, which ends the loop
                                // and leaves later providers unread.
                                m_providerParams.Add(providerIdString, parameters);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DnsLogger.HandleException(e, false, true);
            }
        }

        /// <summary>
        /// Each directory found non-null wins: the platform directory, then the service directory,
        /// and only then the folder of the assembly whose code called this getter.
        /// </summary>
        public static string DnsMigratorConfigDirectory
        {
            get
            {
                if (MigratorConfig.PlatformsDirectory != null)
                {
                    return Path.Combine(MigratorConfig.PlatformsDirectory, DnsMigratorDirectory);
                }
                else if (MigratorConfig.ServiceDirectory != null)
                {
                    return Path.Combine(MigratorConfig.ServiceDirectory, DnsMigratorDirectory);
                }
                return Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
            }
        }
        /// <summary>
        /// The work directory when set, otherwise the config directory.
        /// </summary>
        public static string PMMDirectory
        {
            get
            {
                if (MigratorConfig.WorkDirectory != null)
                {
                    return MigratorConfig.WorkDirectory;
                }

                return DnsMigratorConfigDirectory;
           }
        }
        public static string DnsMigratorExternalUtilsDirectory
        {
            get
            {
                return Path.Combine(PMMDirectory, "ExternalUtilities");
            }
        }
        /// <summary>
        /// MigratorConfig.LocaleDirectory when set, else a locale folder beside the calling
        /// assembly.
        /// </summary>
        public static string DnsMigratorLocaleDirectory
        {
            get
            {
                string dllDir = MigratorConfig.LocaleDirectory;
                if (dllDir == null)
                {
                    dllDir = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location),"locale");
                }
                return dllDir;
            }
        }

        public static bool OverwriteExistingRecords
        {
            get { return m_overwriteExistingRecords; }
            set { m_overwriteExistingRecords = value; }
        }

        public static bool UseZalnotorDNSTempate
        {
            get { return m_useZalnotorDNStemplate; }
            set { m_useZalnotorDNStemplate = value; }
        }
        public static bool AddPrimaryDNStoMasterServer
        {
            get { return m_addPrimaryDNStoMasterServer; }
            set { m_addPrimaryDNStoMasterServer = value; }
        }
        public static bool AddSecondaryDNStoAllowTransfer
        {
            get { return m_addSecondaryDNStoAllowTransfer; }
            set { m_addSecondaryDNStoAllowTransfer = value; }
        }
        /// <summary>
        /// Every read has side effects: unless backup is skipped it creates the root if needed and
        /// a new subfolder, and it returns null when skipping.
        /// </summary>
        public static string BackupUniqueFolder
        {
            get
            {
                string tmp = null;

                if (!m_skipDNSBackup)
                {
                    if (!Directory.Exists(m_dnsBackupFolder))
                    {
                        Directory.CreateDirectory(m_dnsBackupFolder);
                    }

                    // hh is the 12-hour clock, so the folder name has minute precision and no
                    // AM/PM marker.
                    tmp = Path.Combine(m_dnsBackupFolder, System.DateTime.Now.ToString("yyyy-MM-dd.hh.mm"));
                    string tmp2 = tmp;

                    int i = 0;

                    // A taken name gets a counter, trying name[1], then name[2], always built from
                    // the base name, until a free one is found.
                    while ( Directory.Exists(tmp))
                    {
                        tmp = tmp2+String.Format("[{0}]",++i);
                    }

                    Directory.CreateDirectory(tmp);
                }

                return tmp;
            }
        }
        /// <summary>
        /// Returns null for an unknown id; the table returned is the stored one, so changes made by
        /// the caller show in later lookups, and a null id makes Hashtable.Contains throw.
        /// </summary>
        public static Hashtable GetProviderParameters(string ProviderIdString)
        {
            if (m_providerParams.Contains(ProviderIdString))
            {
                return (Hashtable)m_providerParams[ProviderIdString];
            }
            return null;
        }

        /// <summary>
        /// Maps an empty name to null so callers need test only for null, which is also the value
        /// when the name was never set.
        /// </summary>
        public static string DefaultBackupProvider
        {
            get
            {
                if (m_backupProvider == String.Empty)
                {
                    return null;
                }
                return m_backupProvider;
            }
        }
        public static string DefaultRestoreProvider
        {
            get
            {
                if (m_restoreProvider == String.Empty)
                {
                    return null;
                }
                return m_restoreProvider;
            }
        }
        public static bool AllIpAdressesToDomainIpAddress
        {
            get { return m_mapAllIpAdressesToDomainIpAddress; }
            set { m_mapAllIpAdressesToDomainIpAddress = value; }
        }
        /// <summary>
        /// Preset that maps all IP addresses to the domain address and turns off overwriting, the
        /// template and both name-server additions; backup and provider settings are left as they
        /// are.
        /// </summary>
        public static void SetPropertiesAsDefaultToRestoreToZalnotorAsDNSComponentBackup()
        {
            AllIpAdressesToDomainIpAddress = true;
            OverwriteExistingRecords = false;
            UseZalnotorDNSTempate = false;
            AddPrimaryDNStoMasterServer = false;
            AddSecondaryDNStoAllowTransfer = false;
        }

    }

}
