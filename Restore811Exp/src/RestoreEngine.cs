/*
 * Extends the 8.0 restore engine with per-database-server handling and alias DNS zones.
 * SetDatabaseServer switches the current server, resets the cached MSSQL/MySQL checks and scopes
 * database lookups and new database records to that server's id. DNS zones are collected in
 * COLLECT_DATA and completed in MERGE_DATA, attached to the open alias when there is one.
 * processDNS then merges the records of zones whose name differs from the domain name.
 */
using System;
using System.Collections;

using psabackup;
using psaobsolete;
using psacommon;
using RestoreCommon;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;
using ForeignMigratorCore.ZalnotorData;
using MigrModels76;
using Restore76Exp;

namespace Restore811Exp
{
	public class RestoreEngine: Restore80Exp.RestoreEngine, IMigrationEngine811
	{
		// current processed DBServer
		ZalnotorDBServerInfo m_currentDbServerInfo;
		bool m_currentDomainCOntainsDNSZone;

		public RestoreEngine(bool forInplace)
			:
			base(forInplace)
		{
			Logger.Debug("RestoreEngine for Zalnotor 8.1.1 created");
		}

		override protected void onEngineInitialized()
		{
			ZalnotorUtilsMonitor.Instance.Init(new ZalnotorUtilsExecutor(m_inplaceMode));
		}

		/*
		 * Current db state
		 */

		override public DbConnectionState MsSqlState
		{
			get
			{
				// The result is cached per server. If m_env is still null, the flag stays unset,
				// NOT_INSTALLED is returned and the check is retried on the next read.
				if( m_mssqlConfigurationChecked )
					return m_mssqlDConnectionbState;
				m_mssqlDConnectionbState = DbConnectionState.NOT_INSTALLED;
				if( m_env != null )
				{
					m_mssqlDConnectionbState
							= getMSSQLServerState( m_currentDbServerInfo );
					m_mssqlConfigurationChecked = true;
				}
				return m_mssqlDConnectionbState;
			}
		}

		override public DbConnectionState MySqlState
		{
			get
			{
				if( m_mysqlConfigurationChecked )
					return m_mysqlDbConnectionbState;
				m_mysqlDbConnectionbState = DbConnectionState.NOT_INSTALLED;
				if( m_env != null )
				{
					m_mysqlDbConnectionbState = getMySQLServerState( m_currentDbServerInfo );
					m_mysqlConfigurationChecked = true;
				}
				return m_mysqlDbConnectionbState;
			}
		}

		/*
		 * AddDns
		 * different for alias!
		 * */

		override public bool AddDnsZone( ObjectMigrationStage stage, dns_zone param )
		{
			if( param == null )
				throw new ArgumentNullException("param");
			if( null == m_currentDomain )
				return false;
			Logger.Debug( "AddDnsZone", stage.ToString() );
			switch( stage )
			{
				case ObjectMigrationStage.COLLECT_DATA:
					{
						setDnsZoneParams( param, false );
						ObjectDesc dnsDesc = createObjectDesc( param );
						if( !insert(dnsDesc ))
							return false;
						string domain_id = ((dns_zone)dnsDesc.m_obj).m_id;
						ObjectDesc refCurrentDomain;
						// A zone that arrives while an alias is open belongs to the alias, not the
						// domain. The flag stops AddDomainAlias from creating a second zone for
						// it.
						if( null != m_currentAlias )
						{
							refCurrentDomain = m_currentAlias;
							((domain_alias)m_currentAlias.m_obj).m_dns_zone_id = domain_id;
							m_currentDomainCOntainsDNSZone = true;
						}
						else
						{
							refCurrentDomain = m_currentDomain;
							((domain)m_currentDomain.m_obj).m_dns_zone_id = domain_id;
						}
						dnsDesc.m_parents.Add( refCurrentDomain );
						refCurrentDomain.m_childs.Add( dnsDesc );
						refCurrentDomain.saveAgain(m_env );
						m_currentDnsZone = dnsDesc;
						// Each collected zone gets an empty record list keyed by its descriptor,
						// and mergeDNSZones later walks these lists.
						m_currentDomainDNSRecords.Add( m_currentDnsZone, new ArrayList() );
					}
					break;
				case ObjectMigrationStage.MERGE_DATA:
					{
						// Copies the SOA timing values and units onto the zone stored in
						// COLLECT_DATA, then saves and closes that zone.
						dns_zone dnsZone = (dns_zone)m_currentDnsZone.m_obj;
						dnsZone.m_minimum = param.m_minimum;
					    dnsZone.m_minimum_unit = param.m_minimum_unit;
					    dnsZone.m_refresh = param.m_refresh;
					    dnsZone.m_refresh_unit = param.m_refresh_unit;
						dnsZone.m_retry = param.m_retry;
					    dnsZone.m_retry_unit = param.m_retry_unit;
						dnsZone.m_ttl = param.m_ttl;
					    dnsZone.m_ttl_unit = param.m_ttl_unit;
					    dnsZone.m_expire = param.m_expire;
					    dnsZone.m_expire_unit = param.m_expire_unit;
						setDnsZoneParams( dnsZone, false );
					    m_currentDnsZone.saveAgain( m_env );
						m_currentDnsZone = null;
					}
					break;
				default:
					break;
			}
			return true;
		}

