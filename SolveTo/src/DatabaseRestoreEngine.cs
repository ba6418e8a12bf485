/*
 * Defines the abstract base for database restore plug-ins and the helpers those plug-ins share. A
 * static constructor loads the platform's database settings into DbMigratorConfig once, before the
 * type is first used. GetDatabaseRestoreEngine then finds, creates and caches one concrete
 * subclass from matching assemblies. Callers use RestoreDatabase, which runs the subclass's
 * doRestoreDatabase and reports its errors instead of rethrowing them. Subclasses can build an
 * ODBC connection string with getODBCStrings, which normalizes it against a per-driver template
 * through generateODBCTemplates and processODBCTemplate. They can also use checkDbUser to fit user
 * credentials to a 16-character limit.
 */
using System;
using System.IO;

using DbMigrMng;
using ForeignMigratorCore;
using ForeignMigratorEngineCore;
using Logger = ForeignMigratorCore.Logger;

namespace SolveTo
{
    #region DatabaseRestoreEngine

    /// <summary>
    /// Subclasses must be non-abstract and have a public parameterless constructor, because the
    /// factory creates them through Activator.CreateInstance.
    /// </summary>
    public abstract class DatabaseRestoreEngine
	{
        #region Constants
        /// <summary>
        /// Start of the plug-in file name the factory searches for; the version digits and a
        /// wildcard follow it.
        /// </summary>
        private const string DatabaseRestoreEngineFilePrefix = "DatabaseRestorer";
        #endregion Constants

        #region Fields
        /// <summary>
        /// Single cached engine shared by every caller. It stays null until a scan finds a
        /// subclass, so a failed scan is repeated on the next call.
        /// </summary>
        private static DatabaseRestoreEngine m_databaseRestoreEngine = null;
        #endregion Fields

        #region Static members
        static DatabaseRestoreEngine()
        {
            // Settings are looked up by a fixed platform key and logged either way. A null result
            // leaves DbMigratorConfig at its current values.
            string config = ForeignMigratorEngineCore.Configuration.PlatformsConfig.GetConfig("{945DB96E-1E5D-4495-B717-23225A31483F}");
            DbLogger.Info("DatabaseRestoreEngine.SetPlatformConfig", config);
            if (config != null)
                DbMigratorConfig.ReadConfig(config);
        }

        #endregion Static members

        #region Methods

        /// <summary>
        /// Does the actual restore for the current dump. The folder it reads is whatever
        /// dumpDesc.m_LocalTransformedDumpDirectory holds at call time, and DefaultRestoreHelper
        /// passes null for Databases.
        /// </summary>
        protected abstract void doRestoreDatabase(
            ForeignMigratorCore.DumpDescription dumpDesc,
            string Databases);

        public virtual void RestoreDatabase(
            ForeignMigratorCore.DumpDescription dumpDesc,
            string Databases)
        {
            try
            {
                doRestoreDatabase(dumpDesc, Databases);
            }
            catch (Exception e)
            {
                // Exceptions are handed to Msc.HandleException and not rethrown, so a failed
                // restore returns normally to the caller.
                Msc.HandleException(e, true, true);
            }
        }


        protected void getODBCStrings(CDumper Dumper, out string Driver, out string ODBCString)
        {
            // Driver, path and the remaining connection text all come from the dumper's stored
            // database values. The driver is wrapped in braces and put in front, e.g. driver X
            // with "UID=a" gives "DRIVER={X};UID=a".
            Driver = Dumper.GetDatabaseValue("ODBCDriver");
            string ODBCPath = Dumper.GetDatabaseValue("ODBCPath");
            ODBCString = Dumper.GetDatabaseValue();
            ODBCString = "DRIVER={" + Driver + "};" + ODBCString;
            // The database file is relocated only when copying is enabled and the dump recorded a
            // non-empty source path.
            if (DbMigratorConfig.CopyODBCDatabaseFiles &&
                ODBCPath != null && ODBCPath != String.Empty)
            {
                string ODBCFileName = Path.GetFileName(ODBCPath);
                string NewODBCDirPath = Path.Combine(DbMigratorConfig.ODBCDatabaseDir, Dumper.DatabaseName);
                int iCounter = 0;
                // Picks the first free folder name under ODBCDatabaseDir. If "shop" exists it
                // tries "shop[1]", then "shop[2]", and so on. This method only chooses the name;
                // it does not create the folder.
                while (Directory.Exists(NewODBCDirPath))
                {
                    NewODBCDirPath = Path.Combine(DbMigratorConfig.ODBCDatabaseDir, Dumper.DatabaseName) + 
						String.Format("[{0}]", ++iCounter);
                }
                ODBCPath = Path.Combine(NewODBCDirPath, ODBCFileName);
                // The new path is written back to the dumper so later reads of ODBCPath see the
                // relocated file, and it is added to the connection string as DBQ.
                Dumper.SetDatabaseValue("ODBCPath", ODBCPath);

                ODBCString += ";DBQ=" + ODBCPath;
            }
            generateODBCTemplates(Driver, ref ODBCString);
        }


