/*
 * Converts objects from the MigrModels76 namespace into psabackup objects, and a few into
 * ForeignMigratorCore objects. Each public static method allocates a fresh target, copies the
 * fields of one source object and returns the target. String values pass through fromBase64String,
 * which decodes a value only when it carries the "base64:" prefix. Four methods (TemplateData,
 * Limit, ClientPermission and DomainServiceParameter) receive a FieldInfo and turn a single
 * reflected field into a name/value pair through GetFieldValue, which handles only string and
 * Int64 fields; IsTypeAllowed tests exactly that condition, so callers can filter fields before
 * converting them. No fields are shared between calls, and each method depends only on its
 * arguments.
 */
using System;
using System.Text;
using System.Reflection;
using System.Collections;
using psabackup;
using ForeignMigratorCore;
using MigrModels76;

namespace Restore76Exp
{
    /// <summary>
    /// Stateless holder of converters with no fields, so calls can be made in any order and each
    /// result is a new object handed to the caller. A null source field usually leaves the matching
    /// target field as the target's constructor left it.
    /// </summary>
    public class MigrModel76toPsaBackup
    {    	 
        /// <summary>
        /// Only the template's name is carried over, and a null tmpl_name leaves m_name as
        /// constructed. The template's individual settings are turned into separate tmpldata
        /// entries by TemplateData, one reflected field per call.
        /// </summary>
        public static psabackup.template Template(Template templateObj)
        {
            psabackup.template newObj = new psabackup.template();

            if ((templateObj.tmpl_name != null))
            {
                newObj.m_name = fromBase64String(templateObj.tmpl_name);
            }
			
            return newObj;
        }

        /// <summary>
        /// Produces one element/value pair from the template field described by fieldInfo:
        /// m_element receives the field's name and m_value its decoded string or formatted Int64.
        /// Any other field type makes GetFieldValue throw, so fields should be screened with
        /// IsTypeAllowed first. A null string field leaves m_value as constructed.
        /// </summary>
        public static psabackup.tmpldata TemplateData(Template templateObj, FieldInfo fieldInfo)
        {
            psabackup.tmpldata newObj = new psabackup.tmpldata();

			GetFieldValue(templateObj, fieldInfo, out newObj.m_element, ref newObj.m_value);
			
            return newObj;
        }

        /// <summary>
        /// The parameter name is copied verbatim and only the value goes through fromBase64String,
        /// so a prefixed name would keep its "base64:" form.
        /// </summary>
        public static psabackup.misc Misc(Misc miscObj)
        {
            psabackup.misc newObj = new psabackup.misc();

            if ((miscObj.param != null))
            {
                newObj.m_param = miscObj.param;
            }

            if ((miscObj.val != null))
            {
                newObj.m_val = fromBase64String(miscObj.val);
            }

            return newObj;
        }

        /// <summary>
        /// Each contact and login field is decoded independently when present, and the fields do
        /// not depend on each other. post_code is the one source field whose target has a different
        /// name, m_pcode. The password is carried over as stored after decoding, with no hashing or
        /// checks here.
        /// </summary>
        public static psabackup.client Client(Client clientObj)
        {
            psabackup.client newObj = new psabackup.client();
			
            if ((clientObj.address != null))
            {
                newObj.m_address = fromBase64String(clientObj.address);
            }

            if ((clientObj.city != null))
            {
                newObj.m_city = fromBase64String(clientObj.city);
            }

            if ((clientObj.cname != null))
            {
                newObj.m_cname = fromBase64String(clientObj.cname);
            }

            if ((clientObj.country != null))
            {
                newObj.m_country = fromBase64String(clientObj.country);
            }

            if ((clientObj.cr_date != null))
            {
                newObj.m_cr_date = fromBase64String(clientObj.cr_date);
            }

            if ((clientObj.email != null))
            {
                newObj.m_email = fromBase64String(clientObj.email);
            }

            if ((clientObj.fax != null))
            {
                newObj.m_fax = fromBase64String(clientObj.fax);
            }

            if ((clientObj.locale != null))
            {
                newObj.m_locale = fromBase64String(clientObj.locale);
            }

            if ((clientObj.login != null))
            {
                newObj.m_login = fromBase64String(clientObj.login);
            }

            if ((clientObj.passwd != null))
            {
                newObj.m_passwd = fromBase64String(clientObj.passwd);
            }

            if ((clientObj.post_code != null))
            {
                newObj.m_pcode = fromBase64String(clientObj.post_code);
            }

            if ((clientObj.phone != null))
            {
                newObj.m_phone = fromBase64String(clientObj.phone);
            }

            if ((clientObj.pname != null))
            {
                newObj.m_pname = fromBase64String(clientObj.pname);
            }

            if ((clientObj.state != null))
            {
                newObj.m_state = fromBase64String(clientObj.state);
            }

            if ((clientObj.status != null))
            {
                newObj.m_status = fromBase64String(clientObj.status);
            }

            return newObj;
        }

        /// <summary>
        /// All four interface and address fields are decoded when present. Nothing checks that the
        /// address and mask parse or belong together; they stay plain strings.
        /// </summary>
        public static psabackup.ip_address IpAddress(IpAddress ipAddress)
        {
            psabackup.ip_address newObj = new psabackup.ip_address();

            if ((ipAddress.iface != null))
            {
                newObj.m_iface = fromBase64String(ipAddress.iface);
            }

            if ((ipAddress.ip_address != null))
            {
                newObj.m_ip_address = fromBase64String(ipAddress.ip_address);
            }

            if ((ipAddress.mask != null))
            {
                newObj.m_mask =  fromBase64String(ipAddress.mask);
            }

            if ((ipAddress.type != null))
            {
                newObj.m_type = fromBase64String(ipAddress.type);
            }

            return newObj;
        }

        /// <summary>
        /// Uses the same reflected-field pattern as TemplateData, with the field name going into
        /// m_limit_name. Example: an Int64 field holding 100 gives m_value "100", while a string
        /// field is passed through fromBase64String.
        /// </summary>
        public static psabackup.limit Limit(Limit limitObj, FieldInfo fieldInfo)
        {
            psabackup.limit newObj = new psabackup.limit();

			GetFieldValue(limitObj, fieldInfo, out newObj.m_limit_name, ref newObj.m_value);
			
			return newObj;
        }

        /// <summary>
        /// Reflected-field pattern again: the name of the field described by fieldInfo becomes
        /// m_permission and its value m_value, both taken from the clientPermission object.
        /// </summary>
        public static psabackup.permission ClientPermission(ClientPermission clientPermission, FieldInfo fieldInfo)
        {
            psabackup.permission newObj = new psabackup.permission();

			GetFieldValue(clientPermission, fieldInfo, out newObj.m_permission, ref newObj.m_value);
			
			return newObj;
        }

        /// <summary>
        /// Unlike Misc, nothing is null-checked: a null val passes through fromBase64String and
        /// comes back as null, and a null param is assigned as null. clientParam itself must not be
        /// null.
        /// </summary>
        public static psabackup.cl_param ClientParameter(ClientParameter clientParam)
        {
            psabackup.cl_param newObj = new psabackup.cl_param();

            newObj.m_param = clientParam.param;
            newObj.m_val = fromBase64String(clientParam.val);

            return newObj;
        }

