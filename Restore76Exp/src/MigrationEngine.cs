/*
 * Declares the contract a restore target must fulfil to receive objects read from a backup, on top
 * of RestoreCommon.MigrationEngineBase. It exposes some read-only state: an attachment-directory
 * table, two database connection states, a MySQL connection and a list of restored domains. Every
 * other member is an Add or Set method that takes a backup record, mostly from psabackup, and
 * returns a bool. Methods for container objects such as clients, domains, mail, hosting and
 * subdomains also take an ObjectMigrationStage, while methods for their child items take only the
 * record. The interface itself fixes no call order.
 */
using System.Web;
using System.Net.Sockets;
using System.Resources;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Collections;
using System.Collections.Specialized;
using psaobsolete;
using ForeignMigratorCore;

namespace Restore76Exp
{
	/// <summary>
	/// Implementers must also satisfy every member of RestoreCommon.MigrationEngineBase.
	/// </summary>
	public interface MigrationEngine : RestoreCommon.MigrationEngineBase
	{
		/// <summary>
		/// An untyped Hashtable, so callers must cast both keys and values.
		/// </summary>
		Hashtable DomainAttachmentsDir {get;}
		/// <summary>
		/// MS SQL and MySQL connection states are kept separately, so each server kind can be
		/// checked on its own.
		/// </summary>
		DbConnectionState MsSqlState {get;}
		DbConnectionState MySqlState {get;}
		/// <summary>
		/// The only member that hands out a connection object itself rather than a state.
		/// </summary>
		PSAMySQLDatabase ZalnotorDBConnection {get;}
		
		///////////////////////////////////////////////////////////////////////////////
		// addition zone
		bool AddMisc(psabackup.misc param);
		/// <summary>
		/// Takes a stage, unlike AddIPInClientPool, which receives the same ip_address record
		/// without one.
		/// </summary>
		bool AddIPAddress(ObjectMigrationStage stage, psabackup.ip_address param);
		bool SetAdminPassword( string password);
		
		/// <summary>
		/// Pairs with GetSharedSSLDomain, which reads back the domain name set here.
		/// </summary>
		bool SetSharedSSLDomain( string domainName);
		string GetSharedSSLDomain();
		
		bool AddCertificate( psabackup.certificate cert);
		
		bool AddClientTemplate( ObjectMigrationStage stage, psabackup.template param);
		/// <summary>
		/// Template data arrives as separate tmpldata records apart from the template passed to
		/// AddClientTemplate.
		/// </summary>
		bool AddClientTemplateData( psabackup.tmpldata param);
		
		bool AddClient( ObjectMigrationStage stage, psabackup.client param);
		bool AddClientLimit(psabackup.limit param);
		bool AddClientParameter(psabackup.cl_param param);
		bool AddClientPermission(psabackup.permission param);
		bool AddIPInClientPool(psabackup.ip_address param); 
		 
		bool AddClientSkeleton(string archive);
		
		bool AddDomainTemplate(ObjectMigrationStage stage, psabackup.template param);
		/// <summary>
		/// Same template type as AddDomainTemplate, but a separate entry point for templates tied
		/// to a client.
		/// </summary>
		bool AddDomainTemplateToClient(ObjectMigrationStage stage, psabackup.template param);
		
		bool AddDomainTemplateData(psabackup.tmpldata param);
		
		bool AddDomain(ObjectMigrationStage stage, psabackup.domain param);
		bool AddDnsZone(ObjectMigrationStage stage, psabackup.dns_zone param);
            
		bool AddDnsRecord(psabackup.dns_rec param);
		bool AddDomainLimit(psabackup.limit param);
		/// <summary>
		/// Takes a card record as well as the user record.
		/// </summary>
		bool AddDomainUser(ObjectMigrationStage stage, psabackup.dom_level_usr param, psabackup.card usrCard);
            
		bool AddDomainUserPermission(psabackup.permission param);
		bool AddDomainParameter(psabackup.dom_param param);
		bool AddOdbcDsn(psabackup.dsn param);
            
		/// <summary>
		/// Like FTP users, FPSE users, hosting and subdomains, a web user comes with both its
		/// sys_user and its account record.
		/// </summary>
		bool AddWebUser(psabackup.web_user param, psabackup.sys_user sysUsr,psabackup.account acnt);
		bool AddDomainService(ObjectMigrationStage stage, psabackup.domainservice param);
		bool AddDomainServiceParameter(psabackup.parameter param);
		