        /// <summary>
        /// Only the four driver names below have templates. Any other driver, including an empty or
        /// null one, leaves ODBCString unchanged.
        /// </summary>
        protected virtual void generateODBCTemplates(string Driver, ref string ODBCString)
        {
            string template = null;
			switch (Driver)
			{
				case "Microsoft Access Driver (*.mdb)":
                    template = "DRIVER=Microsoft Access Driver (*.mdb);DBQ;UID;PWD;DESCRIPTION;PAGETIMEOUT=5;MAXBUFFERSIZE=2048;READONLY=False;EXCLUSIVE=False;SAFETRANSACTIONS=0;THREADS=3;MAXSCANROWS=8;IMPLICITCOMMITSYNC=Yes;USERCOMMITSYNC=Yes;FIL=MS Access";
					break;
				case "Microsoft Excel Driver (*.xls)":
                    template = "DRIVER=Microsoft Excel Driver (*.xls);DBQ;DefaultDir;FIL=excel 8.0;MaxBufferSize=2048;PageTimeout=5";
					break;
				case "MySQL ODBC 3.51 Driver":
					template = "DRIVER=MySQL ODBC 3.51 Driver;Server=localhost;Database;User;Password;Port=3306;Socket;Option=0";
					break;
				case "SQL Server":
					template = "DRIVER=SQL Server;SERVER=(local);UID;PWD;DATABASE;APP;WSID;LANGUAGE;OEMTOANSI";
					break;
                default:
                    break;
			}

            if (template != null)
            {
                ODBCString = this.processODBCTemplate(ODBCString, template);
            }
        }