        /// <summary>
        /// Every domain attribute is decoded when present, and dom_name maps to m_name. real_size
        /// is kept as a decoded string; nothing parses it as a number.
        /// </summary>
        public static psabackup.domain Domain(Domain domainObj)
        {
            psabackup.domain newObj = new psabackup.domain();

            if ((domainObj.cr_date != null))
            {
                newObj.m_cr_date = fromBase64String(domainObj.cr_date);
            }

            if ((domainObj.displayName != null))
            {
                newObj.m_displayName = fromBase64String(domainObj.displayName);
            }

            if ((domainObj.dns_type != null))
            {
                newObj.m_dns_type = fromBase64String(domainObj.dns_type);
            }

            if ((domainObj.dns_zone != null))
            {
                newObj.m_dns_zone = fromBase64String(domainObj.dns_zone);
            }

            if ((domainObj.htype != null))
            {
                newObj.m_htype = fromBase64String(domainObj.htype);
            }

            if ((domainObj.dom_name != null))
            {
                newObj.m_name = fromBase64String(domainObj.dom_name);
            }

            if ((domainObj.real_size != null))
            {
                newObj.m_real_size = fromBase64String(domainObj.real_size);
            }

            if ((domainObj.status != null))
            {
                newObj.m_status = fromBase64String(domainObj.status);
            }

            return newObj;
        }

        /// <summary>
        /// Same as ClientParameter: the name is copied raw, the value decoded, and neither is
        /// null-checked, so nulls pass straight through.
        /// </summary>
        public static psabackup.dom_param DomainParameter(DomParam domParam)
        {
            psabackup.dom_param newObj = new psabackup.dom_param();

            newObj.m_param = domParam.param;
            newObj.m_val = fromBase64String(domParam.val);

            return newObj;
        }

        /// <summary>
        /// Decodes the alias names, then sets the type either from the web, ftp and mail flags or,
        /// when none of those flags has text, from the decoded type field.
        /// </summary>
        public static psabackup.domain_alias DomainAlias(DomainAlias domainAlias)
        {
            psabackup.domain_alias newObj = new psabackup.domain_alias();

            if ((domainAlias.display_name != null))
            {
                newObj.m_displayName = fromBase64String(domainAlias.display_name);
            }

            if ((domainAlias.name != null))
            {
                newObj.m_name = fromBase64String(domainAlias.name);
            }

            // A flag counts as present only if it is non-null and non-empty. The flags are read
            // raw, without fromBase64String, so their stored text is compared directly.
            bool webLogical = (domainAlias.web != null) && (domainAlias.web != String.Empty);
            bool ftpLogical = (domainAlias.ftp != null) && (domainAlias.ftp != String.Empty);
            bool mailLogical = (domainAlias.mail != null) && (domainAlias.mail != String.Empty);
            // If any flag is present, the type is derived from the flags and the alias's own type
            // field is ignored entirely.
            if (webLogical || ftpLogical || mailLogical)
            {
                string newType = null;
                // Mail takes precedence: a mail flag equal to "true" in any letter case gives
                // "full" whatever web and ftp say. Because && binds tighter than ||, the next test
                // means web is true or ftp is true. Example: web "True", ftp "false", mail "false"
                // gives "web_ftp".
                if (mailLogical == true && domainAlias.mail.ToLower() == "true")
                {
                    newType = "full";
                }
                else if (webLogical == true && domainAlias.web.ToLower() == "true" || 
                    ftpLogical == true && domainAlias.ftp.ToLower() == "true")
                {
                    newType = "web_ftp";
                }
                // When flags are present but none equals "true", for example all three are
                // "false", newType is still null and m_type is set to null instead of being left
                // as constructed.
                newObj.m_type = newType;
            }
            else
            {
                if ((domainAlias.type != null))
                {
                    newObj.m_type = fromBase64String(domainAlias.type);
                }
            }

            return newObj;
        }

        /// <summary>
        /// Copies every scripting, FrontPage, statistics and SSL setting of the hosting when
        /// present, decoding each one. Values are kept as strings, and none is parsed or validated
        /// here.
        /// </summary>
        public static psabackup.hosting Hosting(Hosting hostingObj)
        {
            psabackup.hosting newObj = new psabackup.hosting();

            if ((hostingObj.asp != null))
            {
                newObj.m_asp = fromBase64String(hostingObj.asp);
            }

            if ((hostingObj.asp_dot_net != null))
            {
                newObj.m_asp_dot_net = fromBase64String(hostingObj.asp_dot_net);
            }

            if ((hostingObj.managed_runtime_version != null))
            {
                newObj.m_managed_runtime_version = fromBase64String(hostingObj.managed_runtime_version);
            }

            if ((hostingObj.at_domains != null))
            {
                newObj.m_at_domains = fromBase64String(hostingObj.at_domains);
            }

            if ((hostingObj.cgi != null))
            {
                newObj.m_cgi = fromBase64String(hostingObj.cgi);
            }

            if ((hostingObj.coldfusion != null))
            {
                newObj.m_coldfusion = fromBase64String(hostingObj.coldfusion);
            }

            if ((hostingObj.fp != null))
            {
                newObj.m_fp = fromBase64String(hostingObj.fp);
            }

            if ((hostingObj.fp_adm != null))
            {
                newObj.m_fp_adm = fromBase64String(hostingObj.fp_adm);
            }

            if ((hostingObj.fp_enable != null))
            {
                newObj.m_fp_enable = fromBase64String(hostingObj.fp_enable);
            }

            if ((hostingObj.fp_pass != null))
            {
                newObj.m_fp_pass = fromBase64String(hostingObj.fp_pass);
            }

            if ((hostingObj.fp_ssl != null))
            {
                newObj.m_fp_ssl = fromBase64String(hostingObj.fp_ssl);
            }

            if ((hostingObj.perl != null))
            {
                newObj.m_perl = fromBase64String(hostingObj.perl);
            }

            if ((hostingObj.php != null))
            {
                newObj.m_php = fromBase64String(hostingObj.php);
            }

            if ((hostingObj.php_isapi != null))
            {
                newObj.m_php_isapi = fromBase64String(hostingObj.php_isapi);
            }

            if ((hostingObj.python != null))
            {
                newObj.m_python = fromBase64String(hostingObj.python);
            }

            if ((hostingObj.real_traffic != null))
            {
                newObj.m_real_traffic = fromBase64String(hostingObj.real_traffic);
            }

            if ((hostingObj.ssi != null))
            {
                newObj.m_ssi = fromBase64String(hostingObj.ssi);
            }

            if ((hostingObj.ssi_html != null))
            {
                newObj.m_ssi_html = fromBase64String(hostingObj.ssi_html);
            }

            if ((hostingObj.webstat != null))
            {
                newObj.m_webstat = fromBase64String(hostingObj.webstat);
            }

            if ((hostingObj.ssl != null))
            {
                newObj.m_ssl = fromBase64String(hostingObj.ssl);
            }

            return newObj;
        }

