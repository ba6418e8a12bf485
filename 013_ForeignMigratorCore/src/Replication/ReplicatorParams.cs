using System;
using System.Collections;
using System.Management;
using System.Xml.Xsl;
using System.Xml.XPath;

using ForeignMigratorCore.ZalnotorData;


namespace ForeignMigratorCore.Replication
{
    /// <summary>
    /// Summary description for DataBaseReplicator.
    /// </summary>
    [Serializable]
    public struct ReplicatorParams
    {
        /// <summary>
        /// Because this is a struct, assigning it copies every field. customParameters is a
        /// reference, though, so all copies share the same Hashtable.
        /// </summary>
        public string sourceHost;                  // ip-адрес или имя узла с исходная БД MySQL в операциях копирования
        public string sourceHostAdminLogin;        // админ-логин на узле исходной БД
        public string sourceHostAdminPassword;     // админ-пароль на узле исходной БД
        public string dataBaseName;                // имя БД MySQL, которая должна быть восстановлена
        public string dataBaseNameForRestore;      // имя по которому будет восстановлена БД MySQL, можно не указывать - тогда имя не меняется
        public string dataBaseType;                // тип сервера БД MySQL
        public string dbHostName;                  // имя сервера MySQL
        public string dbConnectionPort;            // порт сервера MySQL
        public string dbUserLogin;                 // пользовательский логин
        public string dbUserPassword;              // пользовательский пароль
        public string dbServerHostAdminLogin;      // админ-логин на узле сервера БД MySQL
        public string dbServerHostAdminPassword;   // админ-пароль на узле сервера БД MySQL
        public string backupFileName;              // имя файла для дампа
        /// <summary>
        /// For the struct to serialize, everything stored in this Hashtable must be serializable
        /// too.
        /// </summary>
        public Hashtable customParameters;         // производственный список параметров, может пригодится для отладки/расширения
    }
}
