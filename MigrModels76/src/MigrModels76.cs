/*
 * Plain data classes describe a hosting account dump: admins, clients, resellers, domains, hosting
 * settings, mail, DNS zones, databases and templates. Most settings are public string fields whose
 * defaults are text such as "false", "0" or "-1", and the objects nest through typed references
 * and untyped ArrayLists that callers fill. Only a few types hold logic. Dump lazily turns a
 * string flag into a bool, MigrModel76 packs a file into a .tgz and unpacks an archive to locate
 * structure.xml, and PSAUtils escapes connection-string text and reads a client name from a
 * DataRow.
 */
using System;
using System.Collections;
using System.Data;
using ForeignMigratorCore.Logger;

namespace MigrModels76
{

	/// <summary>
	/// The type field defaults to "plain", the same default FpseUser and FtpUser give their
	/// password_type, and password starts null.
	/// </summary>
	[Serializable]
	public class Account
	{
		public Account()
		{
		}

		public string type="plain";
		public string password= null;
	}

	/// <summary>
	/// Contact and login fields shared by Admin, Client and Reseller; status starts as "0" and
	/// locale as "en", and every other field is null until filled.
	/// </summary>
	[Serializable]
	public class DomHolder
	{
		public DomHolder()
		{
		}

		public string	login = null;
		public string	status= "0";
		public string	phone= null;
		public string	fax= null;
		public string	email= null;
		public string	address= null;
		public string	city= null;
		public string	state= null;
		public string	post_code= null;
		public string	country= null;
		public string	passwd= null;
		public string	cr_date= null;
		public string	cname= null;
		public string	pname= null;
		public string	locale="en";
	}

	[Serializable]
	public class Admin : DomHolder
	{
		public Admin()
		{
		}

		/// <summary>
		/// Appends to miscs without checking for duplicates; the list is created with the object,
		/// but since the field is public, setting it to null makes this call throw
		/// NullReferenceException.
		/// </summary>
		public void AddMisc(Misc newMisc)
		{
			miscs.Add(newMisc);
		}

		/// <summary>
		/// Untyped list: nothing here limits what kind of entries it holds.
		/// </summary>
		public ArrayList dbs_adm_set = new ArrayList();
		public string admin_zalnotor_name = null;
		public string admin_password = null;
		public string ssl_domain_name = null;
		public ArrayList miscs = new ArrayList();
	}

	/// <summary>
	/// Numeric settings such as max_conn, bandwidth and quota are kept as strings with a "0"
	/// default, so readers must parse them.
	/// </summary>
	public class AnonFtp
	{
		public AnonFtp()
		{
		}

		public string	max_conn="0";
		public string	bandwidth="0";
		public string	incoming= null;
		public string	incoming_readable= null;
		public string	incoming_subdirs= null;
		public string	status= null;
		public string	quota="0";
		public string	display_login="false";
		public string	login_text= null;
	}

	[Serializable]
	public class Card
	{              
		public Card()
		{
		}

		public string	personalName = null;
		public string	companyName = null;
		public string	phone = null;
		public string	fax = null;
		public string	email = null;
		public string	address = null;
		public string	city = null;
		public string	state = null;
		public string	zip = null;
		public string	country = null;
	}
        
	public class Certificate
	{
		public Certificate()
		{
		}

		public string csr = null;
		public string	pvt_key = null;
		public string	cert = null;
		public string	cert_file= null;
		public string	ca_cert= null;
		public string	ca_file= null;
		public string	name= null;
	}

	public class CFDSN
	{
		public CFDSN()
		{
		}
		public string name;
		public string driver;
		public string description;
	}

	public class CFDSNParam
	{
		public CFDSNParam()
		{
		}
		public string name;
		public string value;
	}
    
    /// <summary>
    /// Adds an IP pool, limits, permissions and a domain list to the DomHolder fields; cl_lim and
    /// cl_perm stay null until assigned, so readers need a null check.
    /// </summary>
    [Serializable]
	public class Client : DomHolder
	{
		public Client()
		{
		}

		public ArrayList	ip_in_client_pool= new ArrayList();
		public ClientLimit cl_lim = null;
		public ClientPermission cl_perm = null;
		public ArrayList	domains= new ArrayList();
		public string	cid_skeleton = null;
	}