        /// <summary>
        /// The quota must also be non-empty before it is copied, so an empty quota leaves m_quota
        /// as constructed. An empty home, login or shell is still copied, as an empty string.
        /// </summary>
        public static psabackup.sys_user SysUser(MigrModels76.SysUser sysUser)
        {
            psabackup.sys_user newObj = new psabackup.sys_user();

            if ((sysUser.home != null))
            {
                newObj.m_home = fromBase64String(sysUser.home);
            }

            if ((sysUser.login != null))
            {
                newObj.m_login = fromBase64String(sysUser.login);
            }

            if ((sysUser.quota != null) && sysUser.quota != String.Empty)
            {
                newObj.m_quota = fromBase64String(sysUser.quota);
            }

            if ((sysUser.shell != null))
            {
                newObj.m_shell = fromBase64String(sysUser.shell);
            }

            return newObj;
        }

        /// <summary>
        /// Builds a sys_user for an FTP user from home and login only; quota and shell are not set.
        /// A null argument raises ArgumentNullException before any field is read.
        /// </summary>
        public static psabackup.sys_user SysUser(FtpUser ftpUser)
        {
            if (ftpUser == null)
                throw new ArgumentNullException("ftpUser");

            psabackup.sys_user newObj = new psabackup.sys_user();

            if ((ftpUser.home != null))
            {
                newObj.m_home = fromBase64String(ftpUser.home);
            }

            if ((ftpUser.login != null))
            {
                newObj.m_login = fromBase64String(ftpUser.login);
            }

            return newObj;
        }

        /// <summary>
        /// Only the login is carried over; home, quota and shell are left as constructed. A null
        /// argument raises ArgumentNullException.
        /// </summary>
        public static psabackup.sys_user SysUser(FpseUser fpseUser)
        {
            if (fpseUser == null)
                throw new ArgumentNullException("fpseUser");

            psabackup.sys_user newObj = new psabackup.sys_user();
            if ((fpseUser.login != null))
            {
                newObj.m_login = fromBase64String(fpseUser.login);
            }

            return newObj;
        }


        /// <summary>
        /// Decodes the password and its type, each independently, so an account can come out with a
        /// password but no type, or a type but no password.
        /// </summary>
        public static psabackup.account Account(Account accountObj)
		{    	
			psabackup.account newObj = new psabackup.account();

            if ((accountObj.password != null))
            {
                newObj.m_password = fromBase64String(accountObj.password);
            }

            if ((accountObj.type != null))
            {
                newObj.m_type = fromBase64String(accountObj.type);
            }

            return newObj;
        }

        /// <summary>
        /// Account for an FTP user: the password type comes from password_type. A null argument
        /// raises ArgumentNullException.
        /// </summary>
        public static psabackup.account Account(FtpUser ftpUser)
        {
            if (ftpUser == null)
                throw new ArgumentNullException("ftpUser");

            psabackup.account newObj = new psabackup.account();

            if ((ftpUser.password != null))
            {
                newObj.m_password = fromBase64String(ftpUser.password);
            }

            if ((ftpUser.password_type != null))
            {
                newObj.m_type = fromBase64String(ftpUser.password_type);
            }

            return newObj;
        }

        /// <summary>
        /// Mirrors the FtpUser overload field for field, taking password and password_type from the
        /// FrontPage user. A null argument raises ArgumentNullException.
        /// </summary>
        public static psabackup.account Account(FpseUser fpseUser)
        {
            if (fpseUser == null)
                throw new ArgumentNullException("fpseUser");

            psabackup.account newObj = new psabackup.account();

            if ((fpseUser.password != null))
            {
                newObj.m_password = fromBase64String(fpseUser.password);
            }

            if ((fpseUser.password_type != null))
            {
                newObj.m_type = fromBase64String(fpseUser.password_type);
            }

            return newObj;
        }

        /// <summary>
        /// Carries only the status and type of the service. Its other fields are converted one at a
        /// time by DomainServiceParameter.
        /// </summary>
        public static psabackup.domainservice DomainService(DomainService domainService)
        {
            psabackup.domainservice newObj = new psabackup.domainservice();

            if ((domainService.status != null))
            {
                newObj.m_status = fromBase64String(domainService.status);
            }

            if ((domainService.type != null))
            {
                newObj.m_type = fromBase64String(domainService.type);
            }

            return newObj;
        }

        /// <summary>
        /// Reflected-field pattern: the name of the field described by fieldInfo becomes
        /// m_parameter and its decoded or formatted value m_value.
        /// </summary>
        public static psabackup.parameter DomainServiceParameter(DomainService domainService, FieldInfo fieldInfo)
        {
            psabackup.parameter newObj = new psabackup.parameter();

			GetFieldValue(domainService, fieldInfo, out newObj.m_parameter, ref newObj.m_value);
			
			return newObj;
        }

        /// <summary>
        /// dom_id is decoded as a string like the other fields; nothing here checks that it refers
        /// to an existing domain.
        /// </summary>
        public static psabackup.dom_level_usr DomLevelUser(DomLevelUser domLevelUser)
        {
            psabackup.dom_level_usr newObj = new psabackup.dom_level_usr();

            if ((domLevelUser.dom_id != null))
            {
                newObj.m_dom_id = fromBase64String(domLevelUser.dom_id);
            }

            if ((domLevelUser.passwd != null))
            {
                newObj.m_passwd = fromBase64String(domLevelUser.passwd);
            }

            if ((domLevelUser.state != null))
            {
                newObj.m_state = fromBase64String(domLevelUser.state);
            }

            return newObj;
        }

        /// <summary>
        /// Copies each of the card's ten contact fields, decoding any value that is present.
        /// </summary>
        public static psabackup.card Card(Card usrCard)
        {
            psabackup.card newObj = new psabackup.card();

            if ((usrCard.address != null))
            {
                newObj.m_address = fromBase64String(usrCard.address);
            }

            if ((usrCard.city != null))
            {
                newObj.m_city = fromBase64String(usrCard.city);
            }

            if ((usrCard.companyName != null))
            {
                newObj.m_companyName = fromBase64String(usrCard.companyName);
            }

            if ((usrCard.country != null))
            {
                newObj.m_country = fromBase64String(usrCard.country);
            }

            if ((usrCard.email != null))
            {
                newObj.m_email = fromBase64String(usrCard.email);
            }

            if ((usrCard.fax != null))
            {
                newObj.m_fax = fromBase64String(usrCard.fax);
            }

            if ((usrCard.personalName != null))
            {
                newObj.m_personalName = fromBase64String(usrCard.personalName);
            }

            if ((usrCard.phone != null))
            {
                newObj.m_phone = fromBase64String(usrCard.phone);
            }

            if ((usrCard.state != null))
            {
                newObj.m_state = fromBase64String(usrCard.state);
            }

            if ((usrCard.zip != null))
            {
                newObj.m_zip = fromBase64String(usrCard.zip);
            }

            return newObj;
        }

        /// <summary>
        /// Name and RequireSsl are the mixed-case source fields; each maps to a lower-case target
        /// field, m_name and m_require_ssl.
        /// </summary>
        public static psabackup.shared_ssl_link SharedSSLLink(SharedSslLink sharedSslLink)
        {
            psabackup.shared_ssl_link newObj = new psabackup.shared_ssl_link();

            if ((sharedSslLink.dom_type != null))
            {
                newObj.m_dom_type = fromBase64String(sharedSslLink.dom_type);
            }

            if ((sharedSslLink.Name != null))
            {
                newObj.m_name = fromBase64String(sharedSslLink.Name);
            }

            if ((sharedSslLink.RequireSsl != null))
            {
                newObj.m_require_ssl = fromBase64String(sharedSslLink.RequireSsl);
            }

            if ((sharedSslLink.target != null))
            {
                newObj.m_target = fromBase64String(sharedSslLink.target);
            }

            return newObj;
        }
		
