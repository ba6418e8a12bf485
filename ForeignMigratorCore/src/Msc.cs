/*
 * Msc holds the string and number constants shared across the migrator, plus one exception helper.
 * The constants cover path separators, backup folder and file names, fragments for building MS SQL
 * connection strings and BACKUP/RESTORE statements, mysqldump and mysql command-line switches, and
 * XML element, attribute and XSL file names. Callers build commands and paths by concatenating
 * these constants with runtime values, so trailing spaces, '=' signs and unclosed quotes matter.
 * HandleException is the only method: it can log an exception to FileLog and can rethrow it, and
 * its two flags control each step separately.
 */
using System;
using System.Collections;
using ForeignMigratorCore.Logger;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Defines interface for Miscelaneous actions such as
	/// backup, restore and so on
	/// </summary>
	public class Msc
	{
	    public const int RunWinAgentCommandCode = 255;
		public const string slashConst = "/";
		public const string dotConst = ".";
		public const string emptyConst = "";
		public const string colonConst = ":";
		public const string dollarConst = "$";
		public const string backSlashConst = "\\";
		public const string underscoreConst = "_";
		public const string blankConst = " ";
		public const string semicolonConst = ";";
		public const string singleQuoteConst = "'";
		public const string doubleQuoteConst = "\"";
		public const string lessSignConst = "<";
		public const string greaterSignConst = ">";
		public const string commaConst = ",";
		public const string leftRoundBracket = "(";
		public const string rightRoundBracket = ")";
		public const string leftSquareBracketConst = "[";
		public const string rightSquareBracketConst = "]";
		public const string equalConst = "=";
		public const string atSignConst = "@";
		public const string asterixConst = "*";
		public const string AllUnassigned = "All Unassigned";


		/// <summary>
		/// Built at compile time from two backslashConst values, so it holds two backslash
		/// characters.
		/// </summary>
		public const string doubleBackSlashConst = backSlashConst + backSlashConst;
		public const string tgzConst = "tgz";
		public const string RestoringHistoryFile = "RestoringHistory.xml";

		public const string tempRemoteFileForBackupConst = "temp.bak";
		public const string defaultRootPathConst = "c:/";

		/// <summary>
		/// The {0} placeholder takes the IP address through string.Format.
		/// </summary>
		public const string noIpAddressesErrorFormat = "The host specified by the IP address: {0} not exists";

		/// <summary>
		/// These parallel arrays are indexed by database kind: index 0 pairs with the mysql names
		/// and index 1 with the mssql names, so all five must keep the same order and length.
		/// </summary>
		public static readonly string[] miscParamHostConst = {"mysql_data_source", "mssql_data_source"};
		public static readonly string[] miscParamLoginConst = {"mysql_admin_login", "mssql_admin_login"};
		public static readonly string[] miscParamPasswordConst = {"mysql_admin_passwd", "mssql_admin_passwd"};
		/// <summary>
		/// The array may use localHostConst even though it is declared below, because a const is
		/// substituted at compile time and has no initialization order.
		/// </summary>
		public static readonly string[] defaultHostNameConst = {localHostConst, "(local)"};
		public static readonly string[] miscParamPortConst = {"mysql_port", "mssql_port"};

		public const string localHostConst = "localhost";
		public const string localHostIpAddressConst = "127.0.0.1";

		public const string PMMTempFolder = "PMMtemp";

		/// <summary>
		/// Some subfolder constants end with "/" and others do not. Callers joining the ones
		/// without a trailing slash must add their own separator.
		/// </summary>
		public const string backupSubFolder = "migrator backup/";
		public const string backupObjectsSubFolder = "objects/";
		public const string backupDataBasesSubFolder = "databases/";
		public const string backupDNSSubFolder = "dns";
		public const string backupMailSubFolder = "mail";
		public const string backupArchivesSubFolder = "archives";
		public const string MailMigratorFolder = "MailMigrator";
		public const string backupHostingServiceSubFolder = "hosting service/";

		public const string backupStructureFileName = "structure.xml";
		public const string backupStructureTgzFileName = "structure.tgz";
		public const string backupDomainsTgzFileName = "domains.tgz";
		public const string CustomErrorsTgzFileName = "customerrors.tgz";
		public const string PsaWarsSubdir = "psa-wars";

		// error messages for database setting
		public const string mySqlTypeConst = "mysql";
		public const string msSqlTypeConst = "mssql";
		/// <summary>
		/// The message ends with ": " so the offending type name can be appended directly.
		/// </summary>
		public const string errorDataBaseTypeConst = "Unsupported type of a database: ";

		// mysql
		public const string mySqlDefaultPortConst = "3306";
		public const string mySqlDefaultLoginConst = "root";

		// config directories
		public const string httpDocsConst = "httpdocs";
		public const string httpsDocsConst = "httpsdocs";
		public const string privateConst = "private";
		public const string subDomainsConst = "subdomains";
		public const string errorDocsConst = "error_docs";

		// miscelaneous field types
		public const string stringTypeConst = "System.String";
		public const string int64TypeConst = "System.Int64";
		public const string objectTypeConst = "System.Object";
		public const string arrayListTypeConst = "System.Collections.ArrayList";
		/// <summary>
		/// These prefixes end with a space or ": " so that a type, field or class name can be
		/// appended directly.
		/// </summary>
		public const string errorFieldTypeConst = "Unsupported type of an object field: ";
		public const string ofClassConst = "of class: ";
		public const string errorFieldConst = "Unsupported field: ";

		public const string defaultAdminLogin = "Administrator";
		public const string defaultAdminPassword = "";

		public const string newLineConst = "\n";
		public const string carriageReturnConst = "\r";

		// exception constants
		public const string errorDescription = "Error description";
		public const string errorSource = "Error source(name of an applicaction or an object)";
		public const string errorStack = "Stack in time of error";
		public const string errorTarget = "Method that throws exception";

		/// <summary>
		/// Logging happens before any rethrow, so the entry is written even when the rethrown
		/// exception goes uncaught. Passing false for both flags makes the call swallow the
		/// exception silently.
		/// </summary>
		public static void HandleException(Exception ex, bool throwFurther, bool writeLog)
		{
			if (writeLog)
			{
				// Concatenating ex calls its ToString, which includes the exception type, message
				// and stack trace, framed between dashed lines with CRLF line breaks so it stands
				// out in the log.
				string logMessage = "\r\n-----------------------------Exception_handled--------------------------------\r\n" +
					ex +
					"\r\n------------------------------------------------------------------------------";
                
				FileLog.AddLog(logMessage);
			}


			// When throwFurther is true, ex must not be null, because throwing a null reference
			// raises a NullReferenceException instead.
			if (throwFurther)
				throw ex;
		}

		// external utilities program parameters
		public const string externalUtilitiesConst = "ExternalUtilities";
		public const string connMsSqlDataBaseNameConst = "master"; // connect to a master database because new database may not exists
		public const string mySqlBinDirConst = "MySqlBinDir";

		// mysql
		// connection
		public const string serverConst = "SERVER=";
		public const string PortConst = "PORT=";
		public const string dataBaseConst = "database=";
		public const string uidConst = "UID=";
		public const string pwdConst = "PWD=";
		public const string integratedSecurityConst = "Integrated Security=SSPI;";
		public const string errorConnectionConst = "Unable to connect MS SQL database ";

		// backup
		public const string backupPrefixConst = "BACKUP DATABASE [";
		public const string toDiskConst = "] TO DISK='";
		public const string errorBackupMsSqlConst = "Unable to create backup file for MS SQL database ";
        
		// restore
		public const string restorePrefixConst = "RESTORE DATABASE [";
		public const string fromDiskConst = "] FROM DISK='";
		public const string errorRestoreMsSqlConst = "Can't restore MS SQL database ";

		// network protocol transport
		public const string tcpConst = "tcp";

		// registry key paths
		public const string msSqlServerSetupKeyConst = "SOFTWARE\\Microsoft\\MSSQLServer\\Setup";

		// registry values
		public const string msSqlDataRootValueConst = "SQLDataRoot";

		// directories
		public const string dataValueConst = "Data";

		// error messages
		public const string errorUnableToObtainMsSqlDataPathConst = "Unable to obtain MSSQL Data path.";

		// restore
		// information command
		public const string restoreFileListOnlyConst = "RESTORE FILELISTONLY FROM DISK='";
		// files setting
		public const string moveConst = "MOVE";
		public const string toConst = "TO";
		public const string withConst = "WITH";

		// mysql
		// file paths
		public const string dumpExeNameConst = "mysqldump.exe";
		public const string restoreExeNameConst = "mysql.exe";
		public const string binFolderNameConst = "bin";

		// database account and server settings
		public const string hostPrefixConst = "--host=";
		public const string userPrefixConst = "--user=";
		public const string passwordPrefixConst = "--password=";
		public const string portPrefixConst = "--port=";
		public const string databaseConst = "--database";

		// restore settings
		public const string executesourceConst = "--execute \" source ";
		public const string errorBackupMySqlConst = "Unable to create backup file for MySQL database ";
		public const string errorRestoreMySqlConst = "Unable to restore MySQL database ";

		// result file setting
		public const string resultFilePrefixConst = "--result-file=";

		public const string errorStartProcessConst = "Unable to start process ";

		// local file setting
		public const string localInFilePrefixConst = "--local-infile=";

		// create database before restoring
		public const string createDataBasePrefixConst = "--execute=\"create database";
		public const string errorCreateDataBaseConst = "Unable to create MySQL database ";

		// batch file name
		public const string restoreBatchFileNameConst = "restore.bat";

		// xml backup elements
		public const string assemblyConst = "assembly";
		public const string typeConst = "type";
		public const string fieldConst = "field";
		public const string objConst = "obj";
		public const string xmlConst = "xml";
		public const string inplaceFlagsConst = "inplaceFlags";

		/// <summary>
		/// mysqldump option that includes stored procedures and functions in the dump.
		/// </summary>
		public const string routinesConst = "--routines";

		// properties
		// database
		public const string dbserverConst = "dbserver";
		public const string dbnameConst = "dbname";		
		public const string dbportConst = "dbport";
		public const string dbloginConst = "dblogin";
		public const string dbpasswordConst = "dbpassword";
		// host
		public const string hostIpAddressConst = "hostIpAddress";
		public const string hostAdminLoginConst = "hostAdminLogin";
		public const string hostAdminPasswordConst = "hostAdminPassword";		
		// agent info
		public const string agentinfoConst = "agentinfo";
		public const string adminConst = "admin";
		public const string clientConst = "client";
		public const string resellerConst = "reseller";
		public const string accountslistConst = "accountslist";
		public const string accountConst = "account";
		public const string accountsConst = "Accounts";
		public const string domainConst = "domain";
		public const string fakeConst = "fake";
		public const string nameConst = "name";		
		public const string templateConst = "template";		
		public const string templatesConst = "templates";		
		public const string contactConst = "contact";
		public const string ipaddresseslistConst = "ipaddresseslist";
		public const string ipaddressConst = "ipaddress";
		/// <summary>
		/// The XPath node test that selects an element's text content.
		/// </summary>
		public const string textFunctionConst = "text()";
		/// <summary>
		/// A bare format placeholder, used with string.Format to insert a single value.
		/// </summary>
		public const string zeroFormatParam = "{0}";
		public const string mapConst = "map";
		public const string sharedConst = "shared";
		public const string ipConst = "ip";		
		public const string sourceConst = "source";
		public const string selectedConst = "selected";
		public const string webUsersCountAttr = "web_users_count";
		public const string mailNameCountAttr = "mail_names_count";
		public const string falseConst = "false";
		public const string trueConst = "true";
		// restore flags
		public const string adminrestoringflagsConst = "adminrestoringflags";
		public const string backupdirectoryConst = "backupdirectory";
		public const string remotenativedumpdirectoryConst = "remotenativedumpdirectory";
		public const string localnativedumpdirectoryConst = "localnativedumpdirectory";
		public const string localtransformeddumpdirectoryConst = "localtransformeddumpdirectory";
		public const string destinationConst = "destination";

		public const string scoutWorkDirectoryConst = "ScoutWorkDirectory"; 
		/// <summary>
		/// Folded at compile time into "native/" and "transformed/", so subfolder paths can be
		/// concatenated without adding a separator.
		/// </summary>
		public const string nativeSubFolderConst = "native" + slashConst;		
		public const string transformedSubFolderConst = "transformed" + slashConst;
		public const string scoutResultConst = "scout-result";
		public const string osDetectionConst = "os-detection";
		public const string osConst = "os";
		public const string loadavgConst = "loadavg";
		public const string panelDetectionConst = "panel-detection";
		public const string panelConst = "panel";
		public const string idConst = "id";

		/// <summary>
		/// Nested constants for turning a dump into domain mappings: the names of the per-domain
		/// content directories, plus the element and attribute names written to the DomainFile
		/// mapping document.
		/// </summary>
		public class DumpTransformer
		{
			public const string CgiBinDirectory = "cgi-bin";
			public const string HttpDocsDirectory = "httpdocs";
			public const string HttpsDocsDirectory = "httpsdocs";
			public const string ErrorDocsDirectory = "error_docs";
			public const string PrivateDirectory = "private";
			public const string WebUsersDirectory = "web_users";
			/// <summary>
			/// Unlike the slash-based folder constants elsewhere, this path uses a backslash
			/// between its two segments.
			/// </summary>
			public const string AnonFtpDirectory = "anon_ftp\\pub";
			public const string SubdomainsDirectory = "subdomains";			

			// name for domain association file
			public const string DomainFile = "Mapping.xml";

			public const string AttributeName = "name";
			public const string AttributeRootDir = "root_dir";
			public const string AttributeHType = "htype";
			public const string AttributeWwwRoot = "wwwroot";
			/// <summary>
			/// These are the two values expected in the AttributeHType attribute: one for a
			/// domain's own hosting and one for a subdomain's.
			/// </summary>
			public const string HTypeVrt = "vrt_hst";
			public const string HTypeSub = "sub_hst";
			public const string Domains = "domains";
			public const string Domain = "domain";
			public const string DomainHttpDocs = "domain_httpdocs";
			public const string DomainHttpsDocs = "domain_httpsdocs";
			public const string DomainPrivate = "domain_private";
			public const string DomainPrivateFiles = "domain_private_files";			
			public const string DomainErrorDocs = "domain_error_docs";
			public const string DomainCgiBin = "domain_cgi_bin";
		
			public const string Subdomain = "subdomain";			
			public const string SubdomainHttpDocs = "subdomain_httpdocs";
			public const string SubdomainHttpsDocs = "subdomain_httpsdocs";
			public const string SubdomainPrivate = "subdomain_private";
			public const string SubdomainErrorDocs = "subdomain_error_docs";
			public const string SubdomainCgiBin = "subdomain_cgi_bin";
			public const string WebUsersHttpdocs = "web_users_httpdocs";
			public const string AnonFtp = "anon_ftp";
		}

		// names of xsl templates
		public const string dumpXslFileName = "dump.xsl";
		/// <summary>
		/// XSL template file names, resolved relative to wherever the caller keeps its templates.
		/// </summary>
		public const string accountsXslFileName = "accounts.xsl";
		public const string ipAddressesXslFileName = "ip_addresses.xsl";
		public const string quickInfoXslFileName = "quickinfo.xsl";
		public const string nativeAccountsXslFileName = "native_accounts.xsl";

		/// <summary>
		/// The hosting description file name, alongside the XSL templates.
		/// </summary>
		public const string hostingXmlFileName = "hosting.xml";

		// other
		public const string dirConst = "dir";
		public const string fileConst = "file";

		public const string srcConst = "src";
		public const string destConst = "dest";
	}
}
