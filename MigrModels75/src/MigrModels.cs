using System;
using System.IO;
using System.Collections;
using System.Data;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;
namespace MigrModels75
{
	///<summary>
	///
	///Класс "миграционной" модели
	///
	///</summary>
	[Serializable]
	public class MigrModel75
	{
		///<summary>
		///
		///Конструктор экземпляра класса 
		///
		///</summary>
		public MigrModel75()
		{
		}
		///<summary>
		///
		///Метод упаковывает файл
		///
		///</summary>
	    public static void Pack(string FileName)
	    {
    	    // Every failure, including a missing file or an unwritable directory, ends in the
    	    // handler below rather than propagating.
    	    try
    	    {
				// Получаем информацию о файле     	    
    	        FileInfo fi = new FileInfo(FileName);
    	        // Упаковываем
    	        TgzArchive tgz = new TgzArchive();
    	        // The archive name is the source name with its extension removed plus ".tgz", in
    	        // the same directory: "C:\dumps\dump.xml" becomes "C:\dumps\dump.tgz".
    	        // String.Replace removes every occurrence of the extension text in the name, not
    	        // only the trailing one. When the file has no extension, Extension is empty and
    	        // Replace throws, so control goes straight to the handler below.
    	        tgz.CreateTgzArchiveFromSingleFile(fi.DirectoryName + "/" + fi.Name.Replace(fi.Extension,"") + ".tgz", FileName, false);
    	        // Удаляем после упаковки
    	        fi.Delete();
    	        
    	    }
    	    catch(Exception ex)
    	    {
    	        // Exceptions are not rethrown here, so callers cannot tell from the return whether
    	        // packing and deletion succeeded.
    	        Msc.HandleException(ex, true, true);
    	    } 
	    }
		///<summary>
		///
		///Метод распаковывает архив и возвращает имя файла конфигурации дампа
		///
		///</summary>
	    public static string Unpack(string archiveFileName)
	    {
	        // Path.GetDirectoryName throws on an invalid path, and that also lands in the handler
	        // and yields null.
	        try
	        {
                // Определяем рабочую деректорию
                string directory = Path.GetDirectoryName(archiveFileName);
                // Определяем имя файла структуры
                string structureFileName = Path.Combine(directory, "structure.xml");
                // Распаковываем
        	    TgzArchive tgz = new TgzArchive();
        	    // Contents are extracted next to the archive, so existing files of the same name
        	    // in that directory may be overwritten by the extraction.
        	    tgz.ExtractTgzArchiveContents(archiveFileName, directory);
        	    // The returned path is built from the fixed name "structure.xml", not found by
        	    // searching. Nothing here checks that the archive actually contained that file.
        	    return structureFileName;
	        }
	        catch(Exception ex)
    	    {
    	        Msc.HandleException(ex, true, true);
    	    } 
	        // Reached only when extraction or path handling threw. Callers must treat null as a
	        // failed unpack.
	        return null;
	    }
	}
	///<summary>
	///
	///Класс аккаунта пользователя
	///
	///</summary>
    [Serializable]
    public class Account
    {
        /// <summary>
        /// Defaults to "plain", so a password is treated as plain text unless the dump says
        /// otherwise.
        /// </summary>
        public string type = "plain";
        public string password;
    }
	///<summary>
	///
	///Класс владельца
	///
	///</summary>
    [Serializable]
    public class DomHolder
    {
        public string login;
        /// <summary>
        /// Status is kept as text. "0" is the default when the dump gives none.
        /// </summary>
        public string status = "0";
        public string phone;
        public string fax;
        public string email;
        public string address;
        public string city;
        public string state;
        public string post_code;
        public string country;
        public string passwd;
        public string cr_date;
        public string cname; 	// Для дампов полученных от клиентов, созданных с template, свойство содержит имя шаблона
        public string pname;    // Для дампов полученных от клиентов, созданных с skeleton, свойство содержит имя скелетона
        /// <summary>
        /// Falls back to "en" when the dump carries no locale.
        /// </summary>
        public string locale = "en";
    }
	///<summary>
	///
	///Класс администратора
	///
	///</summary>
    [Serializable]
    public class Admin : DomHolder
    {
        /// <summary>
        /// Starts empty. Entries are added per database server account.
        /// </summary>
        public ArrayList dbs_adm_set = new ArrayList();
        public string admin_zalnotor_name;
        public string admin_password;
        public string ssl_domain_name;
        /// <summary>
        /// Filled through AddMisc. Entries are kept in insertion order and duplicates are allowed.
        /// </summary>
        public ArrayList miscs = new ArrayList(); // For creating new data
		///<summary>
		///
		///Метод добавляет свойство для создания данных администратора
		///
		///</summary>
        public void AddMisc(Misc newMisc)
        {
            // ArrayList.Add accepts null and duplicate entries without complaint.
            miscs.Add(newMisc);
        }
    }
	///<summary>
	///
	///Настройки анонимного ftp-сервера
	///
	///</summary>
    public class AnonFtp
    {
        /// <summary>
        /// Zero defaults for connections, bandwidth and quota apply when the dump omits them.
        /// </summary>
        public string max_conn = "0";
        public string bandwidth = "0";
        public string incoming;
        public string incoming_readable;
        public string incoming_subdirs;
        public string status;
        public string quota = "0";
        public string display_login = "false";
        public string login_text;
    }
	///<summary>
	///
	///Контат пользователя
	///
	///</summary>
    [Serializable]
    public class Card
    {
        public string personalName; // НЕ МОЖЕТ БЫТЬ NULL!!!
        public string companyName;
        public string phone;
        public string fax;
        public string email;
        public string address;
        public string city;
        public string state;
        public string zip;
        public string country;
    }
	///<summary>
	///
	///Класс SSL-сертификата
	///
	///</summary>
    public class Certificate
    {
        public string csr;
        public string pvt_key;
        public string cert;
        public string cert_file;
        public string ca_cert;
        public string ca_file;
        public string name;
    }
	///<summary>
	///
	///Класс клиента
	///
	///</summary>
    [Serializable]
    public class Client : DomHolder
    {
        public ArrayList ip_in_client_pool = new ArrayList();
        /// <summary>
        /// Left null when the dump has no limits for this client, so readers must check for null
        /// before use.
        /// </summary>
        public ClientLimit cl_lim = null; // Bug 48357
        /// <summary>
        /// Null for the same reason as the limits above. Absent permissions are not an empty set.
        /// </summary>
        public ClientPermission cl_perm = null;// Bug 48357
        public ArrayList domains = new ArrayList();
        public string cid_skeleton;
    }
	///<summary>
	///
	///Ограничения для домена.
	///
	///</summary>
	[Serializable]
	public class Limit
	{
	    /// <summary>
	    /// Every limit starts at -1. Fields that are never filled from the dump keep that value
	    /// rather than zero.
	    /// </summary>
	    public long disk_space = -1;
	    public long max_box = -1;
	    public long max_dom = -1;
	    public long max_redir = -1;
	    public long max_subdom = -1; // Bug 48357
	    public long max_traffic = -1;
	    /// <summary>
	    /// From here on the limits are kept as strings, so the same -1 default is text, while the
	    /// fields above are numeric.
	    /// </summary>
	    public string mysql_dbase_space = "-1";
	    public string mssql_dbase_space = "-1";
	    public string max_wu = "-1";
	    public string mbox_quota = "-1";
	    public string max_maillists = "-1";
	    public string max_mg = "-1";
	    public string max_resp = "-1";
	    public string max_webapps = "-1";
	    public string max_iis_app_pools = "-1";
	    public string max_shared_ssl_links = "-1";
	    public string expiration = "-1"; // Bug 48357
	    public string max_dom_aliases = "-1";
	    public string max_db = "-1";
	    public string max_mssql_db = "-1";
	}
	///<summary>
	///
	///Ограничения для данных клиента.
	///
	///</summary>
	[Serializable]
	public class ClientLimit : Limit
	{
	}
	///<summary>
	///
	///Класс дополнительного параметра клиента
	///
	///</summary>
    public class ClientParameter
    {
        public string param;
        public string val;
    }
	///<summary>
	///
	///Группа разрешений для клиента.
	///
	///</summary>
	[Serializable]
	public class ClientPermission
	{
	    public string change_limits; // Ограничения на управление лимитами
	    public string create_domains; // Разрешения на управление доменами
	    public string make_dumps; // Разрешения на создание резервных копий
	    public string manage_anonftp; // Разрешений на управление анонимным FTP
	    public string manage_crontab;
	    public string manage_dns; // Разрешения на управление зонами DNS
	    public string manage_drweb; // Разрешения на управление антивирусом Dr.Web
	    public string manage_iis_app_pool;
	    public string manage_log; // Разрешений на управление логами
	    public string manage_maillists; 
	    public string manage_performance; // Управление настройками производительности
	    public string manage_phosting; // Разрешения на упарвежние хостингом
	    public string manage_quota; // Разрешения на управление квотами
	    public string manage_sh_access; // Разрешения на управление доступом по SSH (Linux only)
	    public string manage_subdomains;  // Разрешений на управление поддоменами
	    public string manage_webapps; // Разрешений на управление веб-приложениями
	    public string site_builder; // Разрешений на  использование Site Builder
	    
	}
	///<summary>
	///
	///Базовый класс шаблона
	///
	///</summary>
	[Serializable]
	public class Template
	{
	    public string tmpl_name;
	    public ArrayList template_data = new ArrayList();
	}
	///<summary>
	///
	///Класс шаблона клиента
	///
	///</summary>
    [Serializable]
    public class ClientTemplate : Template
    {
    }
	///<summary>
	///
	///Класс кнопки пользователя
	///
	///</summary>
    public class CustomButton
    {
        /// <summary>
        /// The sort key is text, so any comparison made on it is by string unless it is converted
        /// first.
        /// </summary>
        public string sort_key = "100";
        public string place = "domain";
        public string text;
        public string url;
        public string conhelp;
        /// <summary>
        /// These options default to empty strings rather than null, so they can be written out
        /// without null checks.
        /// </summary>
        public string cid_icon = "";
        public string option_domain_id = "";
        public string option_client_id = "";
        public string option_client_company_name = "";
        public string option_client_contact_name = "";
        public string option_client_email = "";
        public string option_domain_name = "";
        public string option_visible_to_sublogins = "";
        public string option_open_in_same_frame = "";
        public string option_ftp_login = "";
        public string option_ftp_password = "";
    }
	///<summary>
	///
	///Класс страницы ошибки
	///
	///
	///</summary>
    public class CustomError
    {
        public string ErrorCode;
        public string Type;
        public string FileOnly;
        public string Location;
    }
	///<summary>
	///
	///Класс базы данных
	///
	///</summary>
    [Serializable]
    public class DataBase
    {
        public string db_name;
        public string db_type;
        public ArrayList db_users = new ArrayList();
    }
	///<summary>
	///
	///Класс учетной записи MSSQL или MySQL сервера
	///
	///</summary>
    [Serializable]
    public class DBsAdmSet
    {
        public string db_type;
        public string admin_login;
        public string admin_passwd;
        public string ip;
        public string port;
    }
	///<summary>
	///
	///Класс учетной записи пользователя базы данных
	///
	///</summary>
    [Serializable]
    public class DBUser
    {
        public string login;
        public string passwd;
    }
	///<summary>
	///
	///Класс источника данных ODBC (DSN)
	///
	///</summary>
    [Serializable]
    public class Dsn
    {
        public string dom_id;
        public string name;
        public string driver;
        public string description;
        /// <summary>
        /// Stored as the text "false" or "true", like the other flag fields in these models.
        /// </summary>
        public string configured = "false";
        public string cstring;
    }
	///<summary>
	///
	///Класс ресурсной записи на DNS-сервере (<NAME> <CLASS> <IN_ADDR> <TYPE> <RDATA>)
	///
	///</summary>
    [Serializable]
    public class DnsRecord
    {
        public string opt;
        public string type; // A, CNAME, MX, NS
	public string host;
        public string ip_val;
    }
	///<summary>
	///
	///Класс домена
	///
	///</summary>
    [Serializable]
    public class Domain
    {
        public string status;
        public string cr_date;
		public string dom_name;
		public string displayName;
        /// <summary>
        /// A DNS zone is created by default and the domain is its master unless the dump says
        /// otherwise.
        /// </summary>
        public string dns_zone = "true";
        public string dns_type = "master";
	public string htype = "none"; // Для AT не имеет смысла, так как tomcat отсутствует
	public string real_size = "0"; // Для AT не имеет смысла, так как квоты отсутствуют
        /// <summary>
        /// Null until limits are read. Unlike the list fields below, which start empty, these
        /// references must be null-checked.
        /// </summary>
        public DomainLimit dom_limits = null;
        public ArrayList dns_recs = new ArrayList();
        /// <summary>
        /// Null for a domain without hosting, so it is also a marker of whether the domain has
        /// hosting.
        /// </summary>
        public Hosting dom_hosting = null;
        public ArrayList dom_aliases = new ArrayList();
        public ArrayList dom_services = new ArrayList();
        /// <summary>
        /// Null when the domain has no mail data. Its inner lists start null as well.
        /// </summary>
        public MailSystem mail_sys = null; // Bug #42021
        public ArrayList data_bases = new ArrayList();
        public ArrayList dom_users = new ArrayList();
        public SharedSslLink shared_ssl_link = null;
        public ArrayList sub_domains = new ArrayList();
    }
	///<summary>
	///
	///Класс псевдонимов домена
	///
	///</summary>
    [Serializable]
    public class DomainAlias
    {
        public string name;
		public string display_name;
        /// <summary>
        /// Kept only for compatibility. The separate web, ftp and mail fields below carry the same
        /// choice.
        /// </summary>
        [Obsolete] public string type = "web_ftp";
        public string web;
        public string ftp;
        public string mail;
    }
	///<summary>
	///
	///Ограничения для домена.
	///
	///</summary>
	[Serializable]
	public class DomainLimit : Limit
	{
	}