		/// <summary>
		/// db_name maps to m_name and db_type to m_type; both are decoded when present.
		/// </summary>
		public static psabackup.data_base DataBase(DataBase dataBase)
        {
            psabackup.data_base newObj = new psabackup.data_base();

            if ((dataBase.db_name != null))
            {
                newObj.m_name = fromBase64String(dataBase.db_name);
            }

            if ((dataBase.db_type != null))
            {
                newObj.m_type = fromBase64String(dataBase.db_type);
            }

            return newObj;
        }
		
		/// <summary>
		/// The descriptive zone fields are decoded when present. The five timing values below
		/// follow a separate rule for their units.
		/// </summary>
		public static psabackup.dns_zone DnsZone(DnsZone dnsZone)
        {
            psabackup.dns_zone newObj = new psabackup.dns_zone();

            if ((dnsZone.name != null))
            {
                newObj.m_name = fromBase64String(dnsZone.name);
            }

            if ((dnsZone.displayName != null))
            {
                newObj.m_displayName = fromBase64String(dnsZone.displayName);
            }

            if ((dnsZone.email != null))
            {
                newObj.m_email = fromBase64String(dnsZone.email);			
            }

            if ((dnsZone.status != null))
            {
                newObj.m_status = fromBase64String(dnsZone.status);
            }

            if ((dnsZone.type != null))
            {
                newObj.m_type = fromBase64String(dnsZone.type);
            }

            // The timing values are decoded without null checks; fromBase64String returns null for
            // null, so a missing ttl sets m_ttl to null. Each unit is copied verbatim and only
            // when non-empty, so an empty unit leaves its target unit as constructed. The same
            // pattern repeats for refresh, retry, expire and minimum.
            newObj.m_ttl = fromBase64String(dnsZone.ttl);
            if ((dnsZone.ttl_unit != null) && dnsZone.ttl_unit != String.Empty)
            {
                newObj.m_ttl_unit = dnsZone.ttl_unit;
            }

            newObj.m_refresh = fromBase64String(dnsZone.refresh);
            if ((dnsZone.refresh_unit != null) && dnsZone.refresh_unit != String.Empty)
            {
                newObj.m_refresh_unit = dnsZone.refresh_unit;
            }

            newObj.m_retry = fromBase64String(dnsZone.retry);
            if ((dnsZone.retry_unit != null) && dnsZone.retry_unit != String.Empty)
            {
                newObj.m_retry_unit = dnsZone.retry_unit;
            }

            newObj.m_expire = fromBase64String(dnsZone.expire);
            if ((dnsZone.expire_unit != null) && dnsZone.expire_unit != String.Empty)
            {
                newObj.m_expire_unit = dnsZone.expire_unit;
            }

            newObj.m_minimum = fromBase64String(dnsZone.minimum);
            if ((dnsZone.minimum_unit != null) && dnsZone.minimum_unit != String.Empty)
            {
                newObj.m_minimum_unit = dnsZone.minimum_unit;
            }

            return newObj;
        }
		
		/// <summary>
		/// Decodes host, opt, type and value, and fills the display forms from their raw
		/// counterparts when the source has no display form of its own.
		/// </summary>
		public static psabackup.dns_rec DnsRecord(DnsRecord dnsRecord)
        {
            psabackup.dns_rec newObj = new psabackup.dns_rec();

            if ((dnsRecord.host != null))
            {
                newObj.m_host = fromBase64String(dnsRecord.host);
            }

            // The fallback reads newObj.m_host, so the host must be converted first. If host was
            // null as well, m_displayHost receives whatever m_host was constructed with.
            if ((dnsRecord.displayHost != null))
            {
                newObj.m_displayHost = fromBase64String(dnsRecord.displayHost);
            }
            else
            {
                newObj.m_displayHost = newObj.m_host;
            }

            if ((dnsRecord.opt != null))
            {
                newObj.m_opt = fromBase64String(dnsRecord.opt);			
            }

            if ((dnsRecord.type != null))
            {
                newObj.m_type = fromBase64String(dnsRecord.type);
            }

            // ip_val is the source of m_val, and that decoded value is the fallback for
            // m_displayVal below, so this step must run before that one.
            if ((dnsRecord.ip_val != null))
            {
                newObj.m_val = fromBase64String(dnsRecord.ip_val);
            }

            if ((dnsRecord.displayVal != null))
            {
                newObj.m_displayVal = fromBase64String(dnsRecord.displayVal);
            }
            else
            {
                newObj.m_displayVal = newObj.m_val;
            }

            return newObj;
        }		
		
		
		/// <summary>
		/// Copies each scripting, naming, system-user and web-root setting of the subdomain when
		/// present, decoding each value.
		/// </summary>
		public static psabackup.subdomain SubDomain(SubDomain subDomain)
        {
            psabackup.subdomain newObj = new psabackup.subdomain();

            if ((subDomain.asp != null))
            {
                newObj.m_asp = fromBase64String(subDomain.asp);
            }

            if ((subDomain.asp_dot_net != null))
            {
                newObj.m_asp_dot_net = fromBase64String(subDomain.asp_dot_net);
            }

            if ((subDomain.managed_runtime_version != null))
            {
                newObj.m_managed_runtime_version = fromBase64String(subDomain.managed_runtime_version);
            }

            if ((subDomain.cgi != null))
            {
                newObj.m_cgi = fromBase64String(subDomain.cgi);
            }

            if ((subDomain.coldfusion != null))
            {
                newObj.m_coldfusion = fromBase64String(subDomain.coldfusion);
            }

            if ((subDomain.display_name != null))
            {
                newObj.m_displayName = fromBase64String(subDomain.display_name);
            }

            if ((subDomain.name != null))
            {
                newObj.m_name = fromBase64String(subDomain.name);
            }

            if ((subDomain.perl != null))
            {
                newObj.m_perl = fromBase64String(subDomain.perl);
            }

            if ((subDomain.php != null))
            {
                newObj.m_php = fromBase64String(subDomain.php);
            }

            if ((subDomain.php_isapi != null))
            {
                newObj.m_php_isapi = fromBase64String(subDomain.php_isapi);
            }

            if ((subDomain.python != null))
            {
                newObj.m_python = fromBase64String(subDomain.python);
            }

            if ((subDomain.ssi != null))
            {
                newObj.m_ssi = fromBase64String(subDomain.ssi);
            }

            if ((subDomain.ssi_html != null))
            {
                newObj.m_ssi_html = fromBase64String(subDomain.ssi_html);
            }

            if ((subDomain.sys_user_type != null))
            {
                newObj.m_sys_user_type = fromBase64String(subDomain.sys_user_type);
            }

            if ((subDomain.www_root != null))
            {
                newObj.m_www_root = fromBase64String(subDomain.www_root);
            }
			
			if ((subDomain.htype != null))
            {
                newObj.m_htype = fromBase64String(subDomain.htype);
            }

            return newObj;
        }
		
