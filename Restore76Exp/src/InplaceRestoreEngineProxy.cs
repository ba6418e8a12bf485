/*
 * Holds the DNS helpers of the restore engine and the steps that pass restored domains on to the
 * server utilities. A domain's IP is looked up first through getDomainIpFromIpAddresses, then in
 * the zone records, then in the panel database. New zone records are built from the `dns_recs_t`
 * templates and the current domain's subdomains, and mergeDnsRecord inserts a record only when no
 * conflicting or identical one exists. The invoke methods hand m_transactionHelper.CommitedDomains
 * to RestoreCommon.ZalnotorUtilsMonitor. Alias and database checks read the m_existing*
 * collections and the `data_bases` table.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Specialized;

using ForeignMigratorCore;

using psaobsolete;
using psabackup;

namespace Restore76Exp
{

public partial class InplaceRestoreEngine: MigrationEngine, RestoreCommon.MigrationEngineBase, RestoreCommon.MailMigrationEngine, RestoreCommon.DatabaseMigrationEngine, RestoreCommon.DnsMigrationEngine, RestoreCommon.FtpMigrationEngine
{
	/// <summary> Get domain ip or DNS </summary>
	/// <param name="domId"> domain id </param>
	/// <param name="domName"> domain name </param>
	/// <param name="zoneRecords"> </param>
	/// <returns> IP address or null </returns>
	protected string getDomainIpForDNS(string domId, string domName, ArrayList zoneRecords)
	{
		if(domName == null || domName == string.Empty)
			throw new ArgumentException("domName");

		if(zoneRecords == null)
			throw new ArgumentNullException("zoneRecords");

		// The database lookup below is skipped only when this call or the zone records give an IP
		// and m_ipAddressFromDNSDatabase is false.
		string res = getDomainIpFromIpAddresses();
		if(res == null)
		{
			res = getDomainIpFromDNS(domName, zoneRecords);
		}
		// When the flag is set, the database is asked even after an IP was found, but res is
		// replaced only if a row comes back, so an earlier value survives an empty result.
		if(res == null || m_ipAddressFromDNSDatabase)
		{
			FileLog.AddLog("InplaceRestoreEngine::GetDomainIpForDNS try find ip address in PSA Database.");
			PSAMySQLRecordSet rs = m_env.db.query(string.Format("SELECT dns_recs.val FROM domains INNER JOIN (dns_recs INNER JOIN dns_zone ON dns_recs.dns_zone_id = dns_zone.id) ON domains.dns_zone_id = dns_zone.id WHERE domains.id='{0}' and dns_recs.type = 'A' AND (dns_recs.host='{1}.' OR dns_recs.host='www.{1}.')", escapeSqlValue(domId), escapeSqlValue(domName)));
			using (rs)
			{
				if(rs.next())
				{
					res = rs[0];
					FileLog.AddLog(string.Format("InplaceRestoreEngine::GetDomainIpForDNS found ip address '{0}' in PSA Database.", res));
				}
			}
		}

		return res;
	}

	/// <summary> Get domain IP from DNS zone before migration </summary>
	/// <param name="domName"> </param>
	/// <param name="zoneRecords"> </param>
	/// <returns> </returns>
	private string getDomainIpFromDNS(string domName, ArrayList zoneRecords)
	{
		if(domName == null || domName == string.Empty)
			throw new ArgumentException("domName");

		if(zoneRecords == null)
			throw new ArgumentNullException("zoneRecords");

		// Stays null when the list is empty or holds no usable A record, which sends the caller on
		// to the database lookup.
		string ipStr = null;
		if(zoneRecords.Count > 0)
		{
			// Each element is cast to dns_rec, so a list holding any other type throws
			// InvalidCastException.
			foreach(dns_rec rec in zoneRecords)
			{
				// The type test is case-sensitive and records with an empty value are ignored.
				if(rec.m_type == "A" && (rec.m_val != null && rec.m_val != string.Empty))
				{
					if(rec.m_host == domName + '.')
					{
						ipStr = rec.m_val;
						break;
					}
					else if(rec.m_host == "www." + domName + '.' && ipStr == null)
					{
						ipStr = rec.m_val;
					}
				}
			}
		}

		return ipStr;
	}

	private void addDnsTemplate(ObjectDesc dnsZoneDesc, string domName, string displayName, string ipStr)
	{
		if(dnsZoneDesc == null)
			throw new ArgumentNullException("dnsZoneDesc");

		if(domName == null)
			throw new ArgumentNullException("domName");

		if(domName == string.Empty)
			throw new ArgumentException("domName");

		if(ipStr == null)
			throw new ArgumentNullException("ipStr");

		if(ipStr == string.Empty)
			throw new ArgumentException("ipStr");

		if(displayName == null)
			throw new ArgumentNullException("displayName");

		if(displayName == string.Empty)
			throw new ArgumentException("displayName");


		// StringDictionary stores its keys lower-cased. The placeholders in the template text must
		// be written in lower case, because Replace is case-sensitive.
		StringDictionary templData = new StringDictionary();
		templData.Add("<ip>", ipStr);
		templData.Add("<domain>", domName);

		// Each row of the template table becomes one new record in the zone. An empty template
		// table adds nothing.
		PSAMySQLRecordSet rs = m_env.db.query("SELECT `type`, `host`, `val`, `opt`, `displayHost`, `displayVal` FROM `dns_recs_t`");
		using(rs)
		{
			string dnsZoneId = ((dns_zone)dnsZoneDesc.m_obj).m_id;

			while(rs.next())
			{
				dns_rec rec = new dns_rec();
				rec.m_dns_zone_id = dnsZoneId;
				rec.m_type = rs[0];

				templData["<domain>"] = domName;

				rec.m_host = applyDnsTemplate(rs[1], templData);
				rec.m_val = applyDnsTemplate(rs[2], templData);

				// Display fields use the display name. With domName "xn--example" and displayName
				// "exámple", a template host "<domain>." gives "xn--example." and display host
				// "exámple.".
				templData["<domain>"] = displayName;

				rec.m_displayHost = applyDnsTemplate(rs[4], templData);
				rec.m_displayVal = applyDnsTemplate(rs[5], templData);

				rec.m_opt = rs[3];
				// "0" is set as the id of a record that is not stored yet.
				rec.m_id = "0";
				rec.m_time_stamp = getDnsRecorTimeStamp();

				ObjectDesc dnsDesc = createObjectDesc(rec);
				// The record is linked into the zone's object tree only when insert reports
				// success, so failed rows leave dnsZoneDesc.m_childs unchanged.
				if(insert(dnsDesc))
				{
					dnsDesc.m_parents.Add(dnsZoneDesc);
					dnsZoneDesc.m_childs.Add(dnsDesc);
				}
			}
		}
	}

	/// <summary> Add an 'A' record for each subdomain in the given zone </summary>
	/// <param name="dnsZoneDesc"> </param>
	/// <param name="domName"> </param>
	/// <param name="displayName"> </param>
	/// <param name="ipStr"> </param>
	private void addSubdomainsDns(ObjectDesc dnsZoneDesc, string domName, string displayName, string ipStr)
	{
		if(dnsZoneDesc == null)
			throw new ArgumentNullException("dnsZoneDesc");

		if(domName == null)
			throw new ArgumentNullException("domName");

		if(domName == string.Empty)
			throw new ArgumentException("domName");

		if(ipStr == null)
			throw new ArgumentNullException("ipStr");

		if(ipStr == string.Empty)
			throw new ArgumentException("ipStr");

		if(displayName == null)
			throw new ArgumentNullException("displayName");

		if(displayName == string.Empty)
			throw new ArgumentException("displayName");


		// Subdomains are read for m_currentDomain's id, not looked up by domName, so
		// m_currentDomain must already be the domain that owns this zone.
		PSAMySQLRecordSet rs = m_env.db.query(string.Format("SELECT `name`, `displayName` FROM `subdomains` WHERE `dom_id`='{0}'", escapeSqlValue(((domain)m_currentDomain.m_obj).m_id)));
		using (rs)
		{
			string dnsZoneId = ((dns_zone)dnsZoneDesc.m_obj).m_id;

			while(rs.next())
			{
				dns_rec rec = new dns_rec();

				rec.m_dns_zone_id = dnsZoneId;
				rec.m_type = "A";
				// Subdomain "mail" under "example.com" becomes host "mail.example.com.", with the
				// trailing dot of a fully qualified name.
				rec.m_host = string.Format("{0}.{1}.", rs[0], domName);
				rec.m_displayHost = string.Format("{0}.{1}.", rs[1], displayName);
				rec.m_val = ipStr;
				// Every subdomain record points at the same ipStr. Unlike template records, m_opt
				// and m_id are not set here.
				rec.m_displayVal = rec.m_val;
				rec.m_time_stamp = getDnsRecorTimeStamp();

				ObjectDesc dnsDesc = createObjectDesc(rec);
				if(insert(dnsDesc))
				{
					dnsDesc.m_parents.Add(dnsZoneDesc);
					dnsZoneDesc.m_childs.Add(dnsDesc);
				}
			}
		}
	}

	/// <summary>
	/// The members are bit values that can be combined, so UseAll is 1 | 2 | 4 = 7.
	/// </summary>
	[Flags]
	private enum DnsZoneCompareFlags
	{
		None = 0,
		UseHostValue = 1,
		UseValValue = 2,
		UseOptValue = 4,
		UseHostValValue = UseHostValue | UseValValue,
		UseAll = UseHostValue | UseValValue | UseOptValue
	}

	/// <summary> Merge a new dns record </summary>
	/// <param name="dnsDesc"> </param>
	/// <remarks> NS and SOA records are skipped if a record of the same type and host exists in the zone,
	///           CNAME records are skipped if a CNAME or A record with the same host exists,
	///           A records are skipped if a CNAME record with the same host exists.
	///           Otherwise the record is inserted unless an identical record (type, host, displayHost, val, displayVal) is already in the zone. </remarks>
	private bool mergeDnsRecord(ObjectDesc dnsDesc)
	{
		if(dnsDesc == null)
			return false;

		dns_rec rec = dnsDesc.m_obj as dns_rec;
		if(rec == null)
			return false;

		// ToUpper makes the type match case-insensitive. A record with a null m_type throws
		// NullReferenceException here. Types other than NS, SOA, CNAME and A go straight to the
		// duplicate check.
		switch(rec.m_type.ToUpper())
		{
			case "NS":
			case "SOA":
			{
				PSAMySQLRecordSet rs = m_env.db.query(string.Format("SELECT COUNT(*) FROM `dns_recs` WHERE `type`='{0}' AND `host`='{1}' AND `dns_zone_id`='{2}'", escapeSqlValue(rec.m_type), escapeSqlValue(rec.m_host), escapeSqlValue(rec.m_dns_zone_id)));
				using(rs)
				{
					// COUNT(*) comes back as text, so any value other than "0" means a conflicting
					// row exists and the record is not merged.
					if(rs.next() && rs[0] != "0")
						return false;
				}
			}
			break;
			case "CNAME":
			{
				// A CNAME cannot share its host with another CNAME or with an A record, so either
				// one blocks it.
				PSAMySQLRecordSet rs = m_env.db.query(string.Format("SELECT COUNT(*) FROM `dns_recs` WHERE (`type`='CNAME' OR `type`='A') AND `host`='{0}' AND `dns_zone_id`='{1}'", escapeSqlValue(rec.m_host), escapeSqlValue(rec.m_dns_zone_id)));
				using(rs)
				{
					if(rs.next() && rs[0] != "0")
						return false;
				}
			}
			break;
			case "A":
			{
				// An A record only checks for a CNAME on the same host. Several A records on one
				// host are allowed if their values differ.
				PSAMySQLRecordSet rs = m_env.db.query(string.Format("SELECT COUNT(*) FROM `dns_recs` WHERE `type`='CNAME' AND `host`='{0}' AND `dns_zone_id`='{1}'", escapeSqlValue(rec.m_host), escapeSqlValue(rec.m_dns_zone_id)));
				using(rs)
				{
					if(rs.next() && rs[0] != "0")
						return false;
				}
			}
			break;
		}

		// The same builder first serves as the filter for the duplicate count and then as the
		// column list for the insert.
		QueryBuilder query = new QueryBuilder(m_env.db);
		Type type = rec.GetType();
		query.add("type", rec.m_type, psabackup.DbObject.fieldType(type.GetField("m_type")));
		query.add("host", rec.m_host, psabackup.DbObject.fieldType(type.GetField("m_host")));
		query.add("displayHost", rec.m_displayHost, psabackup.DbObject.fieldType(type.GetField("m_displayHost")));
		query.add("val", rec.m_val, psabackup.DbObject.fieldType(type.GetField("m_val")));
		query.add("displayVal", rec.m_displayVal, psabackup.DbObject.fieldType(type.GetField("m_displayVal")));
		query.add("dns_zone_id", rec.m_dns_zone_id, psabackup.DbObject.fieldType(type.GetField("m_dns_zone_id")));
		PSAMySQLRecordSet recordset = query.query("COUNT(*)", "dns_recs");

		using(recordset)
		{
			// Only zero identical rows lead to an insert. An empty result set also falls through
			// to false.
			if(recordset.next() && recordset[0] == "0")
			{
				// time_stamp and opt are added only after the count, so they play no part in
				// deciding whether a record is a duplicate.
				query.add("time_stamp", getDnsRecorTimeStamp(), psabackup.DbObject.fieldType(type.GetField("m_time_stamp")));
				query.add("opt", rec.m_opt,true);

				query.execInsert("dns_recs");
				return true;
			}
		}

		return false;
	}

	/// <summary> Apply a dns template: replace constants with specified values </summary>
	/// <param name="srcStr"> </param>
	/// <param name="templData"> </param>
	/// <returns> </returns>
	private string applyDnsTemplate(string srcStr, StringDictionary templData)
	{
		string res = srcStr;

		// Placeholders are replaced one after another across the whole string. A srcStr of null
		// throws as soon as the dictionary has an entry.
		foreach(DictionaryEntry di in templData)
		{
			res = res.Replace((string)di.Key, (string)di.Value);
		}

		return res;
	}

	/// <summary> Escape a value for use inside a quoted SQL string literal </summary>
	/// <param name="s"> </param>
	/// <returns> </returns>
	private static string escapeSqlValue(string s)
	{
		if(s == null)
			return string.Empty;

		// Backslashes are doubled before quotes are escaped. In the other order, the backslash
		// added for a quote would be doubled again. O'Brien becomes O\'Brien, and a\b becomes
		// a\\b.
		return s.Replace("\\", "\\\\").Replace("'", "\\'");
	}

	protected string getDnsRecorTimeStamp()
	{
		// Uses local time in 24-hour year-month-day hour:minute:second form.
		return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
	}

	protected void setDnsZoneParams(dns_zone dnsZone, bool replaceCurrent)
	{
		if(dnsZone == null)
			throw new ArgumentNullException("dnsZone");

		// With replaceCurrent every one of the ten timing fields takes the default. Otherwise only
		// null or empty fields are filled and values already set are kept.
		if(replaceCurrent || dnsZone.m_expire == null || dnsZone.m_expire == string.Empty)
		{
			dnsZone.m_expire = m_dnsZoneDefaultSettings.Expire;
		}

		if(replaceCurrent || dnsZone.m_expire_unit == null || dnsZone.m_expire_unit == string.Empty)
		{
			dnsZone.m_expire_unit = m_dnsZoneDefaultSettings.ExpireUnit;
		}

		if(replaceCurrent || dnsZone.m_minimum == null || dnsZone.m_minimum == string.Empty)
		{
			dnsZone.m_minimum = m_dnsZoneDefaultSettings.Minimum;
		}

		if(replaceCurrent || dnsZone.m_minimum_unit == null || dnsZone.m_minimum_unit == string.Empty)
		{
			dnsZone.m_minimum_unit = m_dnsZoneDefaultSettings.MinimumUnit;
		}

		if(replaceCurrent || dnsZone.m_refresh == null || dnsZone.m_refresh == string.Empty)
		{
			dnsZone.m_refresh = m_dnsZoneDefaultSettings.Refresh;
		}

		if(replaceCurrent || dnsZone.m_refresh_unit == null ||  dnsZone.m_refresh_unit == string.Empty)
		{
			dnsZone.m_refresh_unit = m_dnsZoneDefaultSettings.RefreshUnit;
		}

		if(replaceCurrent || dnsZone.m_retry == null || dnsZone.m_retry == string.Empty)
		{
			dnsZone.m_retry = m_dnsZoneDefaultSettings.Retry;
		}

		if(replaceCurrent || dnsZone.m_retry_unit == null || dnsZone.m_retry_unit == string.Empty)
		{
			dnsZone.m_retry_unit = m_dnsZoneDefaultSettings.RetryUnit;;
		}

		if(replaceCurrent || dnsZone.m_ttl == null || dnsZone.m_ttl == string.Empty)
		{
			dnsZone.m_ttl = m_dnsZoneDefaultSettings.Ttl;;
		}

		if(replaceCurrent || dnsZone.m_ttl_unit == null || dnsZone.m_ttl_unit == string.Empty)
		{
			dnsZone.m_ttl_unit = m_dnsZoneDefaultSettings.TtlUnit;
		}
	}

	/// <summary> Registers the committed domains for DNS reconfiguration </summary>
	/// <param name="commitedDomainsFileName"> </param>
	protected virtual void invokeDnsMng(string commitedDomainsFileName)
	{
		if(commitedDomainsFileName == null || commitedDomainsFileName == string.Empty)
			throw new ArgumentException("commitedDomainsFileName");

		// The file is only checked for existence. The domains registered come from
		// m_transactionHelper.CommitedDomains, not from the file's contents.
		if(!FileUtils.IsFileExists(commitedDomainsFileName))
			throw new FileNotFoundException(commitedDomainsFileName);

		try
		{
			RestoreCommon.ZalnotorUtilsMonitor.Instance.RegisterDnsMng(m_transactionHelper.CommitedDomains);
		}
		catch(Exception ex)
		{
			// Errors from registration are logged and passed to Msc.HandleException instead of
			// being rethrown here.
			ForeignMigratorCore.Logger.Logger.RegisterError(ex);
			Msc.HandleException(ex, false, true);
		}
	}


	/// <summary> Registers the committed domains for the mail check </summary>
	/// <param name="commitedDomainsFileName"> </param>
	protected virtual void invokeMchk(string commitedDomainsFileName)
	{
		if(commitedDomainsFileName == null || commitedDomainsFileName == string.Empty)
			throw new ArgumentException("commitedDomainsFileName");

		if(!FileUtils.IsFileExists(commitedDomainsFileName))
			throw new FileNotFoundException(commitedDomainsFileName);

		try
		{
			RestoreCommon.ZalnotorUtilsMonitor.Instance.RegisterMchk(m_transactionHelper.CommitedDomains);
		}
		catch(Exception ex)
		{
			ForeignMigratorCore.Logger.Logger.RegisterError(ex);
			Msc.HandleException(ex, false, true);
		}
	}

	/// <summary> Sets the shared SSL domain and registers hosted domains for web server reconfiguration </summary>
	/// <param name="commitedDomainsFileName"> </param>
	protected virtual void invokeWebSrvMng(string commitedDomainsFileName)
	{
		if(commitedDomainsFileName == null || commitedDomainsFileName == string.Empty)
			throw new ArgumentException("commitedDomainsFileName");

		if(!FileUtils.IsFileExists(commitedDomainsFileName))
			throw new FileNotFoundException(commitedDomainsFileName);

		try
		{
			if(m_sharedSSLDomain != null && m_sharedSSLDomain != string.Empty)
			{
				// The vhost argument is escaped as one command-line argument, so a domain name
				// with spaces or shell characters stays a single value.
				m_env.execUtil("websrvmng", "--set-shared-ssl-domain --force " + psacommon.ExecUtils.escapeCmdArgument("--vhost-name=" + m_sharedSSLDomain));
			}
		}
		catch(Exception ex)
		{
			ForeignMigratorCore.Logger.Logger.RegisterError(ex);
			ForeignMigratorCore.Logger.Logger.IgnoreError(ex);
			// here we can ignore "websrvmng" exit code, as it will still work.
		}
		FileLog.AddLog("websrvmng is executed");

		// This registration is outside the try block, so exceptions from it reach the caller,
		// unlike failures of the shared SSL step.
		IList domainsToProcess = new ArrayList();
		foreach(string domainName in m_transactionHelper.CommitedDomains)
		{
			// Domains without hosting have no web server configuration and are left out.
			if(! IsDomainWithouthosting(domainName))
				domainsToProcess.Add(domainName);
		}
		RestoreCommon.ZalnotorUtilsMonitor.Instance.RegisterWebSrvMng(domainsToProcess);
	}

	/// <summary> Registers hosted domains for FTP reconfiguration </summary>
	/// <param name="commitedDomainsFileName"> </param>
	protected virtual void invokeFtpMng(string commitedDomainsFileName)
	{
		if(commitedDomainsFileName == null || commitedDomainsFileName == string.Empty)
			throw new ArgumentException("commitedDomainsFileName");

		if(!FileUtils.IsFileExists(commitedDomainsFileName))
			throw new FileNotFoundException(commitedDomainsFileName);

		// The filtering and the registration are both inside the try block, so any failure is
		// logged and ignored.
		try
		{
			FileLog.AddLog("ftpmng is executed");

			IList domainsToProcess = new ArrayList();
			foreach(string domainName in m_transactionHelper.CommitedDomains)
			{
				if(! IsDomainWithouthosting(domainName))
					domainsToProcess.Add(domainName);
			}

			RestoreCommon.ZalnotorUtilsMonitor.Instance.RegisterFtpMng(domainsToProcess);
		}
		catch(Exception ex)
		{
			ForeignMigratorCore.Logger.Logger.RegisterError(ex);
			ForeignMigratorCore.Logger.Logger.IgnoreError(ex);
		}
	}

	/// <summary> Write string from domainsList to temp file using separator </summary>
	/// <param name="domainsList"> </param>
	/// <param name="separator"> </param>
	/// <returns> Full path of the created file </returns>
	protected string writeStringsIntoTempFile(IList domainsList, string separator)
	{
		if(domainsList == null)
			throw new ArgumentNullException("domainsList");

		// ToArray with typeof(string) throws InvalidCastException if any element is not a string.
		string[] list = (string[])(new ArrayList(domainsList).ToArray(typeof(string)));
		string tmpFilePath = Path.GetTempFileName();
		using(TextWriter tw = new StreamWriter(tmpFilePath))
		{
			// All entries go on a single line joined by separator. An empty list writes one empty
			// line. The caller owns the returned file and must delete it.
			tw.WriteLine(string.Join(separator, list));
		}

		return tmpFilePath;
	}
	/// <summary> Clear Zalnotor's webserver cache </summary>
	private void clearWebSrvCashe()
	{
		// The site cache is cleared only in in-place mode.
		if(!m_inplaceMode)
			return;

		try
		{
			ForeignMigratorCore.Logger.Logger.Debug("Clear Zalnotor web server cashe");
			m_env.execUtil("websrvmng", "--remove-sites-cache");
		}
		catch(Exception ex)
		{
			Msc.HandleException(ex, false, true);
		}

	}

	protected bool isDomainAliasRestoreEnable(domain_alias domainAlias)
	{
		string warning = null;
		string aliasName = domainAlias.m_name;
		string aliasNameWOWWW =  aliasName.IndexOf("www.") == 0 ? aliasName.Substring(4): aliasName;
		string domainName = ((domain)m_currentDomain.m_obj).m_name;

		ForeignMigratorCore.Logger.Logger.Debug("domainAliasNameWOWWW", aliasNameWOWWW);

		if(isDomainExists(aliasName) || isDomainExists(aliasNameWOWWW))
		{
			warning = RL.GetString("WRG_ALIAS_NAME_ALREADY_USING_DOMAIN", aliasName, domainName);
			ForeignMigratorCore.Logger.Logger.Admin(warning);
			ForeignMigratorCore.Logger.Logger.Warning(warning);
			return false;
		}

		if(isSubdomainExists(aliasName) || isSubdomainExists(aliasNameWOWWW))
		{
			warning = RL.GetString("WRG_ALIAS_NAME_ALREADY_USING_SUBDOMAIN", aliasName, domainName);
			ForeignMigratorCore.Logger.Logger.Admin(warning);
			ForeignMigratorCore.Logger.Logger.Warning(warning);
			return false;
		}

		return true;
	}

	protected virtual int getZalnotorDatabaseId(string dbtype, ref string dbname)
	{
		// Every database of the given type is fetched and compared in code, so the name match is
		// case-insensitive whatever the database collation is.
		PSAMySQLRecordSet rs = m_env.db.query(string.Format("select id, name from data_bases where type='{0}'", escapeSqlValue(dbtype)));
		using(rs)
		{
			while(rs.next())
			{
				if(string.Compare(rs[1], dbname, true) == 0)
				{
					// On a match the caller's name is replaced by the stored spelling. "MyDB"
					// becomes "mydb" if that is how the row holds it.
					dbname = rs[1];
					return int.Parse(rs[0]);
				}
			}
		}

		// -1 means no database of that type has this name. int.Parse throws if the id column is
		// not numeric.
		return -1;
	}


	private bool isDomainExists(string domainName)
	{
		if(domainName == null || domainName == string.Empty)
			throw new ArgumentException("domainName");

		// Checks only the m_existingDomains collection, so it must be filled before these checks
		// run.
		return m_existingDomains.Contains(domainName);
	}

	private bool isDomainAliasExists(string domainAliasName)
	{
		if(domainAliasName == null || domainAliasName == string.Empty)
			throw new ArgumentException("subdomainName");

		return m_existingDomainAliases.ContainsKey(domainAliasName);
	}

	private bool isSubdomainExists(string subdomainName)
	{
		if(subdomainName == null || subdomainName == string.Empty)
			throw new ArgumentException("subdomainName");

		return m_existingSubdomains.Contains(subdomainName);
	}
}

}
