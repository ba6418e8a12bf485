using System;
using System.Collections;
using System.IO;
using System.Reflection;
using ForeignMigratorCore;
using ForeignMigratorCore.RestoreManager;
using psabackup;
using psaobsolete;
using RestoreCommon;
using Restore76Exp;

namespace migrmng.Tests
{
	/// <summary>
	/// Crosses into the application domain of RestoreEngineTests; only its own domain loads the
	/// engine's types.
	/// </summary>
	public class RestoreEngineRunner : MarshalByRefObject
	{
		/// <summary>
		/// The engine's assemblies are those of the install tree, the base of this domain.
		/// </summary>
		public RestoreEngineRunner()
		{
			// Resolves by simple name from this domain's base folder, whatever version or culture
			// is asked for. Returns null when there is no such file.
			AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs e)
			{
				string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, new AssemblyName(e.Name).Name + ".dll");
				return File.Exists(file) ? Assembly.LoadFrom(file) : null;
			};
		}

		public Hashtable Run(string scenario, object[] args)
		{
			// Statics belong to each application domain, so this must be set here, where the
			// engine runs.
			MigratorConfig.WorkDirectory = AppDomain.CurrentDomain.BaseDirectory;
			// The scenario is chosen by name, so the calling domain never loads the engine's
			// types. A wrong name makes GetMethod return null. An exception inside the scenario
			// comes out wrapped in a TargetInvocationException.
			return (Hashtable)typeof(RestoreEngineScenarios).GetMethod(scenario).Invoke(new RestoreEngineScenarios(), args);
		}
	}

	/// <summary>
	/// Drives the panel engine and reports what the panel then holds. Each method removes the rows
	/// it made.
	/// </summary>
	internal class RestoreEngineScenarios
	{
		private readonly PSAMySQLDatabase m_db = new PSAMySQLDatabase();
		private readonly string m_utilitiesLog = Path.Combine(MigratorConfig.ZalnotorInstallDir, "admin", "logs", "utilities.log");
		/// <summary>
		/// Length of utilities.log when the last engine was created; utilities() reads from this
		/// offset.
		/// </summary>
		private long m_logStart;

		private string value(string sql)
		{
			using (PSAMySQLRecordSet rs = m_db.query(sql))
			{
				// First column of the first row, or null when the query returns no rows.
				return rs.next() ? rs[0] : null;
			}
		}

		private InplaceRestoreEngine newEngine()
		{
			InplaceRestoreEngine engine = new InplaceRestoreEngine(false);
			engine.Init();
			// Measured after Init, so lines written by Init itself are not counted.
			m_logStart = File.Exists(m_utilitiesLog) ? new FileInfo(m_utilitiesLog).Length : 0;
			return engine;
		}

		/// <summary>
		/// The utilities run since the engine started, without their temp file arguments.
		/// </summary>
		private string utilities(string domainName)
		{
			ArrayList lines = new ArrayList();
			using (FileStream stream = File.OpenRead(m_utilitiesLog))
			{
				stream.Seek(m_logStart, SeekOrigin.Begin);
				foreach (string line in new StreamReader(stream).ReadToEnd().Split('\n'))
				{
					// Other lines count only if they contain the domain name, so entries from
					// other domains are skipped.
					if (line.StartsWith("websrvmng --reconfigure-vhosts") || line.StartsWith("mchk --domains"))
						lines.Add(line.Substring(0, line.IndexOf(" --", line.IndexOf(" --") + 1)));
					else if (line.IndexOf(domainName) >= 0)
						lines.Add(line);
				}
			}
			// An empty string when no line matched.
			return string.Join("|", (string[])lines.ToArray(typeof(string)));
		}

		private static client newClient(string login, string pname)
		{
			client param = new client();
			param.m_login = login;
			param.m_pname = pname;
			param.m_passwd = "pw";
			param.m_status = "0";
			return param;
		}

		private static domain newDomain(string name, string displayName)
		{
			domain param = new domain();
			param.m_name = name;
			param.m_displayName = displayName;
			param.m_htype = "none";
			param.m_status = "0";
			return param;
		}

		private void removeClient(string login)
		{
			string clientId = value("SELECT id FROM clients WHERE login = '" + login + "'");
			// Without a client row this returns before the sys_users delete as well.
			if (clientId == null)
				return;
			// Every join goes through domains or clients, so those rows are deleted last. DNS
			// records go before their zone.
			foreach (string sql in new string[] {
				"DELETE r FROM dns_recs r JOIN domains d ON r.dns_zone_id = d.dns_zone_id WHERE d.cl_id = {0}",
				"DELETE z FROM dns_zone z JOIN domains d ON z.id = d.dns_zone_id WHERE d.cl_id = {0}",
				"DELETE h FROM hosting h JOIN domains d ON h.dom_id = d.id WHERE d.cl_id = {0}",
				"DELETE l FROM limits l JOIN clients c ON l.id = c.limits_id WHERE c.id = {0}",
				"DELETE r FROM repository r JOIN clients c ON r.rep_id = c.pool_id WHERE c.id = {0}",
				"DELETE FROM domains WHERE cl_id = {0}",
				"DELETE FROM clients WHERE id = {0}" })
			{
				m_db.query(string.Format(sql, clientId)).Dispose();
			}
			m_db.query("DELETE FROM sys_users WHERE login = '" + login + "'").Dispose();
		}

		public Hashtable CommitHostedDomain(string login, string domainName, string displayName)
		{
			Hashtable seen = new Hashtable();
			string vhost = Path.Combine(psa.getInstance()["HTTPD_VHOSTS_D"], domainName);
			try
			{
				InplaceRestoreEngine engine = newEngine();
				engine.BeginTransaction();
				engine.AddClient(ObjectMigrationStage.Begin, newClient(login, "Tester"));
				engine.AddDomain(ObjectMigrationStage.Begin, newDomain(domainName, displayName));

				ip_address ip = new ip_address();
				ip.m_ip_address = "127.0.0.1";
				sys_user sysUser = new sys_user();
				sysUser.m_login = login;
				account acnt = new account();
				acnt.m_password = "pw";
				acnt.m_type = "plain";
				engine.AddHosting(ObjectMigrationStage.Begin, new hosting(), ip, sysUser, acnt);
				// Begin and End stages bracket the nested objects. Each object ends in the reverse
				// order it began: hosting, then domain, then client.
				engine.AddHosting(ObjectMigrationStage.End, null, null, null, null);

				engine.AddDomain(ObjectMigrationStage.End, newDomain(domainName, displayName));
				engine.AddClient(ObjectMigrationStage.End, null);
				engine.CommitTransaction();
				engine.Finish();
				// The utilities run here, before the panel and the utilities log are read.
				ZalnotorUtilsMonitor.Instance.ExecAllUtils();

				seen["domainOfClient"] = value("SELECT COUNT(*) FROM domains d, clients c WHERE d.cl_id = c.id AND d.name = '" + domainName + "' AND c.login = '" + login + "'");
				// The record's host is the fully qualified name, with its trailing dot.
				seen["dnsA"] = value("SELECT r.val FROM dns_recs r, domains d WHERE r.dns_zone_id = d.dns_zone_id AND d.name = '" + domainName + "' AND r.type = 'A' AND r.host = '" + domainName + ".'");
				seen["httpdocs"] = Directory.Exists(Path.Combine(vhost, "httpdocs")).ToString();
				seen["clientByDisplayName"] = engine.GetClientByDomainName(displayName);
				seen["clientByInjection"] = engine.GetClientByDomainName("x' OR '1'='1");
				seen["utilities"] = utilities(domainName);
			}
			finally
			{
				// Cleanup runs even if a step above threw, so later runs start without this
				// client.
				removeClient(login);
				if (Directory.Exists(vhost))
					Directory.Delete(vhost, true);
			}
			return seen;
		}

		public Hashtable RollBackDomain(string login, string domainName)
		{
			Hashtable seen = new Hashtable();
			try
			{
				InplaceRestoreEngine engine = newEngine();
				engine.BeginTransaction();
				engine.AddClient(ObjectMigrationStage.Begin, newClient(login, "Tester"));
				engine.AddDomain(ObjectMigrationStage.Begin, newDomain(domainName, domainName));
				engine.AddDomain(ObjectMigrationStage.End, newDomain(domainName, domainName));
				engine.AddClient(ObjectMigrationStage.End, null);
				engine.RollbackTransaction();
				engine.Finish();
				ZalnotorUtilsMonitor.Instance.ExecAllUtils();

				seen["clients"] = value("SELECT COUNT(*) FROM clients WHERE login = '" + login + "'");
				seen["domains"] = value("SELECT COUNT(*) FROM domains WHERE name = '" + domainName + "'");
				seen["utilities"] = utilities(domainName);
			}
			finally
			{
				removeClient(login);
			}
			return seen;
		}

		/// <summary>
		/// Restores a small structure (one client, domain, hosting, subdomains, a database) with
		/// an IP map, as the restore manager does.
		/// </summary>
		public Hashtable RestoreSmallDump(string name, string directory)
		{
			Hashtable seen = new Hashtable();
			string login = "r8" + name, domainName = "r8" + name + ".example";
			string longName = "db" + name + "_with_a_name_longer_than_the_panel_takes";
			string structure = Path.Combine(directory, "structure.xml");
			File.WriteAllText(structure,
				"<dump><Client login='" + login + "' pname='R8 " + name + "'>" +
				"<Domain dom_name='" + domainName + "' displayName='" + domainName + "'>" +
				"<Hosting fp_adm='" + login + "'><SysUser login='" + login + "'/><Account type='plain' password='pw'/>" +
				"<IpAddress ip_address='10.9.8.7'/><VirtualDirectory name='/' path='httpdocs'/></Hosting>" +
				"<DnsRecord type='A' host='" + domainName + ".' ip_val='10.9.8.7'/>" +
				"<SubDomain name='a.b' display_name='a.b'/><SubDomain name='shop' display_name='shop'/>" +
				"<DataBase db_name='" + longName + "' db_type='mysql'><DBUser login='u" + name + "' passwd='p'/></DataBase>" +
				"</Domain></Client></dump>");
			try
			{
				InplaceRestoreEngine engine = newEngine();
				IDatabaseMappingManager mapping = DatabaseMappingManager.Create(null);
				RestoreStructure restore = new RestoreStructure(null, directory, engine, mapping);
				restore.PrepareIpAddressesPairs("<map><shared><ip><source>10.9.8.7</source><destination>127.0.0.1</destination></ip></shared></map>");
				restore.Do(AdminRestoringFlags.restore_nothing, structure);
				engine.Finish();

				seen["migrated"] = string.Join(",", new ArrayList(restore.DomainsMigrated).ToArray(typeof(string)) as string[]);
				seen["hostingIp"] = value("SELECT ip.ip_address FROM hosting h JOIN domains d ON h.dom_id = d.id JOIN ip_addresses ip ON ip.id = h.ip_address_id WHERE d.name = '" + domainName + "'");
				// DISTINCT shows duplicate A records only once.
				seen["dnsA"] = value("SELECT GROUP_CONCAT(DISTINCT r.val) FROM dns_recs r JOIN domains d ON r.dns_zone_id = d.dns_zone_id WHERE d.name = '" + domainName + "' AND r.type = 'A' AND r.host = '" + domainName + ".'");
				seen["subdomains"] = value("SELECT GROUP_CONCAT(s.name) FROM subdomains s JOIN domains d ON s.dom_id = d.id WHERE d.name = '" + domainName + "'");
				seen["database"] = value("SELECT b.name FROM data_bases b JOIN domains d ON b.dom_id = d.id WHERE d.name = '" + domainName + "'");
				// Maps the name the panel gave back to the longer name written in structure.xml.
				seen["databaseInDump"] = mapping.GetOriginalDatabaseName("mysql", (string)seen["database"]);
				seen["databaseUser"] = value("SELECT u.login FROM db_users u JOIN data_bases b ON u.db_id = b.id JOIN domains d ON b.dom_id = d.id WHERE d.name = '" + domainName + "'");
			}
			finally
			{
				// Database users go before their databases, and subdomains go before removeClient
				// deletes the domain that every one of these joins needs.
				foreach (string sql in new string[] {
					"DELETE u FROM db_users u JOIN data_bases b ON u.db_id = b.id JOIN domains d ON b.dom_id = d.id WHERE d.name = '" + domainName + "'",
					"DELETE b FROM data_bases b JOIN domains d ON b.dom_id = d.id WHERE d.name = '" + domainName + "'",
					"DELETE s FROM subdomains s JOIN domains d ON s.dom_id = d.id WHERE d.name = '" + domainName + "'" })
				{
					m_db.query(sql).Dispose();
				}
				removeClient(login);
				string vhost = Path.Combine(psa.getInstance()["HTTPD_VHOSTS_D"], domainName);
				if (Directory.Exists(vhost))
					Directory.Delete(vhost, true);
			}
			return seen;
		}

		/// <summary>
		/// The restore manager the loader picks for each panel version, and the restore manager
		/// into the panel.
		/// </summary>
		public Hashtable PickRestoreManagers()
		{
			Hashtable seen = new Hashtable();
			foreach (string version in new string[] { "7.6", "8.0", "8.1.1", "8.2" })
			{
				// The same format ID and format version for every panel version. The value is null
				// when the loader returns no manager.
				IMigratorRestore manager = MigratorRestoreManager.GetRestoreManager(new Version(version), "{7ADEA586-78CA-48c0-BC7E-74C6AEF7EBAE}", new Version(1, 0));
				seen[version] = manager == null ? null : manager.GetType().FullName;
			}
			MigratorRestoreMng.Load();
			DumpDescription dump = new DumpDescription("{10FB3A3D-BBCC-4270-9B67-28024D279180}", new MigrationParameters());
			dump.m_FormatID = "{0F34DC20-1EB5-454d-8A99-F70392C240D1}";
			MigratorRestoreMng restoreMng = MigratorRestoreMng.GetSafeMigratorRestoreMng(dump);
			seen["panel"] = restoreMng == null ? null : restoreMng.GetType().FullName;
			return seen;
		}

		public Hashtable MapExistingClient(string login)
		{
			Hashtable seen = new Hashtable();
			// The login must have at least two characters, or Substring throws.
			string name = login.Substring(2);
			try
			{
				InplaceRestoreEngine engine = newEngine();
				engine.BeginTransaction();
				engine.AddClient(ObjectMigrationStage.Begin, newClient(login, "Tester " + name));
				limit first = new limit();
				first.m_limit_name = "max_dom";
				first.m_value = "1";
				engine.AddClientLimit(first);
				engine.AddClient(ObjectMigrationStage.End, null);
				engine.CommitTransaction();

				// The same login again: the client is the panel's, its limits list is extended.
				engine.BeginTransaction();
				// A different pname on the second pass shows whose pname the panel keeps.
				engine.AddClient(ObjectMigrationStage.Begin, newClient(login, "Other"));
				limit changed = new limit();
				changed.m_limit_name = "max_dom";
				changed.m_value = "2";
				engine.AddClientLimit(changed);
				limit added = new limit();
				added.m_limit_name = "max_box";
				added.m_value = "5";
				engine.AddClientLimit(added);
				engine.AddClient(ObjectMigrationStage.End, null);
				engine.CommitTransaction();

				seen["clients"] = value("SELECT COUNT(*) FROM clients WHERE login = '" + login + "'");
				seen["pname"] = value("SELECT pname FROM clients WHERE login = '" + login + "'");
				// One line of name=value pairs joined by ';', for example "a=1;b=2". It is sorted
				// by limit name so row order does not matter.
				seen["limits"] = value("SELECT GROUP_CONCAT(CONCAT(limit_name, '=', value) ORDER BY limit_name SEPARATOR ';') FROM limits WHERE id = (SELECT limits_id FROM clients WHERE login = '" + login + "')");

				// The same engine, called through its mail side.
				MailMigrationEngine mail = engine;
				seen["mailClientFound"] = mail.SetMailClientAccount(ObjectMigrationStage.Begin, login).ToString();
				mail.SetMailClientAccount(ObjectMigrationStage.End, login);
				// A login with no client, probed with Begin only and no matching End.
				seen["unknownMailClientFound"] = mail.SetMailClientAccount(ObjectMigrationStage.Begin, login + "-none").ToString();
				engine.Finish();
			}
			finally
			{
				removeClient(login);
			}
			return seen;
		}
	}
}