        /// <summary>
        /// Decodes each mailbox setting when present. cp_access is stored here and also becomes a
        /// permission entry in Permissions.
        /// </summary>
        public static psabackup.mail MailBox(MailBox mailBox)
        {
            psabackup.mail newObj = new psabackup.mail();

            if ((mailBox.autoresponder != null))
            {
                newObj.m_autoresponder = fromBase64String(mailBox.autoresponder);
            }

            if ((mailBox.cp_access != null))
            {
                newObj.m_cp_access = fromBase64String(mailBox.cp_access);
            }

            if ((mailBox.mail_group != null))
            {
                newObj.m_mail_group = fromBase64String(mailBox.mail_group);
            }

            if ((mailBox.mail_name != null))
            {
                newObj.m_mail_name = fromBase64String(mailBox.mail_name);
            }

            if ((mailBox.mbox_quota != null))
            {
                newObj.m_mbox_quota = fromBase64String(mailBox.mbox_quota);
            }

            if ((mailBox.postbox != null))
            {
                newObj.m_postbox = fromBase64String(mailBox.postbox);
            }

            if ((mailBox.redir_addr != null))
            {
                newObj.m_redir_addr = fromBase64String(mailBox.redir_addr);
            }

            if ((mailBox.redirect != null))
            {
                newObj.m_redirect = fromBase64String(mailBox.redirect);
            }

            return newObj;
        }

        /// <summary>
        /// Builds one permission entry per present flag, at most three, which the ArrayList's
        /// initial capacity of 3 matches. Values are copied raw, without fromBase64String, and null
        /// or empty flags are skipped. Example: cp_access "true" with the other two null gives a
        /// one-element array; with no flags at all the result is an empty array, not null.
        /// </summary>
        public static psabackup.permission[] Permissions(MailBox mailBox)
        {
            ArrayList alResult = new ArrayList(3);
           
            if (mailBox.cp_access != null && mailBox.cp_access != String.Empty)
            {
                psabackup.permission permissionCPAccess = new psabackup.permission();
                permissionCPAccess.m_permission = "cp_access";
                permissionCPAccess.m_value = mailBox.cp_access;
                alResult.Add(permissionCPAccess);
            }

            if (mailBox.manage_spamfilter != null && mailBox.manage_spamfilter != String.Empty)
            {
                psabackup.permission permissionSpamFilterAccess = new psabackup.permission();
                permissionSpamFilterAccess.m_permission = "manage_spamfilter";
                permissionSpamFilterAccess.m_value = mailBox.manage_spamfilter;
                alResult.Add(permissionSpamFilterAccess);
            }

			if (mailBox.manage_drweb != null && mailBox.manage_drweb != String.Empty)
			{
				psabackup.permission permissionDrWebAccess = new psabackup.permission();
				permissionDrWebAccess.m_permission = "manage_drweb";
				permissionDrWebAccess.m_value = mailBox.manage_drweb;
				alResult.Add(permissionDrWebAccess);
			}

            // ToArray with the element type gives a real psabackup.permission[]; the parameterless
            // ToArray would return object[], and the cast would throw InvalidCastException.
            return (psabackup.permission[])alResult.ToArray(typeof(psabackup.permission));
        }

        /// <summary>
        /// Decodes the database user's login and password independently of each other.
        /// </summary>
        public static psabackup.db_user DBUser(DBUser dbUser)
        {
            psabackup.db_user newObj = new psabackup.db_user();

            if ((dbUser.login != null))
            {
                newObj.m_login = fromBase64String(dbUser.login);
            }

            if ((dbUser.passwd != null))
            {
                newObj.m_passwd = fromBase64String(dbUser.passwd);
            }

            return newObj;
        }

        /// <summary>
        /// Like Misc: the parameter name is copied raw and only the value is decoded.
        /// </summary>
        public static psabackup.mn_param MailParam(MailParam mailParam)
        {
            psabackup.mn_param newObj = new psabackup.mn_param();

            if ((mailParam.param != null))
            {
                newObj.m_param = mailParam.param;
            }

            if ((mailParam.val != null))
            {
                newObj.m_val = fromBase64String(mailParam.val);
            }

            return newObj;
        }

        /// <summary>
        /// Decodes each autoresponder setting when present. key_str maps to m_keystr and respon to
        /// m_resp_on; the other fields keep their names with an m_ prefix.
        /// </summary>
        public static psabackup.mail_resp MailRespond(MailRespond mailRespond)
        {
            psabackup.mail_resp newObj = new psabackup.mail_resp();

            if ((mailRespond.ans_freq != null))
            {
                newObj.m_ans_freq = fromBase64String(mailRespond.ans_freq);
            }

            if ((mailRespond.key_where != null))
            {
                newObj.m_key_where = fromBase64String(mailRespond.key_where);
            }

            if ((mailRespond.key_str != null))
            {
                newObj.m_keystr = fromBase64String(mailRespond.key_str);
            }

            if ((mailRespond.mem_limit != null))
            {
                newObj.m_mem_limit = fromBase64String(mailRespond.mem_limit);
            }

            if ((mailRespond.reply_to != null))
            {
                newObj.m_reply_to = fromBase64String(mailRespond.reply_to);
            }

            if ((mailRespond.resp_name != null))
            {
                newObj.m_resp_name = fromBase64String(mailRespond.resp_name);
            }

            if ((mailRespond.respon != null))
            {
                newObj.m_resp_on = fromBase64String(mailRespond.respon);
            }

            if ((mailRespond.subject != null))
            {
                newObj.m_subject = fromBase64String(mailRespond.subject);
            }

            if ((mailRespond.text != null))
            {
                newObj.m_text = fromBase64String(mailRespond.text);
            }

            return newObj;
        }

        /// <summary>
        /// Only the redirect address is carried, decoded when present.
        /// </summary>
        public static psabackup.mail_redir MailRedir(MailRedir mailRedir)
        {
            psabackup.mail_redir newObj = new psabackup.mail_redir();

            if ((mailRedir.address != null))
            {
                newObj.m_address = fromBase64String(mailRedir.address);
            }

            return newObj;
        }

        /// <summary>
        /// The permission name is copied raw and only its value decoded, unlike
        /// Permissions(MailBox), which copies values raw.
        /// </summary>
        public static psabackup.permission Permission(Permission permissionObj)
        {
            psabackup.permission newObj = new psabackup.permission();

            if ((permissionObj.permission != null))
            {
                newObj.m_permission = permissionObj.permission;
            }

            if ((permissionObj.value != null))
            {
                newObj.m_value = fromBase64String(permissionObj.value);
            }

            return newObj;
        }

        /// <summary>
        /// Copies the path, realm and SSL flags of the protected directory, decoding each value
        /// that is present.
        /// </summary>
        public static psabackup.protected_dir ProtectedDir(ProtectedDir protectedDir)
        {
            psabackup.protected_dir newObj = new psabackup.protected_dir();

            if ((protectedDir.dom_type != null))
            {
                newObj.m_dom_type = fromBase64String(protectedDir.dom_type);
            }

            if ((protectedDir.non_ssl != null))
            {
                newObj.m_non_ssl = fromBase64String(protectedDir.non_ssl);
            }

            if ((protectedDir.path != null))
            {
                newObj.m_path = fromBase64String(protectedDir.path);
            }

            if ((protectedDir.realm != null))
            {
                newObj.m_realm = fromBase64String(protectedDir.realm);
            }

            if ((protectedDir.ssl != null))
            {
                newObj.m_ssl = fromBase64String(protectedDir.ssl);
            }

            return newObj;
        }