	/// <summary>
	/// Every limit starts at -1 except max_subftp_users and max_fpse_users, which start at "0"; the
	/// first six are long while the rest hold the same values as text, so moving a value between
	/// the two groups needs parsing.
	/// </summary>
	[Serializable] 
	public class Limit
	{
		public long	disk_space=-1;
		public long	max_box = -1;
		public long	max_dom = -1;
		public long	max_redir = -1;
		public long	max_subdom = -1;
		public long	max_traffic = -1;
		public string	mysql_dbase_space="-1";
		public string	mssql_dbase_space="-1";
		public string	max_wu="-1";
		public string	mbox_quota="-1";
		public string	max_maillists="-1";
		public string	max_mg="-1";
		public string	max_resp="-1";
		public string	max_webapps="-1";
		public string	max_iis_app_pools="-1";
		public string	max_shared_ssl_links="-1";
		public string	expiration="-1";
		public string	max_dom_aliases="-1";
		public string	max_db="-1";
		public string	max_mssql_db="-1";
		public string	max_subftp_users="0";
		public string	max_fpse_users="0";
	}

	/// <summary>
	/// Adds no members and has the same fields as DomainLimit, but the two are separate types.
	/// </summary>
	[Serializable]
	public class ClientLimit : Limit
	{
	}

	public class ClientParameter
	{
		public ClientParameter()
		{
		}

		public string param = null;
		public string val = null;
	}

	/// <summary>
	/// No field has an initializer, so an unset permission reads as null, not "false".
	/// </summary>
	[Serializable]
	public class ClientPermission
	{
		public string	change_limits;
		public string	create_domains;
		public string	make_dumps;
		public string	manage_anonftp;
		public string	manage_crontab;
		public string	manage_dns;
		public string	manage_drweb;
		public string	manage_iis_app_pool;
		public string	manage_log;
		public string	manage_maillists;
		public string	manage_performance;
		public string	manage_phosting;
		public string	manage_quota;
		public string	manage_sh_access;
		public string	manage_subdomains;
		public string	manage_webapps;
		public string	site_builder;
		public string	cp_access;
		public string	manage_subftp;
		public string	manage_domain_aliases;
		public string   remote_access_interface;
	}

	[Serializable]
	public class Template
	{
		public Template()
		{
		}

		public string tmpl_name = null;
		/// <summary>
		/// Entries are untyped; TemplateData is the name/value pair type defined below.
		/// </summary>
		public ArrayList template_data = new ArrayList();
	}

	[Serializable]
	public class ClientTemplate : Template
	{
	}
    
	/// <summary>
	/// The option fields default to "" while text, url and conhelp default to null, so a missing
	/// option and a missing label read differently; sort_key is the text "100", not a number.
	/// </summary>
	public class CustomButton
	{
		public CustomButton()
		{
		}
        
		public string	sort_key="100";
		public string	place="domain";
		public string	text=null;
		public string	url=null;
		public string	conhelp=null;
		public string	cid_icon="";
		public string	option_domain_id="";
		public string	option_client_id="";
		public string	option_client_company_name="";
		public string	option_client_contact_name="";
		public string	option_client_email="";
		public string	option_domain_name="";
		public string	option_visible_to_sublogins="";
		public string	option_open_in_same_frame="";
		public string	option_ftp_login="";
		public string	option_ftp_password="";
	}

	public class CustomError
	{
		public CustomError()
		{
		}
        
		public string	ErrorCode;
		public string	Type;
		public string	FileOnly;
		public string	Location;
	}

	[Serializable]
	public class DataBase
	{
		public string	db_name = null;
		public string	db_type = null;
		public string	db_server_id = null;
		public ArrayList db_users = new ArrayList();
	}

	/// <summary>
	/// The port is a string, so an empty or non-numeric value passes through unchecked.
	/// </summary>
	[Serializable]
	public class DBsAdmSet
	{
		public string db_type = null;
		public string admin_login = null;
		public string admin_passwd = null;
		public string ip = null;
		public string port = null;
	}

	[Serializable]
	public class DBUser
	{
		public string login = null;
		public string passwd = null;
	}
    
	[Serializable]
	public class Dsn
	{
		public Dsn()
		{
		}

		public string dom_id = null;
		public string name = null;
		public string driver = null;
		public string description = null;
		/// <summary>
		/// Starts as the text "false"; the connection string in cstring stays null until set.
		/// </summary>
		public string configured = "false";
		public string cstring = null;
	}

	public class DnsRecord
	{
		public DnsRecord()
		{
		}

