/*
 * Exposes one client template's stored settings as named string properties and gathers them into
 * dictionaries for callers. Each property reads its raw value through the inherited indexer, and a
 * missing or empty value becomes "-1" for limits or "false" for permissions. GetLimits and
 * GetPermissions scan the public properties by reflection. They keep those marked with the
 * matching category attribute whose version range covers the running version, and map each
 * property name to its value. IpAddressPool turns the stored pool id into an object built by the
 * shared factory.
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
	/// Summary description for Client.
	/// </summary>
	public class ClientTemplate : ZalnotorTemplate, IClientTemplate
	{
		#region Public Properties

		#region Limits
		/// <summary>
		/// Limits are read through getIntegerValue, so an absent setting reads as "-1". The
		/// one-argument PSAVersion gives the range 7.5 to 7.6.
		/// </summary>
		[ClientLimit, PSAVersion("7.5")]
		public string disk_space { get { return getIntegerValue("disk_space"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string max_subdom { get { return getIntegerValue("max_subdom"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string expiration { get { return getIntegerValue("expiration"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string max_box { get { return getIntegerValue("max_box"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string max_db { get { return getIntegerValue("max_db"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string max_dom { get { return getIntegerValue("max_dom"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string max_dom_aliases { get { return getIntegerValue("max_dom_aliases"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string max_iis_app_pools { get { return getIntegerValue("max_iis_app_pools"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string max_maillists { get { return getIntegerValue("max_maillists"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string max_mg { get { return getIntegerValue("max_mg"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string max_mssql_db { get { return getIntegerValue("max_mssql_db"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string max_redir { get { return getIntegerValue("max_redir"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string max_resp { get { return getIntegerValue("max_resp"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string max_shared_ssl_links { get { return getIntegerValue("max_shared_ssl_links"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string max_traffic { get { return getIntegerValue("max_traffic"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string max_webapps { get { return getIntegerValue("max_webapps"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string max_wu { get { return getIntegerValue("max_wu"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string mbox_quota { get { return getIntegerValue("mbox_quota"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string mssql_dbase_space { get { return getIntegerValue("mssql_dbase_space"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string mysql_dbase_space { get { return getIntegerValue("mysql_dbase_space"); } }
		[ClientLimit, PSAVersion("7.5")]
		public string total_mboxes_quota { get { return getIntegerValue("total_mboxes_quota"); } }
		/// <summary>
		/// The lower bound is 7.6 and the default upper bound is also 7.6, so this limit is
		/// collected only when the running version is exactly 7.6. On 7.5 the check 7.6 &lt;= 7.5
		/// fails and the limit is skipped.
		/// </summary>
		[ClientLimit, PSAVersion("7.6")]
		public string max_subftp_users { get { return getIntegerValue("max_subftp_users"); } }
		[ClientLimit, PSAVersion("7.6")]
		public string max_fpse_users { get { return getIntegerValue("max_fpse_users"); } }
		#endregion

		#region Permissions
		/// <summary>
		/// Permissions are read through getBooleanValue, so an absent setting reads as "false"
		/// rather than null.
		/// </summary>
		[ClientPermissions, PSAVersion("7.5")]
		public string change_limits { get { return getBooleanValue("change_limits"); } }
		[ClientPermissions, PSAVersion("7.5")]
		public string create_domains { get { return getBooleanValue("create_domains"); } }
		[ClientPermissions, PSAVersion("7.5")]
		public string make_dumps { get { return getBooleanValue("make_dumps"); } }
		[ClientPermissions, PSAVersion("7.5")]
		public string manage_anonftp { get { return getBooleanValue("manage_anonftp"); } }
		[ClientPermissions, PSAVersion("7.5")]
		public string manage_crontab { get { return getBooleanValue("manage_crontab"); } }
		[ClientPermissions, PSAVersion("7.5")]
		public string manage_dns { get { return getBooleanValue("manage_dns"); } }
		[ClientPermissions, PSAVersion("7.5")]
		public string manage_drweb { get { return getBooleanValue("manage_drweb"); } }
		[ClientPermissions, PSAVersion("7.5")]
		public string manage_iis_app_pool { get { return getBooleanValue("manage_iis_app_pool"); } }
		[ClientPermissions, PSAVersion("7.5")]
		public string manage_log { get { return getBooleanValue("manage_log"); } }
		[ClientPermissions, PSAVersion("7.5")]
		public string manage_maillists { get { return getBooleanValue("manage_maillists"); } }
		[ClientPermissions, PSAVersion("7.5")]
		public string manage_performance { get { return getBooleanValue("manage_performance"); } }
		[ClientPermissions, PSAVersion("7.5")]
		public string manage_phosting { get { return getBooleanValue("manage_phosting"); } }
		[ClientPermissions, PSAVersion("7.5")]
		public string manage_quota { get { return getBooleanValue("manage_quota"); } }
		[ClientPermissions, PSAVersion("7.5")]
		public string manage_sh_access { get { return getBooleanValue("manage_sh_access"); } }
		[ClientPermissions, PSAVersion("7.5")]
		public string manage_subdomains { get { return getBooleanValue("manage_subdomains"); } }
		[ClientPermissions, PSAVersion("7.5")]
		public string manage_webapps { get { return getBooleanValue("manage_webapps"); } }
		[ClientPermissions, PSAVersion("7.5")]
		public string site_builder { get { return getBooleanValue("site_builder"); } }
		[ClientPermissions, PSAVersion("7.6")]
		public string manage_subftp { get { return getBooleanValue("manage_subftp"); } }
		[ClientPermissions, PSAVersion("7.6")]
		public string cp_access { get { return getBooleanValue("cp_access"); } }
		[ClientPermissions, PSAVersion("7.6")]
		public string manage_domain_aliases { get { return getBooleanValue("manage_domain_aliases"); } }
		[ClientPermissions, PSAVersion("7.6")]
		public string remote_access_interface { get { return getBooleanValue("remote_access_interface"); } }
		#endregion

		/// <summary>
		/// This is read through the raw indexer, so an absent pool id stays null. It carries no
		/// category attribute, so neither dictionary ever includes it.
		/// </summary>
		[PSAVersion ("7.5")]
		public string tmpl_pool_id { get{ return this["tmpl_pool_id"]; } }
		#endregion

		#region Internal Stuff

		/// <summary>
		/// The id selects which template rows are loaded, and loading is deferred until the first
		/// property read.
		/// </summary>
		internal ClientTemplate (int tempate_id, PSAMySQLDatabase db, IZalnotorObjectFactory zalnotorObjectFactory)
			: base(tempate_id, db, zalnotorObjectFactory)
		{
		}
		#endregion

		public IIpAddressPool IpAddressPool
		{
			get
			{
				string poolId = tmpl_pool_id;
				// A missing or empty pool id yields null without calling the factory. Any other
				// text must parse as an Int32, or Int32.Parse throws.
				if (poolId == null || poolId == string.Empty)
				{
					return null;
				}

				return m_zalnotorObjectFactory.CreateIpAddressPool(Int32.Parse(poolId));
			}
		}

		public StringDictionary GetLimits()
		{
			StringDictionary limits = new StringDictionary();

			// Public properties, inherited ones included, are scanned, and reflection gives no
			// guaranteed order, so only the dictionary's content is meaningful.
			PropertyInfo[] propertyInfos = this.GetType().GetProperties();
			Object[] attributes;

			foreach (PropertyInfo propertyInfo in propertyInfos)
			{
				// Properties without ClientLimit, such as the inherited Id and Db and the indexer,
				// give an empty array here and are skipped.
				attributes = propertyInfo.GetCustomAttributes(typeof(ClientLimitAttribute), false);

				// Both tests are required: a limit outside the running version's range is left out
				// entirely instead of appearing as "-1".
				if (attributes.Length == 0 || !checkPSAVersion(propertyInfo) )
				{
					continue;
				}

				// GetValue runs the getter, which can trigger the first database load of the
				// template rows. StringDictionary stores the key lowercased.
				limits.Add( propertyInfo.Name, (string)propertyInfo.GetValue(this, null) );
			}

			return limits;
		}

		/// <summary>
		/// This is the same scan as GetLimits but selects ClientPermissions, so every value here is
		/// a permission string defaulting to "false".
		/// </summary>
		public StringDictionary GetPermissions()
		{
			StringDictionary permissions = new StringDictionary();

			PropertyInfo[] propertyInfos = this.GetType().GetProperties();
			Object[] attributes;

			foreach (PropertyInfo propertyInfo in propertyInfos)
			{
				attributes = propertyInfo.GetCustomAttributes(typeof(ClientPermissionsAttribute), false);

				if (attributes.Length == 0 || !checkPSAVersion(propertyInfo))
				{
					continue;
				}

				permissions.Add(propertyInfo.Name, (string)propertyInfo.GetValue(this, null));
			}

			return permissions;
		}
	}
}