        /// <summary>
        /// The password is read from the nested account, so account must not be null, or a
        /// NullReferenceException is thrown before the object is returned. The login is decoded
        /// independently of the password.
        /// </summary>
        public static psabackup.pd_user PrDirUser(PrDirUser prDirUser)
        {
            psabackup.pd_user newObj = new psabackup.pd_user();

            if ((prDirUser.login != null))
            {
                newObj.m_login = fromBase64String(prDirUser.login);
            }

            if ((prDirUser.account.password != null))
            {
                newObj.m_passwd = fromBase64String(prDirUser.account.password);
            }

            return newObj;
        }

        /// <summary>
        /// Targets ForeignMigratorCore.mime_type, whose fields have no m_ prefix. The content type
        /// and extension are each decoded when present.
        /// </summary>
        public static ForeignMigratorCore.mime_type MimeType(MimeType mimeType)
        {
            ForeignMigratorCore.mime_type newObj = new ForeignMigratorCore.mime_type();

            if (mimeType.content_type != null)
            {
                newObj.content_type = fromBase64String(mimeType.content_type);
            }

            if (mimeType.extension != null)
            {
                newObj.extension = fromBase64String(mimeType.extension);
            }
			
			return newObj;
			
        }


        /// <summary>
        /// Each of the 21 virtual-directory settings is decoded when present, and its target field
        /// has the same name as its source field. Access flags and paths stay strings here.
        /// </summary>
        public static ForeignMigratorCore.virtual_directory VirtualDirectory(VirtualDirectory vdir)
        {
            ForeignMigratorCore.virtual_directory newObj = new ForeignMigratorCore.virtual_directory();

            if (vdir.name != null)
            {
                newObj.name = fromBase64String(vdir.name);
            }

            if (vdir.path != null)
            {
                newObj.path = fromBase64String(vdir.path);
            }

            if (vdir.virtPath != null)
            {
                newObj.virtPath = fromBase64String(vdir.virtPath);
            }

            if (vdir.accessRead != null)
            {
                newObj.accessRead = fromBase64String(vdir.accessRead);
            }

            if (vdir.accessWrite != null)
            {
                newObj.accessWrite = fromBase64String(vdir.accessWrite);
            }

            if (vdir.accessScript != null)
            {
                newObj.accessScript = fromBase64String(vdir.accessScript);
            }

            if (vdir.accessExecute != null)
            {
                newObj.accessExecute = fromBase64String(vdir.accessExecute);
            }

            if (vdir.accessSource != null)
            {
                newObj.accessSource = fromBase64String(vdir.accessSource);
            }

            if (vdir.enableDirBrowsing != null)
            {
                newObj.enableDirBrowsing = fromBase64String(vdir.enableDirBrowsing);
            }

            if (vdir.dontLog != null)
            {
                newObj.dontLog = fromBase64String(vdir.dontLog);
            }

            if (vdir.appCreate != null)
            {
                newObj.appCreate = fromBase64String(vdir.appCreate);
            }

            if (vdir.enableDefaultDoc != null)
            {
                newObj.enableDefaultDoc = fromBase64String(vdir.enableDefaultDoc);
            }

            if (vdir.defaultDoc != null)
            {
                newObj.defaultDoc = fromBase64String(vdir.defaultDoc);
            }

            if (vdir.aspEnableParentPaths != null)
            {
                newObj.aspEnableParentPaths = fromBase64String(vdir.aspEnableParentPaths);
            }

            if (vdir.aspExecuteInMTA != null)
            {
                newObj.aspExecuteInMTA = fromBase64String(vdir.aspExecuteInMTA);
            }
			
			if (vdir.authAnonimous != null)
			{
				newObj.authAnonimous = fromBase64String(vdir.authAnonimous);
			}

            if (vdir.requireSSL != null)
            {
                newObj.requireSSL = fromBase64String(vdir.requireSSL);
            }

            if (vdir.scriptMaps != null)
            {
                newObj.scriptMaps = fromBase64String(vdir.scriptMaps);
            }
			
			if (vdir.editable != null)
			{
				newObj.editable = fromBase64String(vdir.editable);
			}
			
			if (vdir.redirect != null)
			{
				newObj.redirect = fromBase64String(vdir.redirect);
			}

            if (vdir.redirectToExactURL != null)
            {
                newObj.redirectToExactURL = fromBase64String(vdir.redirectToExactURL);
            }

            return newObj;

        }

        /// <summary>
        /// Each data source field is decoded when present; the connection string in cstring goes
        /// through fromBase64String like the rest.
        /// </summary>
        public static psabackup.dsn Dsn(Dsn dsnObj)
        {
            psabackup.dsn newObj = new psabackup.dsn();

            if ((dsnObj.configured != null))
            {
                newObj.m_configured = fromBase64String(dsnObj.configured);
            }

            if ((dsnObj.cstring != null))
            {
                newObj.m_cstring = fromBase64String(dsnObj.cstring);
            }

            if ((dsnObj.description != null))
            {
                newObj.m_description = fromBase64String(dsnObj.description);
            }

            if ((dsnObj.driver != null))
            {
                newObj.m_driver = fromBase64String(dsnObj.driver);
            }

            if ((dsnObj.name != null))
            {
                newObj.m_name = fromBase64String(dsnObj.name);
            }

            return newObj;
        }

        /// <summary>
        /// Copies the web user's scripting settings, decoding each one that is present; login and
        /// password are not part of this object.
        /// </summary>
        public static psabackup.web_user WebUser(WebUser wUser)
        {
            psabackup.web_user newObj = new psabackup.web_user();

            if ((wUser.asp != null))
            {
                newObj.m_asp = fromBase64String(wUser.asp);
            }

            if ((wUser.asp_dot_net != null))
            {
                newObj.m_asp_dot_net = fromBase64String(wUser.asp_dot_net);
            }

            if ((wUser.managed_runtime_version != null))
            {
                newObj.m_managed_runtime_version = fromBase64String(wUser.managed_runtime_version);
            }

            if ((wUser.cgi != null))
            {
                newObj.m_cgi = fromBase64String(wUser.cgi);
            }

            if ((wUser.perl != null))
            {
                newObj.m_perl = fromBase64String(wUser.perl);
            }

            if ((wUser.php != null))
            {
                newObj.m_php = fromBase64String(wUser.php);
            }

            if ((wUser.php_isapi != null))
            {
                newObj.m_php_isapi = fromBase64String(wUser.php_isapi);
            }

            if ((wUser.python != null))
            {
                newObj.m_python = fromBase64String(wUser.python);
            }

            if ((wUser.ssi != null))
            {
                newObj.m_ssi = fromBase64String(wUser.ssi);
            }

            if ((wUser.ssi_html != null))
            {
                newObj.m_ssi_html = fromBase64String(wUser.ssi_html);
            }

            return newObj;
        }

