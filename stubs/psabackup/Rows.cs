// Stand-in for the target panel's psabackup library: the panel database rows the restore writes.
// Each class is one row of its table (DbObject.TableName); each m_<column> field one column.
using System;

namespace psabackup
{
	[Table("accounts")]
	public partial class account : DbObject
	{
		public string m_id;
		public string m_password;
		public string m_type;
	}

	[Table("anon_ftp")]
	public partial class anon_ftp : DbObject
	{
		public string m_bandwidth;
		public string m_display_login;
		public string m_dom_id;
		public string m_id;
		public string m_incoming;
		public string m_incoming_readable;
		public string m_incoming_subdirs;
		public string m_login_text;
		public string m_max_conn;
		public string m_quota;
		public string m_status;
	}

	[Table("Cards")]
	public partial class card : DbObject
	{
		public string m_address;
		public string m_city;
		public string m_companyName;
		public string m_country;
		public string m_email;
		public string m_fax;
		public string m_id;
		public string m_personalName;
		public string m_phone;
		public string m_state;
		public string m_zip;
	}

	[Table("certificates")]
	public partial class certificate : DbObject
	{
		public string m_ca_cert;
		public string m_ca_file;
		public string m_cert;
		public string m_cert_file;
		public string m_csr;
		public string m_id;
		public string m_name;
		public string m_pvt_key;
	}

	[Table("cf_dsn")]
	public partial class cf_dsn : DbObject
	{
		public string m_id;
		public string m_description;
		public string m_domain_id;
		public string m_driver_name;
		public string m_dsn_name;
	}

	[Table("cf_dsn_params")]
	public partial class cf_dsn_param : DbObject
	{
		public string m_cf_dsn_id;
		public string m_name;
		public string m_value;
	}

	[Table("cl_param")]
	public partial class cl_param : DbObject
	{
		public string m_cl_id;
		public string m_param;
		public string m_val;
	}

	[Table("clients")]
	public partial class client : DbObject
	{
		public string m_address;
		public string m_city;
		public string m_cname;
		public string m_country;
		public string m_cr_date;
		public string m_email;
		public string m_fax;
		public string m_id;
		public string m_limits_id;
		public string m_locale;
		public string m_login;
		public string m_passwd;
		public string m_pcode;
		public string m_perm_id;
		public string m_phone;
		public string m_pname;
		public string m_pool_id;
		public string m_state;
		public string m_status;
		public string m_tmpl_id;
	}

	[Table("custom_buttons")]
	public partial class custom_buttons : DbObject
	{
		public string m_conhelp;
		public string m_file;
		public string m_options;
		public string m_place;
		public string m_sort_key;
		public string m_text;
		public string m_url;
	}

	[Table("data_bases")]
	public partial class data_base : DbObject
	{
		public string m_db_server_id;
		public string m_dom_id;
		public string m_id;
		public string m_name;
		public string m_type;
	}

	[Table("db_users")]
	public partial class db_user : DbObject
	{
		public string m_db_id;
		public string m_login;
		public string m_passwd;
	}

	[Table("dns_recs")]
	public partial class dns_rec : DbObject
	{
		public string m_displayHost;
		public string m_displayVal;
		public string m_dns_zone_id;
		public string m_host;
		public string m_id;
		public string m_opt;
		public string m_time_stamp;
		public string m_type;
		public string m_val;
	}

	[Table("dns_zone")]
	public partial class dns_zone : DbObject
	{
		public string m_displayName;
		public string m_email;
		public string m_expire;
		public string m_expire_unit;
		public string m_id;
		public string m_minimum;
		public string m_minimum_unit;
		public string m_name;
		public string m_refresh;
		public string m_refresh_unit;
		public string m_retry;
		public string m_retry_unit;
		public string m_status;
		public string m_ttl;
		public string m_ttl_unit;
		public string m_type;
	}

	[Table("dom_level_usrs")]
	public partial class dom_level_usr : DbObject
	{
		public string m_card_id;
		public string m_dom_id;
		public string m_passwd;
		public string m_state;
	}