		public string opt = null;
		public string type = null;
		public string host = null;
		public string displayHost = null;
		public string ip_val = null;
		public string displayVal = null;
	}

	public class DnsZone
	{
		/// <summary>
		/// Created once with the zone and exposed only through the getter, so callers can add or
		/// remove records but cannot replace or null the list.
		/// </summary>
		private ArrayList m_dnsRecords = new ArrayList();

		public DnsZone()
		{
		}
              
		/// <summary>
		/// Sets only the two names; ttl, refresh, retry, expire and minimum stay null, each paired
		/// with its own _unit string.
		/// </summary>
		public DnsZone(string name, string displayName)
		{
			this.name = name;
			this.displayName = displayName;
		}

		public ArrayList DnsRecords
		{
			get
			{
				return m_dnsRecords;
			}
		}

		public string name;
		public string displayName;
		public string email;
		public string status = null;
		public string type = null;
		public string ttl;
		public string ttl_unit = null;
		public string refresh;
		public string refresh_unit = null;
		public string retry;
		public string retry_unit= null;
		public string expire;
		public string expire_unit = null;
		public string minimum;
		public string minimum_unit = null;
	}

	/// <summary>
	/// Lists start empty and object references null; status has no initializer, while dns_zone,
	/// dns_type, htype and real_size start as "true", "master", "none" and "0".
	/// </summary>
	[Serializable]
	public class Domain
	{
		public Domain()
		{
		}

		public string cr_date= null;
		public string dom_name = null;
		public string displayName = null;
		public string status;
		public string dns_zone= "true";
		public string dns_type= "master";
		public string htype= "none";
		public string real_size="0";
		public DomainLimit dom_limits = null;
		public ArrayList dns_recs= new ArrayList();
		public Hosting dom_hosting = null;
		public ArrayList	dom_aliases= new ArrayList();
		public ArrayList	dom_services= new ArrayList();
		public MailSystem mail_sys = null;
		public ArrayList	data_bases= new ArrayList();
		public ArrayList	dom_users= new ArrayList();
		public SharedSslLink shared_ssl_link = null;
		public ArrayList	sub_domains= new ArrayList();
	}

	[Serializable]
	public class DomainAlias
	{
		public DomainAlias()
		{
		}

		public string name = null;
		public string display_name = null;
		/// <summary>
		/// Code that reads or writes this field gets an obsolete warning when built; the web, ftp
		/// and mail fields below are separate per-service values.
		/// </summary>
		[Obsolete]
		public string type="web_ftp";
		public string web = null;
		public string ftp = null;
		public string mail = null;
		public string status="0";
	}

	[Serializable]
	public class DomainLimit : Limit
	{
	}

	[Serializable]
	public class DomainService
	{
		public DomainService()
		{
		}

		public string type = null;
		public string status="0";
		/// <summary>
		/// Unmatched mail defaults to "bounce" and catch_addr to "0".
		/// </summary>
		public string nonexist_mail="bounce";
		public string catch_addr="0";
	}

	[Serializable]
	public class DomainTemplate : Template
	{
	}
   
	[Serializable]
	public class DomLevelUser
	{
		public DomLevelUser()
		{
		}
        
		public string	dom_id = null;
		/// <summary>
		/// Starts as "false"; the card and permission objects stay null until attached.
		/// </summary>
		public string	state="false";
		public string	passwd = null;
		public Card		usrCard = null;
		public Permission permission = null;
	}

	public class DomParam
	{
		public DomParam()
		{
		}

		public string param = null;
		public string val = null;
	}

	/// <summary>
	/// Has no members at all.
	/// </summary>
	[Serializable]
	public class Dummy
	{
		public Dummy()
		{
		}
	}

	public class Dump
	{
		/// <summary>
		/// The first read runs bool.Parse, which accepts "true" or "false" in any case with
		/// surrounding whitespace; null or text such as "yes" throws, the error goes to
		/// Logger.IgnoreError, and the result stays false. The parsed flag is set either way, so
		/// later edits to sharePDUsersPassword are ignored: "True" set before the first read gives
		/// true, but "true" set after a read still gives false.
		/// </summary>
		public bool SharePDUsersPassword
		{
			get
			{
				if (!m_sharePDUsersPasswordParsed)
				{
					try
					{
						m_sharePDUsersPassword = bool.Parse(sharePDUsersPassword);
					}
					catch(Exception ex)
					{
						Logger.IgnoreError(ex);
					}
					m_sharePDUsersPasswordParsed = true;
				}

				return m_sharePDUsersPassword;
			}
		}
		public string sharePDUsersPassword = "false";