        /// <summary>
        /// Decodes the rotation settings as strings. The count and period are not parsed, so any
        /// non-numeric text passes through unchanged.
        /// </summary>
        public static psabackup.log_rotation LogRotation(LogRotation logRot)
        {
            psabackup.log_rotation newObj = new psabackup.log_rotation();

            if ((logRot.compress_enable != null))
            {
                newObj.m_compress_enable = fromBase64String(logRot.compress_enable);
            }

            if ((logRot.email != null))
            {
                newObj.m_email = fromBase64String(logRot.email);
            }

            if ((logRot.max_number_of_logfiles != null))
            {
                newObj.m_max_number_of_logfiles = fromBase64String(logRot.max_number_of_logfiles);
            }

            if ((logRot.period != null))
            {
                newObj.m_period = fromBase64String(logRot.period);
            }

            if ((logRot.period_type != null))
            {
                newObj.m_period_type = fromBase64String(logRot.period_type);
            }

            if ((logRot.turned_on != null))
            {
                newObj.m_turned_on = fromBase64String(logRot.turned_on);
            }

            return newObj;
        }

        /// <summary>
        /// Only the list's name and status are carried, each decoded when present.
        /// </summary>
        public static psabackup.maillist MailList(MailList mailList)
        {
            psabackup.maillist newObj = new psabackup.maillist();

            if ((mailList.name != null))
            {
                newObj.m_name = fromBase64String(mailList.name);
            }

            if ((mailList.status != null))
            {
                newObj.m_status = fromBase64String(mailList.status);
            }

            return newObj;
        }

        /// <summary>
        /// The bandwidth, connection and quota limits have "-1" turned into "0"; the other fields
        /// are decoded when present.
        /// </summary>
        [Obsolete("Need move -1 to 0 replacement for attibutes max_conn, bandwidth and quoat into "
            + "TransformSup.ZalnotorDumpValidator")]
		public static psabackup.anon_ftp AnonFtp(AnonFtp anonFtp)
        {
            psabackup.anon_ftp newObj = new psabackup.anon_ftp();

            // The "-1" test runs on the raw value before decoding and writes "0" back into
            // anonFtp, so the caller's object changes too. Example: bandwidth "-1" leaves both
            // anonFtp.bandwidth and m_bandwidth as "0". A null or empty bandwidth is not copied at
            // all.
            if ((anonFtp.bandwidth != null) && anonFtp.bandwidth != String.Empty)
            {
                if (anonFtp.bandwidth == "-1")
                    anonFtp.bandwidth = "0";
                newObj.m_bandwidth = fromBase64String(anonFtp.bandwidth);
            }

            // display_login is copied only when login_text has text; otherwise m_display_login
            // stays as constructed even if display_login is set.
            if ((anonFtp.display_login != null) && (anonFtp.login_text != null) && anonFtp.login_text != String.Empty)
            {
                newObj.m_display_login = fromBase64String(anonFtp.display_login);
            }

            if ((anonFtp.incoming != null))
            {
                newObj.m_incoming = fromBase64String(anonFtp.incoming);
            }

            if ((anonFtp.incoming_readable != null))
            {
                newObj.m_incoming_readable = fromBase64String(anonFtp.incoming_readable);
            }

            if ((anonFtp.incoming_subdirs != null))
            {
                newObj.m_incoming_subdirs = fromBase64String(anonFtp.incoming_subdirs);
            }

            // login_text itself is copied whenever it is non-null, even when it is empty.
            if ((anonFtp.login_text != null))
            {
                newObj.m_login_text = fromBase64String(anonFtp.login_text);
            }

            // Same replacement as for bandwidth: a raw "-1" becomes "0" in both the source and the
            // target, and an empty value is skipped.
            if ((anonFtp.max_conn != null) && anonFtp.max_conn != String.Empty)
            {
                if (anonFtp.max_conn == "-1")
                    anonFtp.max_conn = "0";
                newObj.m_max_conn = fromBase64String(anonFtp.max_conn);
            }

            // Same replacement for the quota, which again also changes the source object.
            if ((anonFtp.quota != null) && anonFtp.quota != String.Empty)
            {
                if (anonFtp.quota == "-1")
                    anonFtp.quota = "0";
                newObj.m_quota = fromBase64String(anonFtp.quota);
            }

            if ((anonFtp.status != null))
            {
                newObj.m_status = fromBase64String(anonFtp.status);
            }

            return newObj;
        }

        /// <summary>
        /// Only the redirect target is carried, decoded when present.
        /// </summary>
        public static psabackup.forwarding Forwarding(Forwarding fwd)
        {
            psabackup.forwarding newObj = new psabackup.forwarding();

            if ((fwd.redirect != null))
            {
                newObj.m_redirect = fromBase64String(fwd.redirect);
            }

            return newObj;
        }

        /// <summary>
        /// Decodes each certificate part when present: request, private key, certificate, CA
        /// certificate and their file names. The parts are copied independently, and nothing here
        /// checks that they match.
        /// </summary>
        public static psabackup.certificate Certificate(Certificate cert)
        {
            psabackup.certificate newObj = new psabackup.certificate();

            if ((cert.csr != null))
            {
                newObj.m_csr = fromBase64String(cert.csr);
            }

            if ((cert.pvt_key != null))
            {
                newObj.m_pvt_key = fromBase64String(cert.pvt_key);
            }

            if ((cert.cert != null))
            {
                newObj.m_cert = fromBase64String(cert.cert);
            }

            if ((cert.cert_file != null))
            {
                newObj.m_cert_file = fromBase64String(cert.cert_file);
            }

            if ((cert.ca_cert != null))
            {
                newObj.m_ca_cert = fromBase64String(cert.ca_cert);
            }

            if ((cert.ca_file != null))
            {
                newObj.m_ca_file = fromBase64String(cert.ca_file);
            }

            if ((cert.name != null))
            {
                newObj.m_name = fromBase64String(cert.name);
            }

            return newObj;
        }

        /// <summary>
        /// Only the alias text is carried, decoded when present.
        /// </summary>
        public static psabackup.mail_alias MailAlias(MailAlias alias)
        {
            psabackup.mail_alias newObj = new psabackup.mail_alias();

            if ((alias.alias != null))
            {
                newObj.m_alias = fromBase64String(alias.alias);
            }

            return newObj;
        }

		/// <summary>
		/// Shared by the four reflected-field converters: name always receives the field's name,
		/// and value is written only when a non-null result is found. Because value is passed by
		/// ref, the target field keeps its constructed content in that case.
		/// </summary>
		private static void GetFieldValue(object obj, FieldInfo fieldInfo, out string name, ref string value)
		{
			string valueFound = null;

			name = fieldInfo.Name;
			// The switch compares full type names, so only string and long fields are accepted.
			// Any other type, including int or a nullable long, throws with the field type and
			// class name in the message.
			switch(fieldInfo.FieldType.ToString())
			{
				case "System.String":
					valueFound = fromBase64String((string)fieldInfo.GetValue(obj));
					break;
				
				case "System.Int64":
					// A boxed Int64 is never null, so for these fields value is always
					// overwritten. Example: 42 becomes "42".
					valueFound = Convert.ToString(fieldInfo.GetValue(obj));
					break;
				
				default:
					throw new Exception("Unsupported type of an object field: " + fieldInfo.FieldType.ToString() + 
						" of class: " + obj.GetType().Name);
			}
			
			// A null string field therefore leaves the caller's target value as it was instead of
			// replacing it with null.
			if (valueFound != null)
			{
				value = valueFound;
			}			
		}

		/// <summary>
		/// Returns true for exactly the two types GetFieldValue handles, so fields passing this
		/// test do not throw for type. Both places must change together when a type is added.
		/// </summary>
		public static bool IsTypeAllowed(FieldInfo fieldInfo)
		{
			return fieldInfo.FieldType.ToString() == "System.String" || fieldInfo.FieldType.ToString() == "System.Int64";
		}

