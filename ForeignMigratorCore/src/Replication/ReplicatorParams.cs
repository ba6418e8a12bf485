using System;
using System.Collections;


namespace ForeignMigratorCore.Replication
{
    /// <summary>
    /// Struct defines parameters of replication.
    /// </summary>
    [Serializable()]
    public struct ReplicatorParams
    {
        /// <summary>
        /// Source server (UNIX).
        /// </summary>
        public string sourceHost;
        /// <summary>
        /// Source server admin login.
        /// </summary>
        public string sourceHostAdminLogin;
        /// <summary>
        /// Source server admin password.
        /// </summary>
        public string sourceHostAdminPassword;

        /// <summary>
        /// Database name.
        /// </summary>
        public string dataBaseName;

        /// <summary>
        /// Database name for restore. Should be defined if user wants to restore db with the name different than the original.
        /// </summary>
        public string dataBaseNameForRestore;

        /// <summary>
        /// Database type.
        /// </summary>
        public string dataBaseType;

        /// <summary>
        /// Database server host name.
        /// </summary>
        public string dbHostName;

        /// <summary>
        /// Database server connection port.
        /// </summary>
        public string dbConnectionPort;

        /// <summary>
        /// Database user login.
        /// </summary>
        public string dbUserLogin;

        /// <summary>
        /// Database user password.
        /// </summary>
        public string dbUserPassword;

        /// <summary>
        /// Database server admin login.
        /// </summary>
        public string dbServerHostAdminLogin;

        /// <summary>
        /// Database server admin password.
        /// </summary>
        public string dbServerHostAdminPassword;

        /// <summary>
        /// Backup file to restore.
        /// </summary>
        public string backupFileName;

        /// <summary>
        /// Extra settings not covered by the fields above; an untyped Hashtable, so keys and values
        /// must be cast by the reader. The struct is Serializable, so every field, passwords
        /// included, is written whenever an instance is serialized.
        /// </summary>
        public Hashtable customParameters;
    }
}