		/// <summary>
		/// Caches for SharePDUsersPassword; once the first flag is true, the string field is never
		/// parsed again for this object.
		/// </summary>
		private bool m_sharePDUsersPasswordParsed = false;
		private bool m_sharePDUsersPassword = false;
	}

	[Serializable]
	public class Forwarding
	{
		public Forwarding()
		{
		}

		public string redirect = null;
		public IpAddress ip_addr = null;
	}

	public class FpseUser
	{
		public string login;
		public string password;
		public string password_type="plain";
	}

	public class FtpUser
	{
		public string login;
		public string password;
		public string home;
		public string canRead;
		public string canWrite;
		/// <summary>
		/// canRead and canWrite have no default and stay null until set, while password_type starts
		/// as "plain".
		/// </summary>
		public string password_type= "plain";
	}

	/// <summary>
	/// Shared by Hosting and SubDomain; script support flags start as "false", php_version as "4",
	/// managed_runtime_version as "1.1", and php_isapi as null.
	/// </summary>
	[Serializable]
	public class HostingBase
	{
		public HostingBase()
		{
		}

		public string miva = "false";
		public string ssi = "false";
		public string ssi_html = "false";
		public string php = "false";
		public string php_version = "4";
		public string php_isapi = null;
		public string cgi = "false";
		public string perl = "false";
		public string python = "false";
		public string coldfusion = "false";
		public string asp = "false";
		public string asp_dot_net = "false";
		public string managed_runtime_version = "1.1";
		public SysUser sys_usr = null;
		public Account acnt = null;
	}

	[Serializable]
	public class Hosting : HostingBase
	{
		public Hosting()
		{
		}

		public SubDomain sub_dom = null;
		/// <summary>
		/// Created empty, while sub_dom, hosting_ssl and ip_addr stay null until assigned.
		/// </summary>
		public ArrayList prt_dirs = new ArrayList();
		public HostingHttpSSL hosting_ssl = null;
		public IpAddress ip_addr = null;
		public string real_traffic = "0";
		public string fp = "false";
		public string fp_ssl = "false";
		public string fp_enable = "false";
		public string fp_adm = null;
		public string fp_pass = null;
		public string webstat = "none";
		public string at_domains = "false";
		public string ssl = "false";
	}

	[Serializable]
	public class HostingHttpSSL
	{
		public HostingHttpSSL()
		{
		}

		public SharedSslLink ssl_link = null;
	}

	[Serializable]
	public class IpAddress
	{
		public IpAddress()
		{
		}

		public string ip_address = null;
		/// <summary>
		/// The mask defaults to a /24 netmask and type to "shared"; ip_address itself starts null.
		/// </summary>
		public string mask = "255.255.255.0";
		public string iface = null;
		public string type = "shared";
	}

	public class LogRotation
	{
		public LogRotation()
		{
		}

		public string period_type = "by_time";
		/// <summary>
		/// Starts as String.Empty rather than null, as email does below, so a string method call on
		/// either field works before it is set.
		/// </summary>
		public string period = String.Empty;
		public string max_number_of_logfiles = "3";
		public string compress_enable = "false";
		public string email = String.Empty;
		public string turned_on = "false";
	}
    
	public class MailAlias
	{
		public MailAlias()
		{
		}

		public string alias = null;
	}

	public class MailBox
	{
		public MailBox()
		{
		}
        
		public string	mail_name = null;
		public string	cp_access="true";
		public string	manage_drweb="false";
		public string	manage_spamfilter="false";
		public string	postbox="false";
		public Account	account = null;
		public string	redirect="false";
		public string	redir_addr= null;
		public string	mail_group="false";
		public string	autoresponder="false";
		/// <summary>
		/// Holds the same "-1" text that Limit uses for mbox_quota.
		/// </summary>
		public string	mbox_quota="-1";
	}

	[Serializable]
	public class MailCatch
	{
		public MailCatch()
		{
		}

		public ArrayList parameters = new ArrayList();
	}

	[Serializable]
	public class MailGroup : MailBox
	{
		public MailGroup()
		{
		}

		/// <summary>
		/// Unlike most lists here this starts null, so it must be created before entries are added.
		/// </summary>
		public ArrayList redir_mails= null;
	}
    
	[Serializable]
	public class MailList
	{
		public MailList()
		{
		}