		/// <summary>
		/// Rebuilds a connection string so it has exactly the template's keys. Template values act
		/// as defaults, incoming values override them by case-insensitive key match, and incoming
		/// keys not in the template are dropped.
		/// </summary>
		protected string processODBCTemplate(string ODBCStrings, string template)
		{
            //ParseKeys
            System.Collections.Hashtable templateConnectionStrings = new System.Collections.Hashtable();
			// Template parts without '=' become keys with an empty value. Hashtable.Add throws if
			// the template repeats a key.
			string[] Connections = template.Split(';');
            string One;
            int position;
            for (int i = 0; i < Connections.Length; i++)
            {
                string sValue = string.Empty;
                position = Connections[i].IndexOf('=');
                if (position > 0)
                {
                    One = Connections[i].Substring(0, position);
                    sValue = Connections[i].Substring(position + 1);
                }
                else
                {
                    One = Connections[i];
                }
                templateConnectionStrings.Add(One, sValue);
            }

            //ParseKeys from incoming (by template)
            Connections = ODBCStrings.Split(';');
            for (int i = 0; i < Connections.Length; i++)
            {
                string ikey;
                string sValue = string.Empty;
                string sParseInName;
                position = Connections[i].IndexOf('=');
                // Only parts with a non-empty key before '=' are considered. The override takes
                // the text after the first '=' with all braces removed.
                if (position > 0)
                {
                    //May contains pair 'Key=Value'
                    ikey = Connections[i].Substring(0, position).ToLower();
                    sParseInName = Connections[i].Substring(position + 1);

                    foreach (string key in templateConnectionStrings.Keys)
                    {
                        if (key.ToLower() == ikey)
                        {
                            templateConnectionStrings[key] = sParseInName.Replace("{", string.Empty).Replace("}", string.Empty);
                            break;
                        }
                    }
                }
            }

            //GetKeys to ODBC strings
            {
                string keyTemplate = string.Empty;
                // Every value except DBQ is wrapped in braces, and each pair ends with ';'.
                // Example with the SQL Server template and input "DRIVER={SQL Server};UID=sa": UID
                // becomes {sa}, PWD becomes {} and SERVER keeps {(local)}. Pairs come out in
                // Hashtable enumeration order, which need not follow the template.
                foreach (string sKey in templateConnectionStrings.Keys)
                {
                    if (sKey == "DBQ")
                    {
                        keyTemplate += string.Format("{0}={1};", sKey, templateConnectionStrings[sKey]);
                    }
                    else
                    {
                        keyTemplate += string.Format("{0}={{{1}}};", sKey, templateConnectionStrings[sKey]);
                    }
                }

                // The comparison is on the exact text, so a change only in key order or braces is
                // still logged.
                if (keyTemplate != ODBCStrings)
                {
                    Logger.Logger.Debug(string.Format("Change ODBC from '{0}' to '{1}'", ODBCStrings, keyTemplate));
                }

                return keyTemplate;
            }
        }

        
        protected virtual void checkDbUser(ref string userName, ref string userPassword)
        {
            // userName must not be null. Names over 16 characters are cut to their first 16 and
            // the change is logged as a warning; shorter names pass through.
            if (userName.Length > 16)
            {
                string oldName = userName;
                userName = userName.Substring(0, 16);

                DbLogger.Warning(String.Format("Database user name changed from '{0}' to '{1}.'", oldName, userName));
            }

            // A null or empty password is replaced with a random one capped at 16 characters. A
            // supplied password is kept at any length.
            if (userPassword == null || userPassword == System.String.Empty)
            {
                userPassword = Password.GenerateRandomString();
                if (userPassword.Length > 16)
                    userPassword = userPassword.Substring(0, 16);
            }
        }

        #endregion Methods

        #region Factory
        public static DatabaseRestoreEngine GetDatabaseRestoreEngine()
        {
            // Scans only while nothing is cached. The file pattern joins the default version's
            // major and minor numbers, e.g. version 4.2 gives "DatabaseRestorer42*.dll", searched
            // in DbMigratorConfig.PMMDirectory.
            if (m_databaseRestoreEngine == null)
            {
                Version v = MigratorConfig.DefaultZalnotorVersion;
                string pattern = string.Format("{0}{1}{2}*.dll", DatabaseRestoreEngineFilePrefix, v.Major, v.Minor);
                string[] files = Directory.GetFiles(DbMigratorConfig.PMMDirectory, pattern);
                System.Reflection.Assembly assembly;
                foreach (string file in files)
                {
                    try
                    {
                        assembly = AssemblyLoader.LoadAssembly(file);
                        foreach (Type type in assembly.GetTypes())
                        {
                            // The break ends the scan of this assembly's types only. The remaining
                            // files are still loaded, and a match in a later file replaces the
                            // stored instance.
                            if (!type.IsAbstract)
                                if (type.IsSubclassOf(typeof(DatabaseRestoreEngine)))
                                {
                                    m_databaseRestoreEngine = (DatabaseRestoreEngine)Activator.CreateInstance(type);
                                    break;
                                }
                        }
                    }
                    catch (Exception e)
                    {
                        // A file that fails to load or to list its types is logged at debug level
                        // and skipped.
                        DbLogger.Debug("GetDatabaseRestoreEngine", e.Message);
                    }
                }
            }
            // Still null when no file matched or all of them failed, so callers get an
            // ApplicationException rather than null.
            if (m_databaseRestoreEngine == null)
                throw new ApplicationException("Cannot restore databases. Restore engine not found!");
            return m_databaseRestoreEngine;
        }
        #endregion
    }

	#endregion DatabaseRestoreEngine
}