	///<summary>
	///
	///Класс сервиса домена
	///
	///</summary>
    [Serializable]
    public class DomainService
    {
        public string type;
        public string status = "0";
        /// <summary>
        /// Defaults to bouncing mail sent to addresses that do not exist.
        /// </summary>
        public string nonexist_mail = "bounce";
        public string catch_addr = "0";
    }
    
	///<summary>
	///
	///Шаблон домена
	///
	///</summary>
	[Serializable]
	public class DomainTemplate : Template
	{
	}
	///<summary>
	///
	///Класс суб-пользователя домена
	///
	///</summary>
    [Serializable]
    public class DomLevelUser
    {
        public string dom_id;
        /// <summary>
        /// A domain user starts disabled unless the dump enables it.
        /// </summary>
        public string state = "false";
        public string passwd;
        public Card usrCard;
        public Permission permission;
    }
	///<summary>
	///
	///Класс пары (параметр-значения) заданных для особого домена
	///
	///</summary>
    public class DomParam
    {
        public string param;
        public string val;
    }
	///<summary>
	///
	///Заглушка
	///
	///</summary>
    [Serializable]
    public class Dummy
    {
    }
	///<summary>
	///
	///Класс информации о пакете данных
	///
	///</summary>
	public class Dump
	{
	    private bool m_sharePDUsersPasswordParsed = false;
	    private bool m_sharePDUsersPassword = false;
	    public bool SharePDUsersPassword
	    {
	        get
	        {
    	        // The string field is parsed once and the result cached. Later changes to
    	        // sharePDUsersPassword are not seen by this property after the first read.
    	        if(!m_sharePDUsersPasswordParsed)
    	        {
    	            try
    	            {
                        // bool.Parse accepts "true" or "false" in any letter case, with
                        // surrounding spaces. Null or any other text throws.
                        m_sharePDUsersPassword = bool.Parse(sharePDUsersPassword);  	                
    	            }
    	            catch(Exception ex)
    	            {
    	                // A parse failure is swallowed, so the cached value keeps its initial
    	                // false.
    	                Logger.IgnoreError(ex);
    	            }
    	            // Set even after a failed parse, so a bad value is not retried on every read
    	            // and always reads as false.
    	            m_sharePDUsersPasswordParsed = true;
    	        }
	            return m_sharePDUsersPassword;
	        } 
	    }
		/// <summary>
		/// Raw value as read from the dump. The default "false" parses cleanly, so an untouched
		/// instance yields false.
		/// </summary>
		public string sharePDUsersPassword = "false";
	}
	///<summary>
	///
	///Класс переадресации
	///
	///</summary>
    [Serializable]
    public class Forwarding
    {
        public string redirect;
        public IpAddress ip_addr;
    }
	///<summary>
	///
	///Базовый класс размещения для домена и для поддомена
	///
	///</summary>
    [Serializable]
    public class HostingBase
    {
        public string ssi = "false";
        public string ssi_html = "false";
        public string php = "false";
        /// <summary>
        /// Text, not a number. Comparisons must use "4" or "5".
        /// </summary>
        public string php_version = "4"; // Сейчас только 4 и 5 возможные значения
        public string php_isapi;
        public string cgi = "false";
        public string perl = "false";
        public string python = "false";
        public string coldfusion = "false";
        public string asp = "false";
        public string asp_dot_net = "false";
        /// <summary>
        /// Defaults to the 1.1 runtime when the dump does not name one.
        /// </summary>
        public string managed_runtime_version = "1.1";
        public SysUser sys_usr;
        public Account acnt;
    }
	///<summary>
	///
	///Класс размещения для домена
	///
	///</summary>
    [Serializable]
    public class Hosting : HostingBase
    {    
        public SubDomain sub_dom;
        public ArrayList prt_dirs = new ArrayList(); // Bug #42023
        public HostingHttpSSL hosting_ssl;
        public IpAddress ip_addr; // Bug #41043
        public string real_traffic = "0";
        public string fp = "false";
        public string fp_ssl = "false";
        public string fp_enable = "false";
        public string fp_adm;
        public string fp_pass;
        public string webstat = "none";
        public string at_domains = "false";
        public string ssl = "false";
    }
	///<summary>
	///
	///Базовый класс размещения для HTTPS
	///
	///</summary>
    [Serializable]
    public class HostingHttpSSL
    {
        public SharedSslLink ssl_link = null;
    }
	///<summary>
	///
	///Класс IP-адреса
	///
	///</summary>
    [Serializable]
    public class IpAddress
    {
        public string ip_address;
        /// <summary>
        /// Default mask used when the dump gives only an address.
        /// </summary>
        public string mask = "255.255.255.0"; // Bug #42023
        public string iface;
        /// <summary>
        /// Addresses count as shared unless marked otherwise.
        /// </summary>
        public string type = "shared";
    }
	///<summary>
	///
	///Конфигурация log rotation для домена / поддомена
	///
	///</summary>
	public class LogRotation
	{
		public string period_type = "by_time"; // Либо "by_time", либо "by_size"
		public string period = String.Empty;
		/// <summary>
		/// Keeps three log files by default. The period is empty until one is set.
		/// </summary>
		public string max_number_of_logfiles = "3";
		public string compress_enable = "false";
		public string email = String.Empty;
		public string turned_on = "false";
	}
	///<summary>
	///
	///Класс для переадресации почтового ящика
	///
	///</summary>
    public class MailAlias
    {
        public string alias;
    }
	///<summary>
	///
	///Класс почтового ящика
	///
	///</summary>
    public class MailBox
    {
        public string mail_name;
        public string cp_access = "true";
        public string postbox = "false";
        public Account account;
        public string redirect = "false";
        public string redir_addr;
        public string mail_group = "false";
        public string autoresponder = "false";
        /// <summary>
        /// -1 is the same default as the limits above. It applies when no quota was read.
        /// </summary>
        public string mbox_quota = "-1";
    }
	///<summary>
	///
	///Класс информации о почтовом аккаунте перехвартчика почты
	///
	///</summary>
    [Serializable]
    public class MailCatch
    {
	public ArrayList parameters = new ArrayList();
    }
	///<summary>
	///
	///Группа для почтового ящика
	///
	///</summary>
    [Serializable]
    public class MailGroup : MailBox
    {
        /// <summary>
        /// No initializer, so this is null until assigned, unlike most list fields in these models.
        /// </summary>
        public ArrayList redir_mails;
    }
	///<summary>
	///
	///Класс почтового списка рассылки
	///
	///</summary>
    [Serializable]
    public class MailList
    {
        public string dom_id = "0";
        public string name;
        public string status = "0";
    }
	///<summary>
	///
	///Класс подписчика почтовой рассылки
	///
	///</summary>
    public class MailListMember
    {
        public string e_mail;
    }
	///<summary>
	///
	///Класс информации об почтовом списке рассылки
	///
	///</summary>
    [Serializable]
    public class MailParam
    {
        public string mn_id = "0";
        public string param;
        public string val;
    }
	///<summary>
	///
	///Класс адреса переадресации почты
	///
	///</summary>
    [Serializable]
    public class MailRedir
    {
        public string address;
    }
	///<summary>
	///
	///Класс автоматического ответчика почты
	///
	///</summary>
    public class MailRespond
    {
        public string cid_Attaches;
        public string resp_name;
        public string key_str;
        public string key_where = "no";
        public string subject;
        public string reply_to;
        public string text;
        public string respon = "false";
        /// <summary>
        /// Both values are numeric text with defaults of 10 and 100.
        /// </summary>
        public string ans_freq = "10";
        public string mem_limit = "100";
    }
	///<summary>
	///
	///Класс почтовой системы
	///
	///</summary>
    [Serializable]
    public class MailSystem
    {
        /// <summary>
        /// These lists start null, not empty, so an unpopulated mail system has no lists to add to
        /// until they are created.
        /// </summary>
        public ArrayList mails = null;
        public ArrayList mail_groups = null;
        public MailCatch mail_catch = null;
    }
	///<summary>
	///
	///Класс MIME типа
	///
	///</summary>
    public class MimeType
    {
        public string extension;
        public string content_type;
    }
	///<summary>
	///
	///Класс вспомогательной информации при передаче данных
	///
	///</summary>
    [Serializable]
    public class Misc
    {
        public string param;
        public string val;
    }
	///<summary>
	///
	///Класс пары (параметр - значение)
	///
	///</summary>
    [Serializable]
    public class Parameter
    {
        public string parameter;
        public string value;
    }
	///<summary>
	///
	///Настройки производительности домена
	///
	///</summary>
    public class Performance
    {
        public string bandwidth;
        public string max_connections;
    }
	///<summary>
	///
	///Класс разрешения пользователя
	///
	///</summary>
    [Serializable]
    public class Permission
    {
        public string permission;
        public string value;
    }
	///<summary>
	///
	///Класс WebDAV-пользователя
	///
	///</summary>
    [Serializable]
    public class PrDirUser
    {
        public string login;
        public Account account;
    }
	///<summary>
	///
	///Класс защищенной паролем директории
	///
	///</summary>
    [Serializable]
    public class ProtectedDir
    {
        public string non_ssl = "false";
        public string ssl = "false";
        public string realm;
        public string path;
        public string dom_type;
        public ArrayList users = new ArrayList();
    }
	///<summary>
	///
	///Класс функций обработки дампа
	///
	///</summary>
    public class PSAUtils
    {
        public static string escapeConString(string arg)
        {
            // Backslashes are doubled before semicolons are escaped. Doing it in the other order
            // would double the backslash just added in front of each semicolon. Example: a;b\c
            // becomes a\;b\\c. A null argument throws.
            return arg.Replace("\\", "\\\\").Replace(";", "\\;");
        }
        public static string ConstructClientName(DataRow row)
        {
            // The explicit cast throws when the column is missing or holds DBNull, or when the
            // value is not a string.
            return (string)row["AccountNumber"];
        }
    }
	///<summary>
	///
	///Класс реселлера
	///
	///</summary>
    [Serializable]
    public class Reseller : DomHolder
    {
    }
	///<summary>
	///
	///Класс аттачмента автоответчика
	///
	///</summary>
    public class RespAttach
    {
        public string filename;
    }
	///<summary>
	///
	///Класс forward-адреса автоответчика
	///
	///</summary>
    public class RespForward
    {
        public string address;
    }
	///<summary>
	///
	///Класс основных параметров Spamassassin
	///
	///</summary>
    public class SAConf
    {
        public string flt_enabled;
        public string rw_subject_tag;
        public string hits_required;
        public string spam_action;
    }
	///<summary>
	///
	///Класс black и white листов Spamassassin
	///
	///</summary>
    public class SAList
    {
        public string pattern;
        public string color;
    }
	///<summary>
	///
	///Класс параметров Spamassassin
	///
	///</summary>
    public class SAParam
    {
        public string name;
        public string value;
    }
	///<summary>
	///
	///Класс ключа для HTTPS и вебхостинг
	///
	///</summary>
    [Serializable]
    public class SharedSslLink
    {
	    /// <summary>
	    /// Null means no shared SSL link name was given.
	    /// </summary>
	    public string Name = null;
	    public string RequireSsl = "false"; // Только для вебхостинга
	    public string dom_type = "domain";
    }
	///<summary>
	///
	///Класс поддомена
	///
	///</summary>
    [Serializable]
    public class SubDomain : HostingBase
    {
        public string name;
		public string display_name; // IDN для bug32633
        /// <summary>
        /// Subdomains default to the main system user.
        /// </summary>
        public string sys_user_type = "main";
        public SharedSslLink shared_ssl_link = null; //может быть только для HTTPS (hosting_ssl) алиасов
    }
	///<summary>
	///
	///Класс системного пользователя
	///
	///</summary>
    [Serializable]
    public class SysUser
    {
        public string login;
	public string home;
        public string shell;
        /// <summary>
        /// A quota of "0" is the default when none is read.
        /// </summary>
        public string quota = "0";
    }
	///<summary>
	///
	///Класс элемента данных шаблона
	///
	///</summary>
	[Serializable]
	public class TemplateData
	{
		/// <summary>
		/// The parameterless constructor lets serializers that need one create instances. The
		/// fields are then filled separately.
		/// </summary>
		public TemplateData()
		{
		}
		public TemplateData(string _name, string _value)
		{
			name = _name;
			value = _value;
		}
		public string name;
	    public string value;
		
	}
	///<summary>
	///
	///Класс шаблонов
	///
	///</summary>
	[Serializable]
	public class Templates
	{
	}
	///<summary>
	///
	///Класс вирутального каталога (IIS directory)
	///
	///</summary>
    public class VirtualDirectory
    {
        public string name;
        public string path;
        public string virtPath = null;
        public string accessRead = "true";
        public string accessWrite = "false";
        public string accessScript = "true";
        public string accessExecute = "true";
        public string accessSource = "false";
        public string enableDirBrowsing = "false";
        public string dontLog = "false";
        public string appCreate = "true";
        public string enableDefaultDoc = "true";
        /// <summary>
        /// The list is comma-separated and order matters, because the first matching file is
        /// served.
        /// </summary>
        public string defaultDoc = "at_domains_index.html,Index.html,Index.htm,Index.cfm,Index.shtml,Index.php,Index.php3,Index.asp,Index.aspx,Default.htm,Default.asp,Default.aspx";
        public string aspEnableParentPaths = "false";
        public string aspExecuteInMTA = "false";
        public string authAnonimous = "true";
        public string requireSSL = "false";
        /// <summary>
        /// Empty means no script maps were set, while virtPath and the redirect fields use null for
        /// "not set".
        /// </summary>
        public string scriptMaps = "";
        public string editable = "true";
	public string redirect = null;
	public string redirectToExactURL = null;
    }
	///<summary>
	///
	///Класс web-приложения
	///
	///</summary>
    public class WebApp
    {
        public string name;
        public string status;
        public string cid;
    }
	///<summary>
	///
	///Класс пользователя WWW-сервера домена
	///
	///</summary>
    public class WebUser
    {
        public string asp = "false";
        public string asp_dot_net = "false";
        public string managed_runtime_version = "1.1";
        public string cgi = "false";
        public string perl = "false";
        public string php = "false";
        public string php_isapi = "false";
        public string python = "false";
        public string ssi = "false";
        public string ssi_html = "false";
        public SysUser sys_usr;
        /// <summary>
        /// Null until an account is assigned. The other flags default to "false".
        /// </summary>
        public Account acnt = null;
    }
}