        /// <summary>
        /// Values without the "base64:" prefix, including null and the empty string, are returned
        /// unchanged.
        /// </summary>
        private static string fromBase64String(string str)
        {
            string base64 = "base64:";
            if (str != null && str.StartsWith(base64))
            {
                // After the prefix is removed, the rest is Base64-decoded and read as UTF-8; for
                // example "base64:YWJj" gives "abc". A malformed payload makes
                // Convert.FromBase64String throw FormatException, which propagates through the
                // converter to its caller.
                str = str.Substring(base64.Length);
                byte[] _bytes = Convert.FromBase64String(str);
                str = Encoding.UTF8.GetString(_bytes);
            }
            return str;
        }

		/// <summary>
		/// The spam filter settings are copied verbatim with no fromBase64String, as are the values
		/// of the converters after it. Null fields are left as constructed.
		/// </summary>
		public static psabackup.sa_conf SAConf(SAConf saConf)
		{
			psabackup.sa_conf newObj = new psabackup.sa_conf();
            
			if ((saConf.flt_enabled != null))
			{
				newObj.m_flt_enabled = saConf.flt_enabled;
			}

			if ((saConf.hits_required != null))
			{
				newObj.m_hits_required = saConf.hits_required;
			}

			if ((saConf.spam_action != null))
			{
				newObj.m_spam_action = saConf.spam_action;
			}

			if ((saConf.rw_subject_tag != null))
			{
				newObj.m_rw_subject_tag = saConf.rw_subject_tag;
			}

			return newObj;
		}
        
        /// <summary>
        /// Copies the pattern and color verbatim, each only when non-null.
        /// </summary>
        public static psabackup.sa_list SAList(SAList saList)
		{
			psabackup.sa_list newObj = new psabackup.sa_list();
            
			if ((saList.pattern != null))
			{
				newObj.m_pattern = saList.pattern;
			}

			if ((saList.color != null))
			{
				newObj.m_color = saList.color;
			}

            return newObj;
		}

		/// <summary>
		/// Copies the parameter name and value verbatim, each only when non-null.
		/// </summary>
		public static psabackup.sa_param SAParam(SAParam saParam)
		{
			psabackup.sa_param newObj = new psabackup.sa_param();
			
            if ((saParam.name != null))
			{
				newObj.m_name = saParam.name;
			}

			if ((saParam.value != null))
			{
				newObj.m_value = saParam.value;
			}

			return newObj;
		}

		/// <summary>
		/// The attachment file name is copied verbatim; only the name is carried, not file content.
		/// </summary>
		public static psabackup.resp_attach RespAttach(RespAttach respAttach)
		{
			psabackup.resp_attach newObj = new psabackup.resp_attach();

			if ((respAttach.filename != null))
			{
				newObj.m_filename = respAttach.filename;
			}

			return newObj;
		}

		/// <summary>
		/// The forward address is copied verbatim, without decoding.
		/// </summary>
		public static psabackup.resp_forward RespForward(RespForward respForward)
		{
			psabackup.resp_forward newObj = new psabackup.resp_forward();

			if ((respForward.address != null))
			{
				newObj.m_address = respForward.address;
			}

			return newObj;
		}
		
		/// <summary>
		/// Copies the name and status verbatim, each only when non-null.
		/// </summary>
		public static psabackup.webapp WebApp(WebApp webApp)
		{
			psabackup.webapp newObj = new psabackup.webapp();

			if (webApp.name != null)
			{
				newObj.m_name = webApp.name;
			}

			if (webApp.status != null)
			{
				newObj.m_status = webApp.status;
			}

			return newObj;
		}

		/// <summary>
		/// Copies the text fields verbatim, packs the option flags into one numeric string and sets
		/// a file label when an icon is present.
		/// </summary>
		public static psabackup.custom_buttons CustomButtons(CustomButton customButton)
		{
			psabackup.custom_buttons newObj = new psabackup.custom_buttons();

			if (customButton.sort_key != null)
			{
				newObj.m_sort_key = customButton.sort_key;
			}

			if (customButton.place != null)
			{
				newObj.m_place = customButton.place;
			}

			if (customButton.text != null)
			{
				newObj.m_text = customButton.text;
			}

			if (customButton.url != null)
			{
				newObj.m_url = customButton.url;
			}

			if (customButton.conhelp != null)
			{
				newObj.m_conhelp = customButton.conhelp;
			}

			// Each option adds its own bit only when the string is exactly "true"; the comparison
			// is case-sensitive, so "True" adds nothing. Example: option_domain_id and
			// option_client_email true give 0x01 + 0x10 = 17, stored as "17". Bit 0x40 is not set
			// by any option here.
			int options = 0;
			if (customButton.option_domain_id == "true")
				options += 0x01;
			if (customButton.option_client_id == "true")
				options += 0x02;
			if (customButton.option_client_company_name == "true")
				options += 0x04;
			if (customButton.option_client_contact_name == "true")
				options += 0x08;
			if (customButton.option_client_email == "true")
				options += 0x10;
			if (customButton.option_domain_name == "true")
				options += 0x20;
			if (customButton.option_visible_to_sublogins == "true")
				options += 0x80;
			if (customButton.option_open_in_same_frame == "true")
				options += 0x100;
			if (customButton.option_ftp_login == "true")
				options += 0x200;
			if (customButton.option_ftp_password == "true")
				options += 0x400;
        	newObj.m_options = Convert.ToString(options);

        	// For a non-empty cid_icon, a label is built from a new GUID: the GUID text loses its
        	// first character and is wrapped as "{0-...}". Each call gives a different label. Only
        	// the label is set here; the icon content itself is not copied.
        	if (customButton.cid_icon != null && customButton.cid_icon != "")
			{
				string guid = Guid.NewGuid().ToString();
				string label = "{0-" + guid.Substring(1) + "}";
				newObj.m_file = label;
			}

			return newObj;
		}

		/// <summary>
		/// Turns the read and write flags into a permission digit: read adds 1 and write adds 2,
		/// compared case-insensitively with "true". Example: canRead "TRUE" and canWrite "true"
		/// give "3"; neither gives "0". A null argument raises ArgumentNullException.
		/// </summary>
		public static psabackup.ftp_user FtpUser(FtpUser ftpUser)
		{
			if (ftpUser == null)
				throw new ArgumentNullException("ftpUser");

			psabackup.ftp_user newObj = new psabackup.ftp_user();

            int permission = 0;

			if (ftpUser.canRead != null && ftpUser.canRead.ToLower() == "true")
			{
				permission += 1;
			}

			if (ftpUser.canWrite != null && ftpUser.canWrite.ToLower() == "true")
			{
				permission += 2;
			}

			newObj.m_permission = permission.ToString();

			return newObj;
		}

		/// <summary>
		/// Returns an empty fpse_user after the null check; the user's login and password are
		/// converted separately by the SysUser and Account overloads.
		/// </summary>
		public static psabackup.fpse_user FpseUser(FpseUser fpseUser)
		{
			if (fpseUser == null)
				throw new ArgumentNullException("fpseUser");

			psabackup.fpse_user newObj = new psabackup.fpse_user();
			
			return newObj;
		}
	}
}
