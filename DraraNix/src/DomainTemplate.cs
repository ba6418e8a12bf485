/*
 * Presents one domain template's stored settings as string properties and groups them by category
 * for callers. Limits and performance values default to "-1" when absent, and hosting, mail and
 * several complex flags default to "false". logrotation_id, stat_ttl and vh_type come back raw and
 * may be null. Limits, Hosting, Performance and MailServiceParams each build a new dictionary by
 * reflection on every read, filtering by their category attribute and by the running version's
 * range. The typed accessors parse the raw strings into bool, int or factory-built objects, and
 * they throw when the text does not parse.
 */
using System;
using System.Reflection;
using System.Collections.Specialized;
using psaobsolete;

using DraraNix.Attributes;
using ForeignMigratorCore.ZalnotorData;

namespace DraraNix
{
	/// <summary>
	/// Summary description for DomainTemplate.
	/// </summary>
	public class DomainTemplate : ZalnotorTemplate, IDomainTemplate
	{
		#region Public Properties

		#region Limits
		/// <summary>
		/// Domain limits default to "-1" when absent and carry the range 7.5 to 7.6, as in the
		/// client template.
		/// </summary>
		[DomainLimit, PSAVersion("7.5")]
		public string max_box { get { return getIntegerValue("max_box"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string disk_space { get { return getIntegerValue("disk_space"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string expiration { get { return getIntegerValue("expiration"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string max_db { get { return getIntegerValue("max_db"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string max_dom_aliases { get { return getIntegerValue("max_dom_aliases"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string max_maillists { get { return getIntegerValue("max_maillists"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string max_mg { get { return getIntegerValue("max_mg"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string max_mssql_db { get { return getIntegerValue("max_mssql_db"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string max_redir { get { return getIntegerValue("max_redir"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string max_resp { get { return getIntegerValue("max_resp"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string max_shared_ssl_links { get { return getIntegerValue("max_shared_ssl_links"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string max_subdom { get { return getIntegerValue("max_subdom"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string max_traffic { get { return getIntegerValue("max_traffic"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string max_webapps { get { return getIntegerValue("max_webapps"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string max_wu { get { return getIntegerValue("max_wu"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string mbox_quota { get { return getIntegerValue("mbox_quota"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string mssql_dbase_space { get { return getIntegerValue("mssql_dbase_space"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string mysql_dbase_space { get { return getIntegerValue("mysql_dbase_space"); } }
		[DomainLimit, PSAVersion("7.5")]
		public string total_mboxes_quota { get { return getIntegerValue("total_mboxes_quota"); } }
		/// <summary>
		/// These two limits have the range 7.6 to 7.6, so they are collected only when the running
		/// version is 7.6.
		/// </summary>
		[DomainLimit, PSAVersion("7.6")]
		public string max_subftp_users { get { return getIntegerValue("max_subftp_users"); } }
		[DomainLimit, PSAVersion("7.6")]
		public string max_fpse_users { get { return getIntegerValue("max_fpse_users"); } }
		#endregion

		#region Performance
		/// <summary>
		/// Only max_connections and bandwidth carry DomainPerformance, so Performance returns at
		/// most these two entries.
		/// </summary>
		[DomainPerformance, PSAVersion("7.5")]
		public string max_connections { get { return getIntegerValue("max_connections"); } }
		[DomainPerformance, PSAVersion("7.5")]
		public string bandwidth { get { return getIntegerValue("bandwidth"); } }
		/// <summary>
		/// Although quota is listed among the performance values, it is marked DomainHosting, so it
		/// appears in Hosting with a "-1" default and not in Performance.
		/// </summary>
		[DomainHosting, PSAVersion("7.5")]
		public string quota { get { return getIntegerValue("quota"); } }

		#endregion

		#region Hosting Permissions
		/// <summary>
		/// Hosting flags default to "false", and together with quota they make up the entries of
		/// Hosting.
		/// </summary>
		[DomainHosting, PSAVersion("7.5")]
		public string ssl { get { return getBooleanValue("ssl"); } }
		[DomainHosting, PSAVersion("7.5")]
		public string asp { get { return getBooleanValue("asp"); } }
		[DomainHosting, PSAVersion("7.5")]
		public string asp_dot_net { get { return getBooleanValue("asp_dot_net"); } }
		[DomainHosting, PSAVersion("7.5")]
		public string cgi { get { return getBooleanValue("cgi"); } }
		[DomainHosting, PSAVersion("7.5")]
		public string errdocs { get { return getBooleanValue("errdocs"); } }
		[DomainHosting, PSAVersion("7.5")]
		public string coldfusion { get { return getBooleanValue("coldfusion"); } }
		[DomainHosting, PSAVersion("7.5")]
		public string fp { get { return getBooleanValue("fp"); } }
		[DomainHosting, PSAVersion("7.5")]
		public string fp_ssl { get { return getBooleanValue("fp_ssl"); } }
		[DomainHosting, PSAVersion("7.5")]
		public string fp_auth { get { return getBooleanValue("fp_auth"); } }
		[DomainHosting, PSAVersion("7.5")]
		public string perl { get { return getBooleanValue("perl"); } }
		[DomainHosting, PSAVersion("7.5")]
		public string php { get { return getBooleanValue("php"); } }
        [DomainHosting, PSAVersion("7.5")]
		public string php_isapi { get { return getBooleanValue("php_isapi"); } }
		[DomainHosting, PSAVersion("7.5")]
		public string python { get { return getBooleanValue("python"); } }
		/// <summary>
		/// This is read with getBooleanValue, so an absent runtime version reads as "false" rather
		/// than null.
		/// </summary>
		[DomainHosting, PSAVersion("7.5")]
		public string managed_runtime_version { get { return getBooleanValue("managed_runtime_version"); } }
		[DomainHosting, PSAVersion("7.5")]
		public string webstat { get { return getBooleanValue("webstat"); } }
		[DomainHosting, PSAVersion("7.5")]
		public string sb_publish { get { return getBooleanValue("sb_publish"); } }
		#endregion

		#region Mail Service Parameters
		/// <summary>
		/// These three settings are the only members marked MailDomainService, and they make up
		/// MailServiceParams.
		/// </summary>
		[MailDomainService, PSAVersion("7.5")]
		public string catch_addr { get { return getBooleanValue("catch_addr"); } }
		[MailDomainService, PSAVersion("7.5")]
		public string bounce_mess { get { return getBooleanValue("bounce_mess"); } }
		[MailDomainService, PSAVersion("7.5")]
		public string nonexist_mail { get { return getBooleanValue("nonexist_mail"); } }

		#endregion

		#region Complex values
		/// <summary>
		/// Members in this group carry no category attribute, so no dictionary includes them; the
		/// typed accessors below read them instead.
		/// </summary>
		[PSAVersion("7.5")]
		public string maillist { get { return getBooleanValue("maillist"); } }
		/// <summary>
		/// These raw indexer reads leave an absent value as null, unlike the defaulting getters.
		/// </summary>
		[PSAVersion("7.5")]
		public string logrotation_id { get { return this["logrotation_id"]; } }
		[PSAVersion("7.5")]
		public string stat_ttl { get { return this["stat_ttl"]; } }
		[PSAVersion("7.5")]
		public string vh_type { get { return this["vh_type"]; } }
		[PSAVersion("7.5")]
		public string iis_app_pool { get { return getBooleanValue("iis_app_pool"); } }
		[PSAVersion("7.5")]
		public string dns_type { get { return getBooleanValue("dns_type"); } }
		[PSAVersion("7.5")]
		public string webmail { get { return getBooleanValue("webmail"); } }
		#endregion
		#endregion

		#region Internal Stuff

		/// <summary>
		/// The rows are loaded on the first property read through the base indexer, not here.
		/// </summary>
		internal DomainTemplate (int tempate_id, PSAMySQLDatabase db, IZalnotorObjectFactory zalnotorObjectFactory)
			: base(tempate_id, db, zalnotorObjectFactory)
		{
		}
		#endregion

		#region IDomainTemplate

		/// <summary>
		/// The comparison is exact and case-sensitive, so a null vh_type or text such as "Physical"
		/// gives false.
		/// </summary>
		public bool IsPhysicalHostingEnabled { get { return (vh_type == "physical"); } }
		/// <summary>
		/// dns_type is read with getBooleanValue, so an absent setting returns the string "false"
		/// here.
		/// </summary>
		public string DnsType { get { return dns_type; } }
		/// <summary>
		/// An absent iis_app_pool reads as "false" and parses to false. Any text other than true or
		/// false, ignoring case, makes bool.Parse throw FormatException.
		/// </summary>
		public bool UseDedicatedPool { get { return bool.Parse(iis_app_pool); } }
		public bool MailListEnabled { get { return bool.Parse(maillist); } }
		/// <summary>
		/// stat_ttl is read raw, so an absent value passes null and Int32.Parse throws
		/// ArgumentNullException. Non-numeric text throws FormatException.
		/// </summary>
		public int StatTTL { get { return Int32.Parse(stat_ttl); } }

		public ILogRotation LogRotation
		{
			get
			{
				string logRotationId = logrotation_id;
				// A missing or empty id returns null without touching the factory. Otherwise the
				// id must parse as an Int32.
				if (logRotationId == null || logRotationId == string.Empty)
				{
					return null;
				}

				return m_zalnotorObjectFactory.CreateLogRotation(Int32.Parse(logRotationId));
			}
		}

		public StringDictionary Limits
		{
			get
			{
				StringDictionary limits = new StringDictionary();

				// This rebuilds on every read, with a new dictionary and a fresh reflection scan
				// each time, though the template rows themselves are loaded only once.
				PropertyInfo[] propertyInfos = this.GetType().GetProperties();
				Object[] attributes;

				foreach (PropertyInfo propertyInfo in propertyInfos)
				{
					attributes = propertyInfo.GetCustomAttributes(typeof(DomainLimitAttribute), false);

					// Properties lacking DomainLimit, or whose version range excludes the running
					// version, are left out rather than reported with a default.
					if (attributes.Length == 0 || !checkPSAVersion(propertyInfo))
					{
						continue;
					}

					limits.Add(propertyInfo.Name, (string)propertyInfo.GetValue(this, null));
				}

				return limits;
			}
		}

		public StringDictionary Hosting
		{
			get
			{
				StringDictionary hosting = new StringDictionary();

				PropertyInfo[] propertyInfos = this.GetType().GetProperties();
				Object[] attributes;

				foreach (PropertyInfo propertyInfo in propertyInfos)
				{
					// Selecting DomainHosting picks up the hosting flags and also quota.
					attributes = propertyInfo.GetCustomAttributes(typeof(DomainHostingAttribute), false);

					if (attributes.Length == 0 || !checkPSAVersion(propertyInfo) )
					{
						continue;
					}

					hosting.Add(propertyInfo.Name, (string)propertyInfo.GetValue(this, null));
				}

				return hosting;
			}
		}

		public StringDictionary Performance
		{
			get
			{
				StringDictionary performance = new StringDictionary();

				PropertyInfo[] propertyInfos = this.GetType().GetProperties();
				Object[] attributes;

				foreach (PropertyInfo propertyInfo in propertyInfos)
				{
					// This filter matches only max_connections and bandwidth.
					attributes = propertyInfo.GetCustomAttributes(typeof(DomainPerformanceAttribute), false);

					if (attributes.Length == 0 || !checkPSAVersion(propertyInfo))
					{
						continue;
					}

					performance.Add(propertyInfo.Name, (string)propertyInfo.GetValue(this, null));
				}

				return performance;
			}
		}

		public StringDictionary MailServiceParams
		{
			get
			{
				StringDictionary mailServiceParams = new StringDictionary();

				PropertyInfo[] propertyInfos = this.GetType().GetProperties();
				Object[] attributes;

				foreach (PropertyInfo propertyInfo in propertyInfos)
				{
					// Only catch_addr, bounce_mess and nonexist_mail pass this filter, each
					// defaulting to "false".
					attributes = propertyInfo.GetCustomAttributes(typeof(MailDomainServiceAttribute), false);

					if (attributes.Length == 0 || !checkPSAVersion(propertyInfo))
					{
						continue;
					}

					mailServiceParams.Add(propertyInfo.Name, (string)propertyInfo.GetValue(this, null));
				}

				return mailServiceParams;
			}
		}
		#endregion
	}
}