	[Table("dom_param")]
	public partial class dom_param : DbObject
	{
		public string m_dom_id;
		public string m_param;
		public string m_val;
	}

	[Table("domains")]
	public partial class domain : DbObject
	{
		public string m_cert_rep_id;
		public string m_cl_id;
		public string m_cr_date;
		public string m_displayName;
		public string m_dns_type;
		public string m_dns_zone;
		public string m_dns_zone_id;
		public string m_htype;
		public string m_id;
		public string m_limits_id;
		public string m_name;
		public string m_real_size;
		public string m_status;
	}

	[Table("domain_aliases")]
	public partial class domain_alias : DbObject
	{
		public string m_displayName;
		public string m_dns_zone_id;
		public string m_dom_id;
		public string m_mail;
		public string m_name;
		public string m_status;
		public string m_type;
		public string m_web;
	}

	[Table("DomainServices")]
	public partial class domainservice : DbObject
	{
		public string m_dom_id;
		public string m_parameters_id;
		public string m_status;
		public string m_type;
	}

	[Table("odbc_dsn")]
	public partial class dsn : DbObject
	{
		public string m_configured;
		public string m_cstring;
		public string m_description;
		public string m_dom_id;
		public string m_driver;
		public string m_name;
	}

	[Table("forwarding")]
	public partial class forwarding : DbObject
	{
		public string m_dom_id;
		public string m_ip_address_id;
		public string m_redirect;
	}

	[Table("fpse_users")]
	public partial class fpse_user : DbObject
	{
		public string m_dom_id;
		public string m_sys_user_id;
	}

	[Table("ftp_users")]
	public partial class ftp_user : DbObject
	{
		public string m_dom_id;
		public string m_permission;
		public string m_sys_user_id;
	}

	[Table("hosting")]
	public partial class hosting : DbObject
	{
		public string m_asp;
		public string m_asp_dot_net;
		public string m_at_domains;
		public string m_cgi;
		public string m_coldfusion;
		public string m_dom_id;
		public string m_fp;
		public string m_fp_adm;
		public string m_fp_enable;
		public string m_fp_pass;
		public string m_fp_ssl;
		public string m_ip_address_id;
		public string m_managed_runtime_version;
		public string m_miva;
		public string m_perl;
		public string m_php;
		public string m_php_isapi;
		public string m_php_version;
		public string m_python;
		public string m_real_traffic;
		public string m_ssi;
		public string m_ssi_html;
		public string m_ssl;
		public string m_sys_user_id;
		public string m_webstat;
	}

	[Table("ip_addresses")]
	public partial class ip_address : DbObject
	{
		public string m_id;
		public string m_iface;
		public string m_ip_address;
		public string m_mask;
		public string m_ssl_certificate_id;
		public string m_type;
	}

	[Table("limits")]
	public partial class limit : DbObject
	{
		public string m_id;
		public string m_limit_name;
		public string m_value;
	}

	[Table("log_rotation")]
	public partial class log_rotation : DbObject
	{
		public string m_compress_enable;
		public string m_email;
		public string m_id;
		public string m_max_number_of_logfiles;
		public string m_period;
		public string m_period_type;
		public string m_turned_on;
	}

	[Table("mail")]
	public partial class mail : DbObject
	{
		public string m_account_id;
		public string m_autoresponder;
		public string m_cp_access;
		public string m_dom_id;
		public string m_id;
		public string m_mail_group;
		public string m_mail_name;
		public string m_mbox_quota;
		public string m_perm_id;
		public string m_postbox;
		public string m_redir_addr;
		public string m_redirect;
	}

	[Table("mail_aliases")]
	public partial class mail_alias : DbObject
	{
		public string m_alias;
		public string m_mn_id;
	}

	[Table("mail_redir")]
	public partial class mail_redir : DbObject
	{
		public string m_address;
		public string m_mn_id;
	}

	[Table("mail_resp")]
	public partial class mail_resp : DbObject
	{
		public string m_ans_freq;
		public string m_id;
		public string m_key_where;
		public string m_keystr;
		public string m_mem_limit;
		public string m_mn_id;
		public string m_reply_to;
		public string m_resp_name;
		public string m_resp_on;
		public string m_subject;
		public string m_text;
	}

