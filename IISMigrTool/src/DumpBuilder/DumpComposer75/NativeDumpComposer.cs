/*
 * Builds the migration structure dump as an XML file under the backup path's objects folder, then
 * packs it into structure.tgz and deletes the XML. The XML describes the IIS web service (app
 * extensions, selected web servers and, outside IIS 5, application pools with their domains) and
 * the FTP service (selected FTP servers with their properties and nested virtual directories).
 * PrepareDump drives everything, and init must run first because every writer method shares the
 * one XmlTextWriter it opens. The selected-domain list, extended with subdomains when enabled,
 * filters which servers are written. App pool membership is gathered while web servers are walked
 * and written after them.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Xml;
using System.Reflection;
using ForeignMigratorCore;
using IISMigrTool.MigrationCore.BaseCore;
using IISMigrTool.MigrationCore.ManagerCore;
using IISMigrTool.MigrationCore.ManagerCore.FtpCore;
using IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpServers;
using IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpVirtualDirs;
using IISMigrTool.MigrationCore.ManagerCore.WebCore;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.ApplicationPools;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebDirectory;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs;
using IISMigrTool.MigrationManagement.BaseObjects;
using Logger=ForeignMigratorCore.Logger.Logger;

namespace IISMigrTool.DumpBuilder.DumpComposer75
{
	public class NativeDumpComposer : BaseIISWriter, IDumpComposer
	{
		private const string m_nativeXmlArchiveFileName = "structure.tgz";

		private const string m_params				= "Params";
		private const string m_iisWebService		= "IISWebService";
		private const string m_iisFtpService		= "IISFtpService";
		private const string m_iisFtpServer			= "IISFtpServer";
		private const string m_iisFtpVirtualDir		= "IISFtpVirtualDir";
		private const string m_iisVersionAttr		= "IISVersion";
		private const string m_param 				= "Param";
		private const string m_nameAttr 			= "Name";
		private const string m_iisAppPool			= "AppPool";
		private const string m_domain 				= "Domain";
		private const string m_isDedicatedAttr 		= "IsDedicated";

		private const string m_accessRead			= "AccessRead";
		private const string m_accessWrite			= "AccessWrite";

		/// <summary>
		/// Predicate that decides whether a named property may be exported. Instances are taken
		/// from the export interface table, keyed by interface name.
		/// </summary>
		private delegate bool IsExportablePropertyDelegate(string propertyName);
		private IISManager		m_iisManager;
		/// <summary>
		/// Domains to dump; null or empty means every server with a valid name is written.
		/// </summary>
		private ArrayList		m_selectedDomains;
		private XmlTextWriter	m_writer;

		/// <summary>
		/// Cache keyed by concrete type name, holding the list of export predicates that apply to
		/// that type. It is filled lazily by isExportableProperty.
		/// </summary>
		private Hashtable		m_exportManagerTable = new Hashtable();
		private Hashtable		m_exportInterfaceTable = new Hashtable();

		private StringCollection	m_iisDomainNames;

		private string			m_nativeXmlFileName;
		/// <summary>
		/// Maps each app pool name to the distinct domains whose virtual directories use it. It
		/// stays null on IIS 5.
		/// </summary>
		private Hashtable		m_appPools;

		private bool			m_isIISVersion5;
		private string			m_backupDir;
		private readonly string	m_iisVersion;
		private bool			m_migrateClientOnly;

		private WebServerWriter m_webServerWriter;

		/// <summary>
		/// The selected list is copied so that adding subdomains later does not change the caller's
		/// list. Versions "5.0" and "5.1" set the IIS 5 flag, which turns all app pool handling
		/// off.
		/// </summary>
		public NativeDumpComposer(IISManager iisManager, System.Collections.ArrayList selectedDomains, bool migrateClientOnly)
		{
			m_migrateClientOnly=migrateClientOnly;
			m_iisManager = iisManager;
			m_iisManager.AutoDetectProvider();

			if (selectedDomains != null)
				m_selectedDomains = new ArrayList(selectedDomains);

			m_iisVersion = m_iisManager.GetIISVersionFromRegistry();
			m_isIISVersion5 = (m_iisVersion == "5.0") || (m_iisVersion == "5.1");
		}

		/// <summary>
		/// Seeds every defined pool with an empty domain list, so pools used by no domain are still
		/// written and count as dedicated. Hashtable.Add throws if two pools share a name.
		/// </summary>
		public static Hashtable InitAppPoolsList(IISWebService iisWebService)
		{
			if (iisWebService == null)
				throw new ArgumentNullException("iisWebService");

			IISApplicationPools iisAppPools = iisWebService.GetApplicationPools();
			Hashtable appPools = new Hashtable(iisAppPools.GetCount());

			foreach (IISApplicationPool iisAppPool in iisAppPools)
				appPools.Add(iisAppPool.Name, new ArrayList());

			return appPools;
		}

		/// <summary>
		/// Adds domainName to the list of each pool named by a directory's pool id, creating
		/// entries for pools that were not seeded. Duplicates are skipped, so a domain appears once
		/// per pool. With recursive set, nested virtual and plain directories are visited through
		/// the two overloads.
		/// </summary>
		public static void FillAppPoolList(Hashtable appPools, string domainName, IISWebVirtualDirs iisWebVirtualDirs, bool recursive)
		{
			if (iisWebVirtualDirs == null)
				throw new ArgumentNullException("iisWebVirtualDirs");

			if (appPools == null)
				throw new ArgumentNullException("appPools");

			foreach (IISWebVirtualDir iisWebVirtualDir in iisWebVirtualDirs)
			{
				// !!! для IISVersion==5 у веб-сервера отсутствует свойство AppPoolID
				string appPoolName = iisWebVirtualDir.AppPoolId;
				// Directories with no pool id are skipped, but their children are still visited
				// when recursive is set.
				if ((appPoolName != null) && (appPoolName != string.Empty))
				{
					if (!appPools.ContainsKey(appPoolName))
						appPools.Add(appPoolName, new ArrayList());

					ArrayList appPoolDomains = (ArrayList) appPools[appPoolName];
					if (!appPoolDomains.Contains(domainName))
						appPoolDomains.Add(domainName);
				}

				if (recursive)
				{
					IISWebVirtualDirs iisVirtualDirs = iisWebVirtualDir.GetWebVirtualDirs();
					if ((iisVirtualDirs != null) && (iisVirtualDirs.GetCount() > 0))
						FillAppPoolList(appPools, domainName, iisVirtualDirs, true);

					IISWebDirectories iisWebDirs = iisWebVirtualDir.GetWebDirectories();
					if ((iisWebDirs != null) && (iisWebDirs.GetCount() > 0))
						FillAppPoolList(appPools, domainName, iisWebDirs, true);
				}
			}
		}

		/// <summary>
		/// Mirror of the virtual-directory overload for plain web directories; the two call each
		/// other when recursive is set.
		/// </summary>
		public static void FillAppPoolList(Hashtable appPools, string domainName, IISWebDirectories iisWebDirs, bool recursive)
		{
			if (iisWebDirs == null)
				throw new ArgumentNullException("iisWebDirs");

			if (appPools == null)
				throw new ArgumentNullException("appPools");

			foreach (IISWebDirectory iisWebDir in iisWebDirs)
			{
				// !!! для IISVersion==5 у веб-сервера отсутствует свойство AppPoolID
				string appPoolName = iisWebDir.AppPoolId;
				if ((appPoolName != null) && (appPoolName != string.Empty))
				{
					if (!appPools.ContainsKey(appPoolName))
						appPools.Add(appPoolName, new ArrayList());

					ArrayList appPoolDomains = (ArrayList) appPools[appPoolName];
					if (!appPoolDomains.Contains(domainName))
						appPoolDomains.Add(domainName);
				}

				if (recursive)
				{
					IISWebVirtualDirs iisVirtualDirs = iisWebDir.GetWebVirtualDirs();
					if ((iisVirtualDirs != null) && (iisVirtualDirs.GetCount() > 0))
						FillAppPoolList(appPools, domainName, iisVirtualDirs, true);

					IISWebDirectories iisWebDirs2 = iisWebDir.GetWebDirectories();
					if ((iisWebDirs2 != null) && (iisWebDirs2.GetCount() > 0))
						FillAppPoolList(appPools, domainName, iisWebDirs2, true);
				}
			}
		}

		#region Private method

		/// <summary>
		/// Order matters here. init opens the writer used by everything after it, WebServerWriter
		/// is handed that writer, and the domain list must exist before subdomains are added. The
		/// writer is closed in finally so the file is flushed even on error, but an exception skips
		/// archiving.
		/// </summary>
		public void PrepareDump(string path, Hashtable directoryMapping, StringDictionary customErrorsMapping)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (path == string.Empty)
				throw new ArgumentException("path");

			Logger.Debug("NativeDumpComposer.PrepareDump started");

			m_backupDir = path;

			init();

			if(m_migrateClientOnly)
			{
				// Client-only migration still produces an archive, holding just an empty Root
				// element.
				createEmptyStructureArchive();
				return;
			}

			// A null custom-error mapping is allowed; it is only reported to the logs.
			if (customErrorsMapping == null)
			{
				string message = Localization.Translator.GetString("WRG_SKIP_ALL_FILE_CUSTOM_ERRORS");
				Logger.Warning(message);
				Logger.Admin(message);
			}
			
			m_webServerWriter = new WebServerWriter(m_iisManager, directoryMapping, 
													customErrorsMapping, m_writer, 
													IISAgentConfig.SubdomainsEnable,
													IISAgentConfig.MigrateVDirsPointingOutsideDomainRoot);

			m_iisDomainNames = fillIISDomainNames(m_iisManager);
			if (IISAgentConfig.SubdomainsEnable)
				AddSubdomainsToSelectedDomains();

			try
			{
				m_writer.WriteStartElement("Root");
				writeWebService();
				writeFtpService();
				m_writer.WriteEndElement();
			}
			finally
			{
				if (m_writer != null)
					m_writer.Close();
			}

			archiveNativeXmlFile(m_nativeXmlFileName);

			Logger.Debug("NativeDumpComposer.PrepareDump finished");
		}

		private void createEmptyStructureArchive()
		{
			try
			{
				m_writer.WriteStartElement("Root");
				m_writer.WriteEndElement();
			}
			finally
			{
				if (m_writer != null)
					m_writer.Close();
			}

			archiveNativeXmlFile(m_nativeXmlFileName);

			Logger.Debug("NativeDumpComposer.PrepareDump finished");
		}

		private void init()
		{
			// Creates the objects folder under the backup path if needed, then opens structure.xml
			// there and writes the XML declaration. All later writing goes into this file.
			string MigrationDataDir = Path.Combine(m_backupDir, "objects/");
			if (!FileUtils.IsDirectoryExists(MigrationDataDir))
				FileUtils.CreateDirectory(MigrationDataDir);

			m_nativeXmlFileName = Path.Combine(MigrationDataDir, "structure.xml");
			m_writer = new XmlTextWriter(m_nativeXmlFileName, Encoding.UTF8);
			m_writer.Formatting = Formatting.Indented;
			m_writer.WriteStartDocument();
		}

		/// <summary>
		/// Pool membership is gathered for every web server, selected or not, and only from
		/// top-level virtual directories. As a result, a pool's domain list and its IsDedicated
		/// flag can include unselected domains. The end element is written in finally so nesting
		/// stays balanced if a server write throws.
		/// </summary>
		private void writeWebService()
		{
			IISWebService iisWebService = m_iisManager.GetWebService();

			m_writer.WriteStartElement(m_iisWebService);
			m_writer.WriteAttributeString(m_iisVersionAttr, m_iisVersion);

			try
			{
				writeWebAppExtensions(m_writer, iisWebService);

				if (!m_isIISVersion5)
					initAppPoolsList(iisWebService);

				IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers.IISWebServers iisWebServers = iisWebService.GetWebServers();
				foreach (IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers.IISWebServer iisWebServer in iisWebServers)
				{
					string webServerDomain = iisWebServer.GetDomainName();
				
					if(!m_isIISVersion5)
						fillAppPoolList(webServerDomain, iisWebServer.GetWebVirtualDirs());

					// A server is written when there is no selection or its name is selected. An
					// invalid name is skipped with a warning even if it was selected.
					if (m_selectedDomains == null || m_selectedDomains.Count == 0 || m_selectedDomains.Contains(webServerDomain))
					{
						if (!Utilities.IsCorrectDomainName(webServerDomain))
						{
							Logger.Warning(string.Format("NativeDumpComposer::writeWebService. Skip domain with invalid name [{0}]", webServerDomain));
							continue;
						}

						m_webServerWriter.WriteWebServer(iisWebServer);
					}
				}

				if(!m_isIISVersion5)
					writeIISAppPool();
			}
			finally
			{
				m_writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Writes one AppPool element per pool with a child per domain. IsDedicated comes from
		/// isDedicatedPool and is written as "true" or "false".
		/// </summary>
		private void writeIISAppPool()
		{
			foreach (DictionaryEntry appPool in m_appPools)
			{
				m_writer.WriteStartElement(m_iisAppPool);
				m_writer.WriteAttributeString(m_nameAttr, (string) appPool.Key);
				ArrayList domains = (ArrayList) appPool.Value;
				m_writer.WriteAttributeString(m_isDedicatedAttr, isDedicatedPool(domains).ToString().ToLower());
				foreach (string domainName in domains)
				{
					m_writer.WriteStartElement(m_domain);
					m_writer.WriteAttributeString(m_nameAttr, domainName);
					m_writer.WriteEndElement();
				}
				m_writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Any error while reading FTP data is logged and swallowed, so the FTP section may be
		/// partial or empty. The IISFtpService element is still closed afterwards.
		/// </summary>
		private void writeFtpService()
		{
			m_writer.WriteStartElement(m_iisFtpService);
			m_writer.WriteAttributeString(m_iisVersionAttr, m_iisVersion);

			try
			{
				IISFtpService						iisFtpService	=	 m_iisManager.GetFtpService();
				
				IISFtpServers iisFtpServers = iisFtpService.GetFtpServers();
				foreach (IISFtpServer iisFtpServer in iisFtpServers)
				{
					string iisFtpServerDomain = iisFtpServer.GetDomainName();

					if (m_selectedDomains == null || m_selectedDomains.Count == 0 || m_selectedDomains.Contains(iisFtpServerDomain))
					{
						if (!Utilities.IsCorrectDomainName(iisFtpServerDomain))
						{
							Logger.Warning(string.Format("NativeDumpComposer::writeFtpService. Skip domain with invalid name [{0}]", iisFtpServerDomain));
							continue;
						}
						
						m_writer.WriteStartElement(m_iisFtpServer);
						m_writer.WriteAttributeString(m_nameAttr, iisFtpServerDomain);
						writeParams(iisFtpServer);
						// The finally closes IISFtpServer even if reading its virtual directories
						// fails, before the outer catch logs the error.
						try
						{
							IISFtpVirtualDirs iisFtpVirtualDirs = iisFtpServer.GetFtpVirtualDirs();
							writeFtpVDirs(iisFtpVirtualDirs);
						}
						finally
						{
							m_writer.WriteEndElement();
						}
					}
				}
			}
			catch (Exception exc)
			{
				Logger.IgnoreError(exc);
			}

			m_writer.WriteEndElement();
		}

		/// <summary>
		/// Writes each FTP virtual directory with its access flags and properties, then recurses
		/// into its own children. This makes the XML nesting follow the directory tree.
		/// </summary>
		private void writeFtpVDirs(IISFtpVirtualDirs iisFtpVirtualDirs)
		{
			if (iisFtpVirtualDirs == null)
				throw new ArgumentNullException("iisFtpVirtualDirs");

			foreach(IISFtpVirtualDir iisFtpVirtualDir in iisFtpVirtualDirs)
			{
				m_writer.WriteStartElement(m_iisFtpVirtualDir);
				m_writer.WriteAttributeString(m_nameAttr, iisFtpVirtualDir.Name);
				m_writer.WriteAttributeString(m_accessRead, iisFtpVirtualDir.AccessRead.ToString());
				m_writer.WriteAttributeString(m_accessWrite, iisFtpVirtualDir.AccessWrite.ToString());
				writeParams(iisFtpVirtualDir);
				writeFtpVDirs(iisFtpVirtualDir);
				m_writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Writes a Params element with one Param per property value. A property with several
		/// values gives several Param elements with the same Name.
		/// </summary>
		private void writeParams(IISObject iisObject)
		{
			if (iisObject == null)
				throw new ArgumentNullException("iisObject");

			m_writer.WriteStartElement(m_params);
			try
			{
				try
				{
					foreach (string propertyName in (CIISObject)(object)iisObject)
					{
						// Empty property names and names rejected by the export predicates produce
						// no Param.
						if (propertyName == string.Empty)
							continue;
						if (!isExportableProperty(iisObject, propertyName))
							continue;

						int propCount = iisObject.GetPropertyValueCollectionCount(propertyName);
						for (int i = 0; i < propCount; i++)
						{
							m_writer.WriteStartElement(m_param);
							try
							{
								try
								{
									m_writer.WriteAttributeString(m_nameAttr, propertyName);
									m_writer.WriteAttributeString(m_valueAttr, iisObject.GetPropertyValue(propertyName, i).ToString());
								}
								catch (Exception exc)
								{
									// A failed value read logs a warning and leaves that Param
									// element with missing attributes. Writing then continues with
									// the next value.
									Logger.Warning("writeParams::Name", iisObject.Name + "." + propertyName);
									Logger.IgnoreError(exc);
								}
							}
							finally
							{
								m_writer.WriteEndElement();
							}
						}
					}
				}
				catch (Exception exc)
				{
					// An error while listing properties stops the rest of them, but the finally
					// still closes Params.
					Logger.Warning("writeParams::IISObject.Name", iisObject.Name);
					Logger.IgnoreError(exc);
				}
			}
			finally
			{
				m_writer.WriteEndElement();
			}
		}

		private void initAppPoolsList(IISWebService iisWebService)
		{
			m_appPools = InitAppPoolsList(iisWebService);
		}

		private void fillAppPoolList(string domainName, IISWebVirtualDirs iisWebVirtualDirs)
		{
			FillAppPoolList(m_appPools, domainName, iisWebVirtualDirs, false);
		}

		/// <summary>
		/// Returns true when the list holds at most one root, meaning a domain that is not a
		/// subdomain of another in the list. For ["a.com","shop.a.com"], "shop.a.com" ends with
		/// ".a.com", so only a.com is a root and the result is true. ["a.com","b.com"] has two
		/// roots and gives false, and an empty list gives true.
		/// </summary>
		private bool isDedicatedPool(ArrayList domains)
		{
			if (domains == null)
				throw new ArgumentNullException("domains");

			string mainDomain = null;
			foreach (string domain in domains)
			{
				bool isSubdomain = false;
				foreach (string subdomain in domains)
				{
					isSubdomain |= this.isSubdomain(subdomain, domain);
					if (isSubdomain)
						break;
				}
				if (!isSubdomain)
				{
					if (mainDomain == null)
						mainDomain = domain;
					else
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Packs the XML into structure.tgz in the same folder, then deletes the XML so only the
		/// archive remains.
		/// </summary>
		private void archiveNativeXmlFile(string nativeXmlFileName)
		{
			TgzArchive tgz = new TgzArchive();
			tgz.CreateTgzArchiveFromSingleFile(
				Path.Combine(Path.GetDirectoryName(nativeXmlFileName), m_nativeXmlArchiveFileName),
				nativeXmlFileName, false);

			File.Delete(nativeXmlFileName);
		}

		/// <summary>
		/// With no selection, every valid IIS domain becomes selected. Otherwise each IIS domain
		/// ending in "." plus a selected domain is appended, so selecting "a.com" also adds
		/// "shop.a.com". A subdomain that was already selected may be appended again, which the
		/// later Contains checks tolerate.
		/// </summary>
		private void AddSubdomainsToSelectedDomains()
		{
			StringCollection subdomains = new StringCollection();

			if (m_selectedDomains == null || m_selectedDomains.Count == 0)
			{
				m_selectedDomains = new ArrayList();
				m_selectedDomains.AddRange(m_iisDomainNames);
				return;
			}

			foreach (string selectedDomain in m_selectedDomains)
				foreach (string iisDomainName in m_iisDomainNames)
					if (isSubdomain(selectedDomain, iisDomainName))
						subdomains.Add(iisDomainName);

			m_selectedDomains.AddRange(subdomains);
		}

		/// <summary>
		/// True when subdomainName ends with a dot plus domainName, compared ordinally and
		/// case-sensitively. "shop.a.com" under "a.com" is true, "ba.com" is false, and a name is
		/// not its own subdomain.
		/// </summary>
		private bool isSubdomain(string domainName, string subdomainName)
		{
			if (domainName == null)
				throw new ArgumentNullException("domainName");
			if (domainName == string.Empty)
				throw new ArgumentException("domainName");
			if (subdomainName == null)
				throw new ArgumentNullException("subdomainName");
			if (subdomainName == string.Empty)
				throw new ArgumentException("subdomainName");

			return subdomainName.EndsWith("." + domainName, StringComparison.Ordinal);
		}

		#endregion

		#region Work with export delegates

		/// <summary>
		/// The first call for a concrete type collects the predicates registered for the interfaces
		/// it implements and caches them by type name. With no predicates every property is
		/// exported; otherwise a property is exported if any predicate accepts it.
		/// </summary>
		private bool isExportableProperty(IISObject iisObject, string propertyName)
		{
			Type type = iisObject.GetType();
			ArrayList exportTypes = (ArrayList)m_exportManagerTable[type.ToString()];
			if (exportTypes == null)
			{
				exportTypes = new ArrayList();
				TypeFilter filter = new TypeFilter(typeFilter);
				Type[] implementedInterfaces = type.FindInterfaces(filter, null);
				foreach (Type implementedInterface in implementedInterfaces)
					if (m_exportInterfaceTable.ContainsKey(implementedInterface.ToString()))
						exportTypes.Add(m_exportInterfaceTable[implementedInterface.ToString()]);
				m_exportManagerTable.Add(type.ToString(), exportTypes);
			}
			if (exportTypes.Count == 0)
				return true;
			else
				foreach (IsExportablePropertyDelegate isExportableProperty in exportTypes)
					if (isExportableProperty(propertyName))
						return true;

			return false;
		}

		/// <summary>
		/// Accepts every interface, so FindInterfaces returns all interfaces the type implements.
		/// </summary>
		private bool typeFilter(Type m, object filterCriteria)
		{
			return true;
		}
		#endregion
	}
}