		public string dom_id = "0";
		public string name = null;
		public string status = "0";
	}
    
	public class MailListMember
	{
		public MailListMember()
		{
		}

		public string e_mail = null;
	}
    
	[Serializable]
	public class MailParam
	{
		public MailParam()
		{
		}

		public string mn_id="0";
		public string param= null;
		public string val= null;
	}

	[Serializable]
	public class MailRedir
	{
		public MailRedir()
		{
		}

		public string address = null;
	}

	public class MailRespond
	{
		public MailRespond()
		{
		}
              
		public string	cid_Attaches;
		public string	resp_name = null;
		public string	key_str = null;
		public string	key_where="no";
		public string	subject = null;
		public string	reply_to = null;
		public string	text = null;
		public string	respon="false";
		public string	ans_freq="10";
		public string	mem_limit="100";
	}

	[Serializable]
	public class MailSystem
	{
		public MailSystem()
		{
		}

		/// <summary>
		/// All three members start null; the mail lists are not created with the object.
		/// </summary>
		public ArrayList mails= null;
		public ArrayList mail_groups= null;
		public MailCatch mail_catch= null;
	}

	[Serializable]
	public class MigrModel76
	{
		/// <summary>
		/// Writes the archive next to the source, named after it with the extension removed, then
		/// deletes the source: "/tmp/dump.xml" becomes "/tmp/dump.tgz".
		/// </summary>
		public static void Pack(string FileName)
		{
			try
			{
				System.IO.FileInfo fi    = new System.IO.FileInfo(FileName);
				ForeignMigratorCore.TgzArchive    ga    = new ForeignMigratorCore.TgzArchive();
				ga.CreateTgzArchiveFromSingleFile(fi.DirectoryName+"/"+fi.Name.Replace(fi.Extension,"")+".tgz",FileName,false);
				// Runs only after the archive call returns, so if archiving throws, the source
				// file is kept and the exception goes to HandleException.
				fi.Delete();
			}
			catch(Exception e)
			{
				ForeignMigratorCore.Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Extracts into the archive's own directory and returns the path of structure.xml there
		/// without checking that the archive held it: "/data/x.tgz" yields "/data/structure.xml".
		/// </summary>
		public static string Unpack(string archiveFileName)
		{
			try
			{
				string arcDir = System.IO.Path.GetDirectoryName(archiveFileName);
				string structureFile = System.IO.Path.Combine(arcDir, "structure.xml");
				ForeignMigratorCore.TgzArchive    ga    = new ForeignMigratorCore.TgzArchive();
				ga.ExtractTgzArchiveContents(archiveFileName, arcDir);
				return structureFile;
			}
			catch(Exception e)
			{
				ForeignMigratorCore.Msc.HandleException(e, true, true);
			}
			// Reached only when extraction threw and HandleException returned, so callers must
			// handle a null path.
			return null;
		}
	}

	public class MimeType
	{
		public MimeType()
		{
		}
        
		public string extension = null;
		public string content_type = null;
	}

	[Serializable]
	public class Misc
	{
		public Misc()
		{
		}

		public string	param;
		/// <summary>
		/// Entry type for Admin.AddMisc; both fields start null.
		/// </summary>
		public string	val;
	}

	[Serializable]
	public class Parameter
	{
		public Parameter()
		{
		}
        
		public string	parameter = null;
		public string	value = null;
	}

	public class Performance
	{
		public Performance()
		{
		}

		public string bandwidth = null;
		public string max_connections = null;
	}
    
	[Serializable]
	public class Permission
	{
		public Permission()
		{
		}

		/// <summary>
		/// The pair type that DomLevelUser.permission refers to.
		/// </summary>
		public string permission = null;
		public string value = null;
	}

	[Serializable]
	public class PrDirUser
	{
		public PrDirUser()
		{
		}

		public string login = null;
		public Account account = null;
	}

	[Serializable]
	public class ProtectedDir
	{
		public ProtectedDir()
		{
		}

		public string non_ssl = "false";
		public string ssl = "false";
		public string realm = null;
		public string path = null;
		public string dom_type = null;
		/// <summary>
		/// Created empty; the non_ssl and ssl flags start as "false".
		/// </summary>
		public ArrayList users = new ArrayList();
	}
    
	public class PSAUtils
	{
		public PSAUtils()
		{
		}
              
		/// <summary>
		/// Doubles backslashes first, then puts a backslash before each semicolon; in the reverse
		/// order the added backslashes would be doubled too. Example: a;b\c becomes a\;b\\c. A null
		/// argument throws NullReferenceException.
		/// </summary>
		public static string escapeConString(string arg)
		{
			return arg.Replace("\\", "\\\\").Replace(";", "\\;");
		}

		/// <summary>
		/// Casts the AccountNumber column straight to string, so a DBNull or non-string value
		/// throws InvalidCastException and a missing column throws ArgumentException.
		/// </summary>
		public static string ConstructClientName(DataRow row)
		{
			return (string)row["AccountNumber"];
		}

	}
    
	[Serializable]
	public class Reseller : DomHolder
	{
		public Reseller()
		{
		}
	}

	public class RespAttach
	{
		public RespAttach()
		{
		}
        
		public string filename;
	}

	public class RespForward
	{
		public RespForward()
		{
		}
        
		public string address;
	}
    
	public class SAConf
	{
		public SAConf()
		{
		}
        
		public string flt_enabled;
		public string rw_subject_tag;
		public string hits_required;
		public string spam_action;
        
	}

	public class SAList
	{
		public SAList()
		{
		}
        
		public string pattern;
		public string color;
	}
    
	public class SAParam
	{
		public SAParam()
		{
		}
        
		public string name;
		public string value;
	}
    
    
	public class SharedSslLink
	{
		public SharedSslLink()
		{
		}

		public string	Name = null;
		/// <summary>
		/// RequireSsl starts as "false" and dom_type as "domain"; Name and target stay null.
		/// </summary>
		public string	RequireSsl="false";
		public string target = null;
		public string	dom_type="domain";
	}
    
	public class SubDomain : HostingBase
	{
		public SubDomain()
		{
		}
        
		public string	name = null;
		public string	www_root = null;
		public string	display_name = null;
		public string	sys_user_type="main";
		/// <summary>
		/// Defaults to "vrt_hst", while Domain.htype defaults to "none"; sys_user_type starts as
		/// "main".
		/// </summary>
		public string	htype="vrt_hst";
		public SharedSslLink shared_ssl_link = null; 
	}

	[Serializable]
	public class SysUser
	{
		public SysUser()
		{
		}

		public string	login = null;
		public string	home = null;
		public string	shell = null;
		/// <summary>
		/// The quota is the text "0", not a number.
		/// </summary>
		public string	quota="0";
	}

	[Serializable]
	public class TemplateData
	{
		public TemplateData()
		{
		}

		/// <summary>
		/// Sets both fields from the arguments; the parameterless constructor leaves them null.
		/// </summary>
		public TemplateData(string _name, string _value)
		{
			name = _name;
			value = _value;
		}

		public string name;
		public string value;
	}

	[Serializable]
	public class Templates
	{
		public Templates()
		{
		}
	}

	public class VirtualDirectory
	{
		public VirtualDirectory()
		{
		}
              
		public string name = null;
		public string path = null;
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
		/// A comma-separated list of default document names, built by joining two string literals.
		/// </summary>
		public string defaultDoc = "at_domains_index.html,Index.html,Index.htm,Index.cfm,"+
			"Index.shtml,Index.php,Index.php3,Index.asp,Index.aspx,Default.htm,Default.asp,Default.aspx";
		public string aspEnableParentPaths = "false";
		public string aspExecuteInMTA = "false";
		public string authAnonimous = "true";
		public string requireSSL = "false";
		/// <summary>
		/// Starts as "", while redirect and redirectToExactURL start null.
		/// </summary>
		public string scriptMaps = "";
		public string editable = "true";
		public string redirect = null;
		public string redirectToExactURL = null;
	}

	public class WebApp
	{
		public WebApp()
		{
		}
        
		public string	name;
		public string	status;
		public string	cid;
	}

	/// <summary>
	/// Carries the same script flags as HostingBase without deriving from it, and php_isapi starts
	/// as "false" here but null in HostingBase.
	/// </summary>
	public class WebUser
	{
		public WebUser()
		{
		}
        
		public string	asp="false";
		public string	asp_dot_net="false";
		public string	managed_runtime_version="1.1";
		public string	cgi="false";
		public string	perl="false";
		public string	php="false";
		public string	php_isapi="false";
		public string	python="false";
		public string	ssi="false";
		public string	ssi_html="false";
		public SysUser	sys_usr = null;
		public Account	acnt = null;
	}
}
