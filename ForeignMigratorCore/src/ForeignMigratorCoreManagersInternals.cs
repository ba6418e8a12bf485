using System;
using System.Collections.Specialized;

namespace ForeignMigratorCore
{
	#region IZalnotorObjectFactory

	namespace ZalnotorData
	{
		/// <summary>
		/// Фабрика объектов Zalnotor.
		/// </summary>
		public interface IZalnotorObjectFactory
		{
			/// <summary>
			/// Templates can be created by numeric id or by name; the client-plus-name overload
			/// finds a domain template belonging to a given client.
			/// </summary>
			IClientTemplate CreateClientTemplate (int id);
			IClientTemplate CreateClientTemplate (string templateName);
			IDomainTemplate CreateDomainTemplate (int id);
			IDomainTemplate CreateDomainTemplate (string templateName);
			IDomainTemplate CreateDomainTemplate (string clientName, string templateName);
			IIpAddressPool CreateIpAddressPool (int id);
			/// <summary>
			/// Separate pools exist for a client and for a client template, looked up by login and
			/// by template name.
			/// </summary>
			IIpAddressPool CreateClientIpAddressPool (string clientLogin);
			IIpAddressPool CreateClientTemplateIpAddressPool (string templateName);
			ILogRotation CreateLogRotation (int id);
			IZalnotorParams CreateZalnotorParams ();
			IPsaInstance GetPsaInstance ();
			ILimits CreateLimits ();
			IUserDatabases UserDatabases {get;}
		}

		/// <summary>
		/// Summary description for IZalnotorTemplate.
		/// </summary>
		public interface IZalnotorTemplate
		{
			/// <summary>
			/// Template parameters are read by name through the indexer; the interface offers no
			/// setter, so templates are read-only here.
			/// </summary>
			string this[string paramName]
			{get;}
		}

		/// <summary>
		/// Summary description for IClientTemplate.
		/// </summary>
		public interface IClientTemplate : IZalnotorTemplate
		{
			IIpAddressPool IpAddressPool
			{get;}
			/// <summary>
			/// Initilize private member and return CusomButtons, JAvaVM, Preferences, InterfaceLimit
			/// </summary>
			/// <returns>CusomButtons, JavaVM, Preferences, InterfaceLimit names</returns>
			StringDictionary GetLimits();

			/// <summary>
			/// Initilize private member and return PerferencesPermissions, InterfacePermissions
			///GlobalPermissions, HostingPermissions
			/// </summary>
			/// <returns>PerferencesPermissions, InterfacePermissions, GlobalPermissions,
			/// HostingPermissions names</returns>
			StringDictionary GetPermissions();
		}
		/// <summary>
		/// Summary description for IDomainTemplate.
		/// </summary>
		public interface IDomainTemplate : IZalnotorTemplate
		{
			bool UseDedicatedPool
			{get;}
			bool IsPhysicalHostingEnabled
			{get;}
			bool MailListEnabled
			{get;}
			int StatTTL
			{get;}
			string DnsType
			{get;}
			ILogRotation LogRotation
			{get;}
			/// <summary>
			/// Initilize private member and return CpuUsage, DiskSpace, Interfaces, Postbox, Traffic, WebUsers
			/// </summary>
			/// <returns>CpuUsage, DiskSpace, Interfaces, Postbox, Traffic, WebUsers names</returns>
			StringDictionary Limits {get;}
			/// <summary>
			/// Initilize private member and return Iframe	Phpsafe	Ssi	WebStatistics
			/// WebstatPath LogRotation PhysicalHosting WebUsers JavaHosting Asp IIS_mime Extended isCgi Fastcgi
			/// Perlmod AptRepository Aspdotnet1ExtraDirectiveOptimization Aspdotnet1ExtraDirective AspdotnetExtraDirectiveOptimization
			/// AspdotnetExtraDirective Phpmod Activescripting Fpae Fpse2002 Fpse2002AllowOverride Fpse2002ChmodPermissions
			/// Fpse2002EnableParentPath Fpse2002Optimization Fpse2002ServerSpecific Logautoprocess Miva Dbase
			/// Frontpage Python SecuredTransactions ExtraDirective Webappgallery Ssl DemDok WebmailType ColdFusion
			/// SendMailByFtp HardQuota WebmailLink MailTokin Tomcat MailingList ServerSideInclude WebDav
			/// </summary>
			/// <returns>Iframe	Phpsafe	Ssi	WebStatistics
			/// WebstatPath LogRotation PhysicalHosting WebUsers JavaHosting Asp IIS_mime Extended isCgi Fastcgi
			/// Perlmod AptRepository Aspdotnet1ExtraDirectiveOptimization Aspdotnet1ExtraDirective AspdotnetExtraDirectiveOptimization
			/// AspdotnetExtraDirective Phpmod Activescripting Fpae Fpse2002 Fpse2002AllowOverride Fpse2002ChmodPermissions
			/// Fpse2002EnableParentPath Fpse2002Optimization Fpse2002ServerSpecific Logautoprocess Miva Dbase
			/// Frontpage Python SecuredTransactions ExtraDirective Webappgallery Ssl DemDok WebmailType ColdFusion
			/// SendMailByFtp HardQuota WebmailLink MailTokin Tomcat MailingList ServerSideInclude WebDav </returns>
			StringDictionary Hosting {get;}
			StringDictionary Performance {get;}
			StringDictionary MailServiceParams {get;}
			
		}
		/// <summary>
		/// Summary description for IIpAddressPool.
		/// </summary>
		public interface IIpAddressPool
		{
			string [] Addresses
			{get;}
		}
		/// <summary>
		/// Summary description for ILogRotation.
		/// </summary>
		public interface ILogRotation
		{
			string this[string paramName]
			{get;}
			StringDictionary GetData ();
		}
		/// <summary>
		/// ILimits
		/// </summary>
		public interface ILimits
		{
			/// <summary>
			/// Client limits, the sum of a client's domain limits and one domain's limits are
			/// returned as separate dictionaries, so limits can be checked against their totals.
			/// </summary>
			HybridDictionary GetClientLimits (string clientLogin);
			HybridDictionary GetSumOfDomainLimits (string clientLogin);
			HybridDictionary GetDomainLimits (string domainName);
		}
		/// <summary>
		/// IZalnotorParams
		/// </summary>
		public interface IZalnotorParams
		{
			/// <summary>
			/// The counts and name lists describe the objects already present in Zalnotor;
			/// DomainExists allows checking one name without fetching DomainsList.
			/// </summary>
			Version ZalnotorVersion {get;}
			int ClientsCount {get;}
			int DomainsCount {get;}
			int SubdomainsCount {get;}
			int MailnamesCount {get;}
			int WebUsersCount {get;}
			
