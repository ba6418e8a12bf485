using System;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;

using System.Security.Cryptography;

namespace ForeignMigratorCore.ZalnotorData
{
	/// <summary>
	/// Описывает интерфейс доступа к параметрам шаблона.
	/// </summary>
	public interface IZalnotorTemplate
	{
		string this[string paramName] { get; }
	}

	/// <summary>
	/// Описывает интерфейс доступа к параметрам клиентского шаблона.
	/// </summary>
	public interface IClientTemplate : IZalnotorTemplate
	{
		/// <summary>
		/// Возвращает IP-пул клиентского шаблона.
		/// </summary>
		IIpAddressPool IpAddressPool { get; }

		/// <summary>
		/// Возвращает ограничения клиентского шаблона.
		/// </summary>
		/// <returns>Словарь имя_ограничения/значение</returns>
		StringDictionary GetLimits();

		/// <summary>
		/// Возвращает привилегии клиентского шаблона.
		/// </summary>
		StringDictionary GetPermissions();
	}

	public interface IDomainTemplate : IZalnotorTemplate
	{
		bool UseDedicatedPool { get; }
		bool IsPhysicalHostingEnabled { get; }
		bool MailListEnabled { get; }
		int StatTTL { get; }
		string DnsType { get; }
		ILogRotation LogRotation { get; }
		StringDictionary Limits { get; }
		StringDictionary Hosting { get; }
		StringDictionary Performance { get; }
		StringDictionary MailServiceParams { get; }
	}
	
	public interface IIpAddressPool
	{
		string[] Addresses { get; }
	}

	/// <summary>
	/// Описывает интерфейс доступа к ограничениям домена и сумме ограничений
	/// доменов клиента. Ключи в HybridDictionary - имена ограничений.
	/// </summary>
	public interface ILimits
	{
		HybridDictionary GetClientLimits(string clientLogin);
		HybridDictionary GetSumOfDomainLimits(string clientLogin);
		HybridDictionary GetDomainLimits(string domainName);
	}

	public interface ILogRotation
	{
		string this[string paramName] { get; }
		/// <summary>
		/// Returns all parameters at once, while the indexer above reads one by name.
		/// </summary>
		StringDictionary GetData();
	}

    /// <summary>
    /// инфо о UserDatabase
    /// </summary>
    public interface IUserDatabase
    {
        string DbType { get; }
        string DbName { get; }
        StringDictionary DatabaseUsers { get; }
    }

    /// <summary>
	/// Описывает интерфейс получения списка БД домена и параметров подключения к БД.
	/// </summary>
	public interface IUserDatabases
	{
		/// <summary>
		/// Databases can be looked up by domain name or by domain id.
		/// </summary>
		IUserDatabase[] GetDomainDatabases(string DomainName);
		IUserDatabase[] GetDomainDatabases(int DomainId);
		IUserDatabase GetDataBase(int DatabaseId);
		/// <summary>
		/// All four out values must be assigned by implementations. The port comes back as a
		/// string.
		/// </summary>
		void GetConnectionParameters(string dbType,out string hostName,out string userLogin,out string userPassword,out string connectionPort);
	}

	/// <summary>
	/// Описывает интерфейс доступа к шаблонам диалогов Zalnotor'a.
	/// </summary>
	public interface IZalnotorObjectFactory
	{
		IClientTemplate    CreateClientTemplate(int id);
		IClientTemplate    CreateClientTemplate(string templateName);
		IDomainTemplate    CreateDomainTemplate(int id);
		IDomainTemplate    CreateDomainTemplate(string templateName);
		IDomainTemplate    CreateDomainTemplate(string clientName, string templateName);
		IIpAddressPool     CreateIpAddressPool(int id);
		IIpAddressPool     CreateClientIpAddressPool(string clientLogin);
		IIpAddressPool     CreateClientTemplateIpAddressPool(string templateName);
		ILogRotation       CreateLogRotation(int id);
		IZalnotorParams       CreateZalnotorParams();
		/// <summary>
		/// Возвращает экземпляр класса доступа к параметрам имеющейся версии Zalnotor.
		/// </summary>
		IPsaInstance GetPsaInstance();
		ILimits            CreateLimits();
        
        /// <summary>
        /// Возвращает экземпляр класса доступа к параметрам подключения к БД Zalnotor.
        /// </summary>
        IUserDatabases UserDatabases { get; }
	}

    /// <summary>
	/// Описывает интерфейс доступа к параметрам Zalnotor.
	/// </summary>
	public interface IZalnotorParams
	{
		System.Version  ZalnotorVersion { get; }
		int     ClientsCount { get; }
		int     DomainsCount { get; }
		int		SubdomainsCount { get; }
		int		MailnamesCount { get; }
		int		WebUsersCount { get; }
        string[] DomainsList { get; }
        string[] SubdomainsList { get; }
        /// <summary>
        /// StringDictionary keys are case-insensitive, so keys that differ only in case collapse
        /// into one.
        /// </summary>
        StringDictionary DomainAliases { get; }
		/// <summary>
		/// Keys are case-insensitive, so mailbox names that differ only in case map to one entry.
		/// </summary>
		StringDictionary GetMailBoxesWithPasswords(string clientAccount);
		bool DomainExists(String Domain);
		string GetAdminCountry();
		string GetClientCountry(string clientLogin);
	}

	/// <summary>
	/// Описывает интерфейс доступа к параметрам имеющейся версии Zalnotor.
	/// </summary>
	public interface IPsaInstance
	{
		/// <summary>
		/// Output is an out parameter, so implementations must assign it on every normal return.
		/// </summary>
		uint RunAsAdmin(string cmd, string userDir, ProcessPriorityClass priority, uint waitTime, out string Output);
		/// <summary>
		/// Done is passed by ref, so the caller's variable must be assigned before the call and may
		/// be changed by it.
		/// </summary>
		int RunAsAdmin(ref bool Done);
		bool UserExists(string userName);
		/// <summary>
		/// Возвращает путь к корневой директории Zalnotor.
		/// </summary>
		string PsaRootDirectory   { get; }
		/// <summary>
		/// Возвращает путь к директории пользовательских файлов.
		/// </summary>
		string PsaVHostDirectory  { get; }
		/// <summary>
		/// Возвращает путь к корневой директории Tomcat.
		/// </summary>
		string TomCatDirectory    { get; }
		/// <summary>
		/// Возвращает путь к директории исполняемых файлов MySQL.
		/// </summary>
		string MySqlBinDirectory  { get; }
		/// <summary>
		/// Создает объект, который предназначен для миграции Zalnotor.
		/// </summary>
		MigrationInfoBase CreateMigrationInfo();
		/// <summary>
		/// Возвращает максимальное число клиентов.
		/// </summary>
		int    MaxClientsCount    { get; }
		/// <summary>
		/// Возвращает максимальное число доменов.
		/// </summary>
		int    MaxDomainsCount    { get; }
		/// <summary>
		/// Возвращает максимальное число пользователей WEB.
		/// </summary>
		int    MaxWebUsersCount   { get; }
		/// <summary>
		/// Возвращает максимальное число почтовых имен.
		/// </summary>
		int    MaxMailNamesCount  { get; }
	}

}// end of ForeignMigratorCore.ZalnotorData