	[Table("MailLists")]
	public partial class maillist : DbObject
	{
		public string m_dom_id;
		public string m_name;
		public string m_status;
	}

	[Table("misc")]
	public partial class misc : DbObject
	{
		public string m_param;
		public string m_val;
	}

	[Table("mn_param")]
	public partial class mn_param : DbObject
	{
		public string m_mn_id;
		public string m_param;
		public string m_val;
	}

	[Table("Parameters")]
	public partial class parameter : DbObject
	{
		public string m_id;
		public string m_parameter;
		public string m_value;
	}

	[Table("pd_users")]
	public partial class pd_user : DbObject
	{
		public string m_account_id;
		public string m_login;
		public string m_passwd;
		public string m_pd_id;
	}

	[Table("Permissions")]
	public partial class permission : DbObject
	{
		public string m_id;
		public string m_permission;
		public string m_value;
	}

	[Table("protected_dirs")]
	public partial class protected_dir : DbObject
	{
		public string m_dom_id;
		public string m_dom_type;
		public string m_id;
		public string m_non_ssl;
		public string m_path;
		public string m_realm;
		public string m_ssl;
	}

	[Table("resp_attach")]
	public partial class resp_attach : DbObject
	{
		public string m_filename;
		public string m_rn_id;
	}

	[Table("resp_forward")]
	public partial class resp_forward : DbObject
	{
		public string m_address;
		public string m_rn_id;
	}

	[Table("sa_conf")]
	public partial class sa_conf : DbObject
	{
		public string m_flt_enabled;
		public string m_hits_required;
		public string m_id;
		public string m_mailname;
		public string m_rw_subject_tag;
		public string m_spam_action;
	}

	[Table("sa_list")]
	public partial class sa_list : DbObject
	{
		public string m_color;
		public string m_mailname;
		public string m_pattern;
	}

	[Table("sa_params")]
	public partial class sa_param : DbObject
	{
		public string m_conf_id;
		public string m_name;
		public string m_value;
	}

	[Table("shared_ssl_links")]
	public partial class shared_ssl_link : DbObject
	{
		public string m_dom_id;
		public string m_dom_type;
		public string m_name;
		public string m_require_ssl;
		public string m_target;
	}

	[Table("subdomains")]
	public partial class subdomain : DbObject
	{
		public string m_asp;
		public string m_asp_dot_net;
		public string m_cgi;
		public string m_coldfusion;
		public string m_displayName;
		public string m_dom_id;
		public string m_htype;
		public string m_id;
		public string m_managed_runtime_version;
		public string m_miva;
		public string m_name;
		public string m_perl;
		public string m_php;
		public string m_php_isapi;
		public string m_php_version;
		public string m_python;
		public string m_ssi;
		public string m_ssi_html;
		public string m_sys_user_id;
		public string m_sys_user_type;
		public string m_www_root;
	}

	[Table("sys_users")]
	public partial class sys_user : DbObject
	{
		public string m_account_id;
		public string m_home;
		public string m_id;
		public string m_login;
		public string m_quota;
		public string m_shell;
	}

	[Table("templates")]
	public partial class template : DbObject
	{
		public string m_id;
		public string m_name;
	}

	[Table("tmpldata")]
	public partial class tmpldata : DbObject
	{
		public string m_element;
		public string m_tmpl_id;
		public string m_value;
	}

	[Table("web_users")]
	public partial class web_user : DbObject
	{
		public string m_asp;
		public string m_asp_dot_net;
		public string m_cgi;
		public string m_dom_id;
		public string m_managed_runtime_version;
		public string m_perl;
		public string m_php;
		public string m_php_isapi;
		public string m_python;
		public string m_ssi;
		public string m_ssi_html;
		public string m_sys_user_id;
	}

	[Table("webapps")]
	public partial class webapp : DbObject
	{
		public string m_name;
		public string m_status;
	}
}