			string [] ClientsList {get;}
			string [] DomainsList {get;}
			string [] SubdomainsList {get;}
			StringDictionary DomainAliases {get;}
			StringDictionary GetMailBoxesWithPasswords(string clientAccount);
			bool DomainExists(string Domain);
			string GetAdminCountry();
			string GetClientCountry(string clientLogin);
			string GetParam(string ParamName);
			void SetParam(string ParamName, string ParamValue);
		}

		public interface IPsaInstance
		{
			/// <summary>
			/// Two RunAsAdmin overloads exist: one runs an application and returns a uint code with
			/// its output, the other takes a ref flag and returns an int.
			/// </summary>
			uint RunAsAdmin (string application, string parameters, string userDir, out string Output);
			int RunAsAdmin (ref bool Done);

			/// <summary>
			/// Check whether user exists in OS
			/// </summary>
			/// <param name="userName">User account name</param>
			/// <returns>True - User does not exist in OS.</returns>
			bool UserExists (string userName);

			string PsaRootDirectory {get;}
			string PsaVHostDirectory {get;}
			string TomCatDirectory {get;}
			string MySqlBinDirectory {get;}
			MigrationInfoBase CreateMigrationInfo ();
			/// <summary>
			/// The Max counts give the capacity of the Zalnotor instance, for comparison with the
			/// IZalnotorParams counts.
			/// </summary>
			int MaxClientsCount {get;}
			int MaxDomainsCount {get;}
			int MaxWebUsersCount {get;}
			int MaxMailNamesCount {get;}
		}

		/// <summary>
		/// Byte-backed with explicit values 0 and 1, so the numbers stay fixed if they are stored
		/// or passed on.
		/// </summary>
		public enum ZalnotorDBServerType : byte 
		{
			MSSQL = 0,
			MySQL = 1,
		};

		public interface IUserDatabase
		{
			string DbType {get;}
			string DbName {get;}
			StringDictionary DatabaseUsers {get;}
		}

		public interface IUserDatabases
		{
			IUserDatabase [] GetDomainDatabases (string DomainName);
			IUserDatabase [] GetDomainDatabases (int DomainId);
			IUserDatabase GetDataBase (int DatabaseId);
			ZalnotorDBServerInfo [] GetDbServersList (ZalnotorDBServerType dbServerType);
			StringCollection GetDBUsersList (ZalnotorDBServerType dbServerType);
		}
	}
	#endregion
}