		override public bool AddDomainAlias( ObjectMigrationStage stage, domain_alias alias )
		{
			try
			{
				if( null == alias )
					throw new ArgumentNullException( "alias" );
				if( null == m_currentDomain )
					return false;
				switch( stage )
				{
					case ObjectMigrationStage.COLLECT_DATA:
						m_currentDomainCOntainsDNSZone = false;
						return base.AddDomainAlias( stage, alias );
					case ObjectMigrationStage.MERGE_DATA:
						// A zone is created here only for an alias that received no zone of its
						// own. On failure this returns false and leaves the alias open.
						if( !m_currentDomainCOntainsDNSZone && !createAliasDnsZone( m_currentAlias ) ) // super class function
							return false;
						m_currentAlias = null;
						break;
				}
				return true;
			}
			catch( Exception ex )
			{
				// Any exception, including a null alias, ends as a logged false result.
				Logger.IgnoreError( ex );
				return false;
			}
		}
		/*
		processDNSes
		*/
		override protected void processDNS()
		{
			base.processDNS();
			mergeDNSZones();
		}
		
		override protected int getZalnotorDatabaseId( string dbtype, ref string dbname )
		{
			int dbServerId;
			// The lookup runs only when the current server id parses as an integer; an id of "" or
			// "abc" gives -1.
			if( ( m_currentDbServerInfo != null ) && ( m_currentDbServerInfo.Id != null )
				&& ( m_currentDbServerInfo.Id != String.Empty )
				&& int.TryParse( m_currentDbServerInfo.Id, out dbServerId ) )
				using( PSAMySQLRecordSet rsDBs = m_env.db.query( String.Format( "select id, name from data_bases where type='{0}' and db_server_id={1}", escapeSqlLiteral( dbtype ), dbServerId ) ) )
				{
					while( rsDBs.next() )
					{
						// Names match case-insensitively. On a hit, dbname is rewritten to the
						// stored spelling, so "Shop" becomes "shop", and that row's id is
						// returned.
						if( String.Compare( rsDBs[1], dbname, true ) == 0 )
						{
							dbname = rsDBs[1];
							return int.Parse( rsDBs[0] );
						}

					}
				}
			return -1;
		}

		/// <summary>
		/// Doubles backslashes and single quotes for use inside a quoted SQL literal, so o'k
		/// becomes o''k; null yields an empty string.
		/// </summary>
		private static string escapeSqlLiteral( string value )
		{
			if( value == null )
				return String.Empty;
			return value.Replace( "\\", "\\\\" ).Replace( "'", "''" );
		}
		
		override public bool AddDataBase( ObjectMigrationStage stage, data_base param )
		{
			// A record with no server id, an empty one or "0" is assigned to the server being
			// restored; an explicit id is kept.
			if( m_currentDbServerInfo != null )
			{
				// replace dbserver
				if( ( param.m_db_server_id == null ) || ( param.m_db_server_id == string.Empty )
					|| ( param.m_db_server_id == "0" ) )
					param.m_db_server_id = m_currentDbServerInfo.Id;
			}
			return base.AddDataBase( stage, param )
			;
		}
		
		override public void SetDatabaseServerForRestore( ZalnotorDBServerInfo dbServerInfo )
		{
			base.SetDatabaseServerForRestore( dbServerInfo );
			m_currentDbServerInfo = dbServerInfo ;
		}

		protected override bool allowDnsAliasZoneRecordsMigration()
		{
			return true;
		}

		#region IMigrationEngine811 Members

		public void SetDatabaseServer( ZalnotorDBServerInfo dbServerInfo )
		{
			// Clearing both flags makes the next MsSqlState and MySqlState read query the new
			// server.
			m_currentDbServerInfo = dbServerInfo;
			m_mssqlConfigurationChecked = false;
			m_mysqlConfigurationChecked = false;
		}

		#endregion

		private void mergeDNSZones()
		{
			string validDomainName = ((domain)m_currentDomain.m_obj).m_name;
			foreach( DictionaryEntry keyValue in m_currentDomainDNSRecords )
			{
				ObjectDesc dnsZone = (ObjectDesc)keyValue.Key;
				// A zone named like the domain itself is left alone; every other zone, such as an
				// alias zone, has its collected records merged.
				if( ( (dns_zone)dnsZone.m_obj ).m_name != validDomainName )
					mergeDnsZoneRecords( dnsZone, (ArrayList)keyValue.Value );
			}
			
		}
	}
}
