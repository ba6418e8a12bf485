/*
 * Keeps an XML catalog of database dumps, named DbMigrator.xml inside a DbMigrator folder, and
 * reads it back. A backup goes BeginBackupDatabase, then AddFile, RegisterDatabaseUser and
 * SetDatabaseValue calls, then EndBackupDatabase, which writes the catalog. A restore goes
 * BeginRestoreDatabase, which picks one Database node, then calls to GetDatabaseFiles,
 * GetDatabaseUsers and the value getters, then EndRestoreDatabase. Both paths share m_xml, the
 * loaded catalog, and m_dbnode, the selected Database node, so one instance can run only one
 * session at a time. GetDatabaseNamesFromDump reads the restore catalog on its own, without
 * opening a session.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using ForeignMigratorCore;
using System.Runtime.InteropServices;

namespace DbMigrMng
{
    public class CDumper
    {
        public const string DumperFileName = "DbMigrator.xml";
        public const string DatabaseMigratorFolder = "DbMigrator";

        /// <summary>
        /// Catalog layout: a Databases root holding Database elements with Name, Type and optional
        /// Value or other attributes, each with Files/File(Name) and Users/User(Name, Pwd)
        /// children.
        /// </summary>
        public const string XmlElement_Databases = "Databases";
        public const string XmlElement_Database = "Database";
        public const string XmlElement_Files = "Files";
        public const string XmlElement_File = "File";
        public const string XmlElement_Users = "Users";
        public const string XmlElement_User = "User";
        public const string XmlAtribute_Name = "Name";
        public const string XmlAtribute_Pwd = "Pwd";
        public const string XmlAtribute_Type = "Type";
        public const string XmlAtribute_Value = "Value";
        public const string XmlAtribute_Domain = "Domain";
        public const string XmlAtribute_ODBCDriver = "ODBCDriver";
        public const string XmlAtribute_ODBCPath = "ODBCPath";


        public const string ODBC_SQLSERVER = "SQL Server";
        public const string ODBC_ACCESS = "Microsoft Access Driver (*.mdb)";
        public const string ODBC_MYSQL = "MySQL ODBC 3.51 Driver";
        public const string ODBC_EXCEL = "Microsoft Excel Driver (*.xls)";


        /// <summary>
        /// m_xml being non-null marks an open session, and checkBackupAlreadyStart rejects a second
        /// Begin call while it is set.
        /// </summary>
        private DumpDescription m_dumpDescription;
        private XmlDomAssistant m_xml;
        /// <summary>
        /// Every member that calls checkBackupStart needs this node, so it must be set by a Begin
        /// call first.
        /// </summary>
        private XmlNode m_dbnode;
        /// <summary>
        /// When called with a null buffer and a size of zero, this returns the buffer size needed,
        /// counted in characters and including the terminator. AddFile relies on that.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetLongPathName", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetLongPathName(string ShortPath, IntPtr LongPath, int BufferSize);

        /// <summary>
        /// Optional override returned by RestoreDatabaseName. BeginRestoreDatabase and
        /// EndRestoreDatabase both reset it, so it must be set after BeginRestoreDatabase.
        /// </summary>
        private string m_restoreDbName = null;

        public CDumper(DumpDescription DumpDescription)
        {
            m_dumpDescription = DumpDescription;
        }

        public DumpDescription DumpDescription
        {
            get { return m_dumpDescription; }
        }

        /// <summary>
        /// Backups are written under this folder. Without a description it uses the application
        /// base directory.
        /// </summary>
        public string DumpFolder
        {
            get
            {

                if (DumpDescription == null)
                    return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DatabaseMigratorFolder);
                else
                {
                    return Path.Combine(DumpDescription.m_RemoteNativeDumpDirectory, DatabaseMigratorFolder);
                }
            }
        }

        /// <summary>
        /// Restores read from this folder instead of DumpFolder. The two match only when there is
        /// no description.
        /// </summary>
        public string RestoreFolder
        {
            get
            {
                if (DumpDescription == null)
                    return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DatabaseMigratorFolder);
                else
                {
                    return Path.Combine(DumpDescription.m_LocalTransformedDumpDirectory, DatabaseMigratorFolder); 
                }
            }
        }

        public ConnectionParameters ConnectionParameters
        {
            get
            {
                // Builds a new ConnectionParameters on each call, copying the description's
                // fields, or a default one when either object is null.
                if (DumpDescription == null || DumpDescription.m_ConnectionParameters == null) return new ConnectionParameters();
                return new ConnectionParameters(DumpDescription.m_ConnectionParameters.m_HostName, DumpDescription.m_ConnectionParameters.m_Port, DumpDescription.m_ConnectionParameters.m_SystemType, DumpDescription.m_ConnectionParameters.m_AdminLogin, DumpDescription.m_ConnectionParameters.m_AdminPassword);
            }
        }

        private string getMainDumpFile()
        {
            return Path.Combine(DumpFolder, DumperFileName);
        }

        private string getMainRestoreFile()
        {
            return Path.Combine(RestoreFolder, DumperFileName);
        }

        /// <summary>
        /// A missing file gives an empty catalog with only the Databases root. A backup then starts
        /// a new file, and a restore lookup fails with "not found".
        /// </summary>
        private XmlDomAssistant getXmlDump(string filename)
        {
            if (File.Exists(filename))
            {
                DbLogger.Debug(string.Format("Load dump from file '{0}'", filename));
                return new XmlDomAssistant(filename, true);
            }
            DbLogger.Debug(string.Format("Create empty dump! File '{0}' not exists.", filename));
            return new XmlDomAssistant(CDumper.XmlElement_Databases);
        }

        /// <summary>
        /// Loads the existing catalog so that EndBackupDatabase rewrites it with the new entry
        /// added, keeping the earlier entries.
        /// </summary>
        public void BeginBackupDatabase(DbProvider provider)
        {
            checkBackupAlreadyStart();
            m_xml = getXmlDump(getMainDumpFile());
            // A new node is always appended; backing up the same name twice leaves two entries,
            // and restore takes the last, newest match.
            m_dbnode = m_xml.CreateNode(CDumper.XmlElement_Database, m_xml.GetRoot());
            m_xml.AddAttribute(m_dbnode, CDumper.XmlAtribute_Name, provider.DatabaseName);
            m_xml.AddAttribute(m_dbnode, CDumper.XmlAtribute_Type, provider.DBType.ToString());
            m_xml.CreateNode(CDumper.XmlElement_Files, m_dbnode);
            m_xml.CreateNode(CDumper.XmlElement_Users, m_dbnode);
        }

        /// <summary>
        /// Does nothing if no backup is open. On Cancel only the new node is removed, but the
        /// catalog is still saved. The finally block clears the state even when writing fails, so a
        /// later Begin call is not blocked.
        /// </summary>
        public void EndBackupDatabase(bool Cancel)
        {
            if (m_xml == null) return;
            try
            {
                if (Cancel)
                {
                    m_dbnode.ParentNode.RemoveChild(m_dbnode);
                }
                using (StreamWriter sw = new StreamWriter(getMainDumpFile()))
                {
                    sw.Write(m_xml.GetOuterXml());
                }
            }
            finally
            {
                m_xml = null;
                m_dbnode = null;
            }
        }

        /// <summary>
        /// The name match ignores case through ToLower, and only Database elements that have a Name
        /// attribute are considered. m_xml is assigned only on a match, so a failed lookup leaves
        /// no session open.
        /// </summary>
        public void BeginRestoreDatabase(string dbName)
        {
            checkBackupAlreadyStart();
            m_restoreDbName = null;
            XmlDomAssistant xml = getXmlDump(getMainRestoreFile());
            m_dbnode = null;
            XmlNodeList lst = xml.SelectNodes(string.Format("{0}/{1}[@{2}]", CDumper.XmlElement_Databases, CDumper.XmlElement_Database, CDumper.XmlAtribute_Name));
            if (lst != null && lst.Count > 0 )
            {
                for (int i = lst.Count - 1; i >= 0; i--)
                {
                    if (lst[i].Attributes[CDumper.XmlAtribute_Name].Value.ToLower() == dbName.ToLower())
                    {
                        m_dbnode = lst[i];
                        m_xml = xml;
                        return;
                    }
                }
            }
            if (m_dbnode == null)
                throw new Exception(string.Format("Database '{0}' not found in the backup file!", dbName));
        }

        public void EndRestoreDatabase()
        {
            m_restoreDbName = null;
            m_dbnode = null;
            m_xml = null;
        }

        /// <summary>
        /// Guards both backup and restore operations, because each needs a selected Database node.
        /// </summary>
        private void checkBackupStart()
        {
            if (m_dbnode == null)
                throw new Exception("Backup or restore not started!");
        }

        private void checkBackupAlreadyStart()
        {
            if (m_xml != null)
                throw new Exception("Backup/Restore already started!");
        }

        /// <summary>
        /// Built from the node's stored attributes. For example, Name "Sales" gives
        /// DumpFolder\&lt;Type&gt;\Sales.
        /// </summary>
        public string GetDatabaseDumpDir()
        {
            checkBackupStart();
            return Path.Combine(Path.Combine(DumpFolder, m_dbnode.Attributes[CDumper.XmlAtribute_Type].Value), m_dbnode.Attributes[CDumper.XmlAtribute_Name].Value);
        }

        /// <summary>
        /// Unlike the dump directory, this goes through DatabaseType and DatabaseName. Type must
        /// therefore parse as a DataBaseType, and a RestoreDatabaseName override does not change
        /// the folder.
        /// </summary>
        public string GetDatabaseRestoreDir()
        {
            checkBackupStart();
            return Path.Combine(Path.Combine(RestoreFolder, DatabaseType.ToString()), DatabaseName);
        }

        /// <summary>
        /// The file must exist, and its path must begin with the dump directory, compared without
        /// case. Only the part after that prefix is stored. For example, …\Sales\data.mdf.tgz is
        /// stored as "data.mdf.tgz".
        /// </summary>
        public void RegisterDatabaseFile(string filePath)
        {
            checkBackupStart();
            DbLogger.Debug(string.Format("RegisterDatabaseFile '{0}'", filePath));
            if (!File.Exists(filePath))
                throw new FileNotFoundException(string.Format("Cannot regisiter file '{0}'. File not found!", filePath), filePath);

            string dumpDir = GetDatabaseDumpDir().ToUpper();
            if (!filePath.ToUpper().StartsWith(dumpDir))
                throw new Exception("Invalid file path!");
            string subpath = filePath.Substring(dumpDir.Length);
            // Drops one leading separator so the stored name is relative and Path.Combine in
            // GetDatabaseFiles does not treat it as rooted.
            if (subpath.Length > 0 && (subpath.StartsWith("\\") || subpath.StartsWith("/")))
                subpath = subpath.Substring(1);

            XmlNode node = m_xml.SelectNode2(m_dbnode, CDumper.XmlElement_Files);
            node = m_xml.CreateNode(CDumper.XmlElement_File, node);
            m_xml.AddAttribute(node, CDumper.XmlAtribute_Name, subpath);
        }

        /// <summary>
        /// Returns the registered names resolved against the restore directory, in catalog order.
        /// The result is an empty array when none are registered.
        /// </summary>
        public string[] GetDatabaseFiles()
        {
            checkBackupStart();
            ArrayList lst = new ArrayList();
            XmlNodeList nodes = m_dbnode.SelectNodes("Files/File");
            if (nodes != null && nodes.Count > 0)
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    lst.Add(Path.Combine(GetDatabaseRestoreDir(), nodes[i].Attributes[CDumper.XmlAtribute_Name].Value));
                }
            }
            return (string[])lst.ToArray(typeof(string));
        }

        public void RegisterDatabaseUser(string userName)
        {
            RegisterDatabaseUser(userName, null);
        }

        /// <summary>
        /// A null password is stored as an empty Pwd attribute, so every user written here has both
        /// attributes that GetDatabaseUsers reads.
        /// </summary>
        public void RegisterDatabaseUser(string userName, string Password)
        {
            checkBackupStart();
            if (Password == null) Password = string.Empty;
            XmlNode node = m_xml.SelectNode2(m_dbnode, CDumper.XmlElement_Users);
            node = m_xml.CreateNode(CDumper.XmlElement_User, node);
            m_xml.AddAttribute(node, CDumper.XmlAtribute_Name, userName);
            m_xml.AddAttribute(node, CDumper.XmlAtribute_Pwd, Password);
        }

        /// <summary>
        /// Returns Name and Pwd pairs in document order.
        /// </summary>
        public DbUsers GetDatabaseUsers()
        {
            checkBackupStart();
            DbUsers lst = new DbUsers();
            XmlNodeList nodes = m_dbnode.SelectNodes("Users/User");
            if (nodes != null && nodes.Count > 0)
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    lst.Add(nodes[i].Attributes[CDumper.XmlAtribute_Name].Value, nodes[i].Attributes[CDumper.XmlAtribute_Pwd].Value);
                }
            }
            return lst;
        }

        /// <summary>
        /// The one-argument overloads work on the fixed "Value" attribute.
        /// </summary>
        public void SetDatabaseValue(string Value)
        {
            checkBackupStart();
            m_xml.AddAttribute(m_dbnode, CDumper.XmlAtribute_Value, Value);
        }

        /// <summary>
        /// Unlike the named overload below, this has no fallback. It reads the attribute directly,
        /// so the attribute must have been set.
        /// </summary>
        public string GetDatabaseValue()
        {
            checkBackupStart();
            return m_dbnode.Attributes[CDumper.XmlAtribute_Value].Value;
        }

        /// <summary>
        /// A missing attribute returns an empty string. Because the setter removes the attribute
        /// for null or empty values, "absent" and "empty" cannot be told apart.
        /// </summary>
        public string GetDatabaseValue(string Name)
        {
            checkBackupStart();
            XmlAttribute attr = m_dbnode.Attributes[Name];
            if (attr != null)
                return attr.Value;
            return string.Empty;
        }
        public void SetDatabaseValue(string Name, string Value)
        {
            checkBackupStart();

            XmlAttribute attr = m_dbnode.Attributes[Name];
            if (Value == null || Value == string.Empty)
            {
                if (attr != null)
                    m_dbnode.Attributes.Remove(attr);
            }
            else
                m_xml.AddAttribute(m_dbnode, Name, Value);
        }

        /// <summary>
        /// On Windows NT, expands a short 8.3 path to its long form so the archive gets the full
        /// file name. On other platforms, or if the size query returns 0, the path is used as
        /// given.
        /// </summary>
        public void AddFile(string filePath)
        {


            int len = Environment.OSVersion.Platform == PlatformID.Win32NT ? GetLongPathName(filePath, (IntPtr)0, 0) : 0;

            if (len > 0)
            {
                // Allocates two bytes per character plus one extra character, enough for the
                // wide-character result and its terminator.
                IntPtr buffer = Marshal.AllocHGlobal(2 * (1 + len));
                try
                {
                    // On success the second call returns the length without the terminator, and 0
                    // means failure. Win32Exception then picks up the last error, which
                    // SetLastError keeps.
                    len = GetLongPathName(filePath, buffer, len + 1);
                    if (len == 0)
                        throw new System.ComponentModel.Win32Exception();            
                    filePath = Marshal.PtrToStringAuto(buffer);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            

            // The archive goes straight into the dump directory, named after the source file.
            // RegisterDatabaseFile is called only after the archive exists, because it checks that
            // the file exists.
            string to = Path.Combine(GetDatabaseDumpDir(), Path.GetFileName(filePath));
            // Example: data.mdf is stored as data.mdf.tgz in the dump directory.
            to = to + ".tgz";
            DbLogger.Debug(string.Format("Archive file '{0}' to '{1}'", filePath, to));
            TgzArchive tar = new TgzArchive();
            tar.CreateTgzArchiveFromSingleFile(to, filePath, false);
            RegisterDatabaseFile(to);
        }
        
        /// <summary>
        /// Creates the destination first, which is harmless if it already exists, then unpacks the
        /// archive into it.
        /// </summary>
        public void RestoreFile(string fileName, string dstDir)
        {
            DbLogger.Debug(string.Format("Restore file '{0}' to '{1}'", fileName, dstDir));
            Directory.CreateDirectory(dstDir);
            TgzArchive tar = new TgzArchive();
            tar.ExtractTgzArchiveContents(fileName, dstDir);
        }

        public string DatabaseName
        {
            get
            {
                checkBackupStart();
                return m_dbnode.Attributes[CDumper.XmlAtribute_Name].Value;
            }
        }

        /// <summary>
        /// If no override is set, this falls back to DatabaseName, and reading it then needs an
        /// open session.
        /// </summary>
        public string RestoreDatabaseName
        {
            get
            {
                if (m_restoreDbName == null || m_restoreDbName == string.Empty)
                    return DatabaseName;
                return m_restoreDbName;
            }
            set
            {
                m_restoreDbName = value;
            }
        }

        /// <summary>
        /// Parses the stored Type text without regard to case. It throws if the text is not a
        /// DataBaseType name.
        /// </summary>
        public DataBaseType DatabaseType
        {
            get
            {
                checkBackupStart();
                return (DataBaseType)Enum.Parse(typeof(DataBaseType), m_dbnode.Attributes[CDumper.XmlAtribute_Type].Value, true);
            }
        }

        /// <summary>
        /// Joins the names with ';' in catalog order and keeps duplicates. For example, entries A,
        /// B, A give "A;B;A". The result is empty when the file is missing or has no named entries.
        /// </summary>
        public string GetDatabaseNamesFromDump()
        {
            string names = string.Empty;
            XmlDomAssistant xml = getXmlDump(getMainRestoreFile());
            XmlNodeList lst = xml.SelectNodes(string.Format("{0}/{1}[@{2}]", CDumper.XmlElement_Databases, CDumper.XmlElement_Database, CDumper.XmlAtribute_Name));
            if (lst != null && lst.Count > 0)
            {
                for (int i = 0; i < lst.Count; i++)
                {
                    if (names != string.Empty)
                        names = names + ";";
                    names = names + lst[i].Attributes[CDumper.XmlAtribute_Name].Value;
                }
            }
            return names;
        }
    }
}