		bool AddDomainAlias(ObjectMigrationStage stage, psabackup.domain_alias param);
		bool AddDataBase(ObjectMigrationStage stage, psabackup.data_base param);
		bool AddDataBaseUser(psabackup.db_user param);

		bool AddMail(ObjectMigrationStage stage, psabackup.mail param, psabackup.account acnt);
		bool AddMailParameter(psabackup.mn_param param);
		bool AddMailGroup(psabackup.mail_redir param);
		bool AddMailResponder(ObjectMigrationStage stage, psabackup.mail_resp param);
		bool AddRespAttach(psabackup.resp_attach param);
		bool AddRespForward(psabackup.resp_forward param);
		bool AddMailAlias(psabackup.mail_alias param);
		bool AddMailList(ObjectMigrationStage stage, psabackup.maillist param);
		/// <summary>
		/// Takes a plain string rather than a backup record.
		/// </summary>
		bool AddMailListMember(string param);
		bool AddSAConf(ObjectMigrationStage stage, psabackup.sa_conf param);
		bool AddSAList(psabackup.sa_list param);
		bool AddSAParam(psabackup.sa_param param);
		
		bool AddWebApp(psabackup.webapp param);
		bool AddCustomButton(psabackup.custom_buttons param);
		/// <summary>
		/// Forwarding takes its ip_address record as a separate argument.
		/// </summary>
		bool AddForwarding(ObjectMigrationStage stage, psabackup.forwarding param,psabackup.ip_address ip);
		
		bool AddHosting(ObjectMigrationStage stage, psabackup.hosting param,psabackup.ip_address ip,psabackup.sys_user sysUsr,psabackup.account acnt);
		
		/// <summary>
		/// The hosting file and directory methods come in plain, Http and HttpSSL variants, and
		/// each takes a source directory plus a path relative to it.
		/// </summary>
		bool AddHostingFile(string sourceDirectory,string relativePath);
		bool AddHostingHttpFile(string sourceDirectory,string relativePath);
		bool AddHostingHttpSSLFile(string sourceDirectory,string relativePath);
		bool AddHostingDirectory(string sourceDirectory,string relativePath);
		bool AddHostingHttpDirectory(string sourceDirectory,string relativePath);
		bool AddHostingHttpSSLDirectory(string sourceDirectory,string relativePath);

		/// <summary>
		/// Uses ForeignMigratorCore types instead of psabackup records, as does AddVirtualDir.
		/// </summary>
		bool AddMimeType(ForeignMigratorCore.mime_type mtype);
		bool AddVirtualDir(ObjectMigrationStage stage, ForeignMigratorCore.virtual_directory vdir);
		/// <summary>
		/// Both limits arrive as strings, so turning them into numbers is left to the
		/// implementation.
		/// </summary>
		bool AddPerformance(string bandwidth, string max_connections);
		bool AddLogRotation(psabackup.log_rotation param);
		
		/// <summary>
		/// The only member that takes a MigrModels76 type.
		/// </summary>
		bool AddCustomError(MigrModels76.CustomError customError);
		
		bool AddAnonFtp(psabackup.anon_ftp anonFtp);
		bool AddFtpUser(psabackup.ftp_user ftpUser, psabackup.sys_user sysUser,psabackup.account acnt);
		bool AddFpseUser(psabackup.fpse_user fpseUser, psabackup.sys_user sysUser,psabackup.account acnt);
		bool AddProtectedDir(ObjectMigrationStage stage, psabackup.protected_dir param);
            
		bool AddProtectedDirUser(psabackup.pd_user param, psabackup.account acnt);
		bool AddSharedSSLLink(psabackup.shared_ssl_link param);
		bool AddSubdomain(ObjectMigrationStage stage, psabackup.subdomain param,psabackup.sys_user sysUsr,psabackup.account acnt);
		
		/// <summary>
		/// Mirrors the hosting file and directory methods, with the same plain, Http and HttpSSL
		/// split.
		/// </summary>
		bool AddSubdomainFile(string sourceDirectory,string relativePath);
		bool AddSubdomainHttpFile(string sourceDirectory,string relativePath);
		bool AddSubdomainHttpSSLFile(string sourceDirectory,string relativePath);
		bool AddSubdomainDirectory(string sourceDirectory,string relativePath);
		bool AddSubdomainHttpDirectory(string sourceDirectory,string relativePath);
		bool AddSubdomainHttpSSLDirectory(string sourceDirectory,string relativePath);
		
		///////////////////////////////////////////////////////////////////////////////
		StringCollection RestoredDomains {get;}
	}
}
