/*
 * Writes one IIS web site to an XmlWriter as a nested tree. The tree holds an IISWebServer element
 * with IP addresses, aliases, optional subdomains, the certificate and params, then
 * IISWebVirtualDir elements for every virtual, dummy and plain directory beneath it.
 * WriteWebServer first stores the current domain's root data path, name, parent domain and
 * moved-content path in fields. The path and custom-error helpers read those fields while
 * writeWebVirtualDirs, writeDummyDirs and writeWebDirs call each other recursively. Each element's
 * data path comes from the directory mapping when a source key contains the path; otherwise it is
 * rebuilt under "<domain>\root". Any subdomains come from the list of IIS domain names filled at
 * construction.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Xml;
using IISMigrTool.MigrationCore.ManagerCore;
using IISMigrTool.MigrationCore.BaseCore;
using IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpServers;
using IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpVirtualDirs;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebDirectory;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.DummyVirtualDir;

using IISMigrTool.MigrationManagement;
using SSLManager;
using IISMigrTool.MigrationManagement.BaseObjects;

namespace IISMigrTool.DumpBuilder.DumpComposer75
{
	/// <summary>
	/// Summary description for WebServerWriter.
	/// </summary>
	public class WebServerWriter : BaseIISWriter
	{
		private IISManager m_iisManager = null;
		private IpInfoComposer m_ipInfoComposer = null;
		private XmlWriter m_writer = null;
		
		// current domain
		private string m_currentDomainDataPath = null;
		private string m_currentDomainName = null;
		/// <summary>
		/// Relative base for rebuilt data paths: the domain name combined with "root", for example
		/// "example.com\root".
		/// </summary>
		private string m_currentDomainMovedContentPath = null;
		
		// domain names
		
		private StringCollection m_iisDomainNames = new StringCollection();
		/// <summary>
		/// Shortest other IIS domain name found inside the current domain name. It is null when
		/// subdomains are off or no such name exists, and it selects the key prefix used for
		/// custom-error file mapping.
		/// </summary>
		private string m_parentDomainName = null;
		
		// Subdomains
		
		private bool m_subdomainsEnable = false;
		
		//
		private bool m_migrateVDirsPointingOutsideDomainRoot = false;

		// Directory mapping
		private Hashtable m_directoryMapping = null;

		//______________________________________________________
		// constants 
		//______________________________________________________
		private const string m_params = "Params";
		private const string m_iisWebServer = "IISWebServer";
		private const string m_iisWebVirtualDir = "IISWebVirtualDir";
		private const string m_param = "Param";
		private const string m_nameAttr = "Name";
		private const string m_fullNameAttr = "FullName";
		private const string m_ipAddress = "IpAddress";
		private const string m_addressAttr = "Address";
		private const string m_subdomain = "Subdomain";
		private const string m_dataPathAttr = "DataPath";
		private const string m_dotNetVersionAttr = "DotNetVersion";
		private const string m_domainAlias = "DomainAlias";
		private const string m_appRootAttr = "AppRoot";

		//ssl
		private const string m_Certificate = "Certificate";
		private const string m_CertificateAttr = "Certificate";
		private const string m_PrivateKeyAttr = "PrivateKey";
		private ISSLManager m_sslManager = new SSLManager.SSLManager();

		// custom errors
		private StringDictionary m_customErrors = null;
		private const string m_customError = "CustomError";
		private const string m_codeAttr = "Code";
		private const string m_subCodeAttr = "SubCode";
		private const string m_typeAttr = "Type";
		private const string m_locationAttr = "Location";

		// web preferences
		private const string m_preferences = "Preferences";
		private const string m_accessRead = "AccessRead";
		private const string m_accessWrite = "AccessWrite";
		private const string m_accessSource = "AccessSource";
		private const string m_accessScript = "AccessScript";
		private const string m_accessExecute = "AccessExecute";
		private const string m_enableDirBrowsing = "AccessDirBrowsing";
		private const string m_enableDefaultDoc = "EnableDefaultDoc";
		private const string m_dontLog = "DontLog";
		private const string m_accessSSL = "AccessSSL";
		private const string m_authAnonymous = "AuthAnonymous";

		// MIMEMap
		private const string m_mimeType = "MIMEType";
		private const string m_extensionAttr = "Extension";

		
		/// <summary>
		/// The directory mapping may be null; getMappedDataPath then returns null and every data
		/// path is rebuilt under the moved-content path.
		/// </summary>
		internal WebServerWriter(IISManager iisManager, Hashtable directoryMapping, StringDictionary customErrors,
			XmlWriter writer, bool subdomainsEnable, bool migrateVDirsPointingOutsideDomainRoot)
		{
			m_iisManager = iisManager;
			m_ipInfoComposer = new IpInfoComposer(m_iisManager);
			m_directoryMapping = directoryMapping;
			m_customErrors = customErrors;
			m_writer = writer;
			m_subdomainsEnable = subdomainsEnable;
			m_migrateVDirsPointingOutsideDomainRoot = migrateVDirsPointingOutsideDomainRoot;

			// The domain-name list is filled once here, so writeSubdomains and getParentDomain see
			// the sites present at construction.
			m_iisDomainNames = fillIISDomainNames(m_iisManager);
		}

		/// <summary>
		/// Opens a new IIS manager for the machine, with no directory mapping and an empty
		/// custom-error table. Every FILE custom error then logs a warning and keeps its original
		/// file name.
		/// </summary>
		public WebServerWriter(string machineName, XmlWriter writer,
			bool subdomainsEnable, bool migrateVDirsPointingOutsideDomainRoot)
			: this(new CIISManager(machineName), null, new StringDictionary(), writer, subdomainsEnable, migrateVDirsPointingOutsideDomainRoot)
		{
		}
		
		/// <summary>
		/// Same as the previous constructor, but with a directory mapping, so mapped data paths can
		/// replace rebuilt ones.
		/// </summary>
		public WebServerWriter(string machineName, Hashtable directoryMapping, XmlWriter writer,
			bool subdomainsEnable, bool migrateVDirsPointingOutsideDomainRoot)
			: this(new CIISManager(machineName), directoryMapping, new StringDictionary(), writer, subdomainsEnable, migrateVDirsPointingOutsideDomainRoot)
		{
		}

		/// <summary>
		/// it is designed to export one Web Virtual Server
		/// </summary>
		/// <param name="webServerName"></param>
		public void WriteWebServer(string webServerName)
		{
			// When no site has this domain name the lookup returns null, and the overload below
			// throws ArgumentNullException.
			IISWebServer iisWebServer = getWebServerByName(webServerName);
			WriteWebServer(iisWebServer);
		}

		internal void WriteWebServer(IISWebServer iisWebServer)
		{
			if (iisWebServer == null)
			{
				throw new ArgumentNullException("iisWebServer");
			}
			// save current domain data path
			// save current domain name
			// save current domain moved content path
			m_currentDomainDataPath = getDomainRootVDir(iisWebServer).DataPath;
			// These fields must be set before anything is written. isOutsideDomainPath,
			// buildVDirPath, getMappedDataPath and writeCustomErrors read them for every directory
			// of this site.
			m_currentDomainName = iisWebServer.GetDomainName();
			m_parentDomainName = getParentDomain(m_currentDomainName);
			m_currentDomainMovedContentPath = Path.Combine(m_currentDomainName, "root");

			// write root element

			m_writer.WriteStartElement(m_iisWebServer);

			// write attributes
			m_writer.WriteAttributeString(m_nameAttr, m_currentDomainName);
			// XmlWriter takes attributes only before the first child element, so the DotNetVersion
			// attribute has to be written before the sub-elements below.
			Version aspNetVersion = getAspNetVersion(iisWebServer);
			if (aspNetVersion != null)
			{
				m_writer.WriteAttributeString(m_dotNetVersionAttr, aspNetVersion.ToString());
			}

			// write sub elements

			writeWebServerIpAddress(iisWebServer);
			// Writes nothing when the site has no aliases.
			writeAliases(iisWebServer.GetDomainAliases());
			writeWebAppExtensions(m_writer, iisWebServer);
			
			if (m_subdomainsEnable == true)
			{
				writeSubdomains(iisWebServer);
			}
			
			//ssl
			writeCertificate(iisWebServer);

			writeParams(iisWebServer);
			// The finally block closes the IISWebServer element even when writing the directories
			// throws, so the writer stays balanced for the caller.
			try
			{
				IISWebVirtualDirs iisWebVirtualDirs = iisWebServer.GetWebVirtualDirs();
				writeWebVirtualDirs(iisWebVirtualDirs, m_currentDomainName, string.Empty);
			}
			finally
			{
				m_writer.WriteEndElement(); // domain
			}
		}
		
		//____________________________________________________
		// Utility functions
		//____________________________________________________

		private IISWebServer getWebServerByName(string webServerName)
		{
			// Null and empty names are rejected here; a name matching no site returns null
			// instead.
			if (webServerName == null || webServerName == string.Empty)
			{
				throw new ArgumentException("webServerName");
			}

			IISWebServer serverToWrite = null;
			foreach (IISWebServer iisWebServer in m_iisManager.GetWebService().GetWebServers())
			{
				if (iisWebServer.GetDomainName() == webServerName)
				{
					serverToWrite = iisWebServer;
					break;
				}
			}
			
			if (serverToWrite == null)
			{
				return null;
			}
			return serverToWrite;
		}
		
		private void writeSubdomains(IISWebServer iisWebServer)
		{
			if (iisWebServer == null)
			{
				throw new ArgumentNullException("iisWebServer");
			}
			
			string domainName = iisWebServer.GetDomainName();
			// Sites whose name fails Utilities.IsCorrectDomainName get a warning and no Subdomain
			// elements.
			if (Utilities.IsCorrectDomainName(domainName) == false)
			{
				ForeignMigratorCore.Logger.Logger.Warning(string.Format("NativeDumpComposer::writeSubdomains. Skip domain with invalid name [{0}]", domainName));
				return;
			}
			
			foreach (string currentIisDomainName in m_iisDomainNames)
			{
				if (isSubdomain(domainName, currentIisDomainName) == true)
				{
					m_writer.WriteStartElement(m_subdomain);
					// Name is the prefix left after removing ".<domain>". For example,
					// "shop.example.com" under "example.com" gives "shop", and FullName keeps
					// "shop.example.com".
					m_writer.WriteAttributeString(m_nameAttr, currentIisDomainName.Replace("." + domainName, String.Empty));
					m_writer.WriteAttributeString(m_fullNameAttr, currentIisDomainName);
					m_writer.WriteEndElement(); // Subdomain
				}
			}
		}

		private void writeWebVirtualDirs(IISWebVirtualDirs iisWebVirtualDirs, string parentDumpPath, string virtualPath)
		{
			if (iisWebVirtualDirs == null)
			{
				throw new ArgumentNullException("iisWebVirtualDirs");
			}
			// A virtual directory is itself passed in as the collection of its children. If it has
			// a Path property but a null DataPath, nothing beneath it is written.
			if (iisWebVirtualDirs.IsPropertyExists("Path") == true)
			{
				if (((IISWebVirtualDir)iisWebVirtualDirs).DataPath == null)
				{
					return;
				}
			}
			foreach (IISWebVirtualDir iisWebVirtualDir in iisWebVirtualDirs)
			{
				// A child is skipped when its data path is null or empty. It is included when
				// outside-root migration is enabled, or when its path is neither a UNC path nor
				// outside the domain root.
				string currentDataPath = iisWebVirtualDir.DataPath;
				// skip virtual dirs without data path;
				if (currentDataPath == null || currentDataPath == string.Empty)
				{
					continue;
				}
				
				// skip data paths wich point to outside the domain root dir
				if ( (m_migrateVDirsPointingOutsideDomainRoot == true) || 
					 (isNetworkPath(currentDataPath) == false && isOutsideDomainPath(currentDataPath) == false))
				{
					// build current dump path
					string currentDumpPath = string.Empty;

					// The dump path stays empty when the domain root had no data path, and the
					// rebuilt data path is then just the moved-content path.
					if (m_currentDomainDataPath != null)
					{
						currentDumpPath = buildVDirPath(iisWebVirtualDir, parentDumpPath);
					}

					string currentAppRoot = iisWebVirtualDir.AppRoot;
					
					// write element
					m_writer.WriteStartElement(m_iisWebVirtualDir);

					m_writer.WriteAttributeString(m_nameAttr, iisWebVirtualDir.Name);
					m_writer.WriteAttributeString(m_appRootAttr, currentAppRoot);
					
					// A mapped path takes priority. For example, with no mapping and dump path
					// "img", the data path becomes "example.com\root\img".
					currentDataPath = getMappedDataPath(iisWebVirtualDir);
					if (currentDataPath == null)
					{
						currentDataPath = Path.Combine(m_currentDomainMovedContentPath, currentDumpPath);
					}
					m_writer.WriteAttributeString(m_dataPathAttr, currentDataPath);					
					
					Version aspNetVersion = iisWebVirtualDir.AspNetVersion;
					if (aspNetVersion != null)
					{
						m_writer.WriteAttributeString(m_dotNetVersionAttr, aspNetVersion.ToString());
					}
					
					writeWebAppExtensions(m_writer, iisWebVirtualDir);
					writeParams(iisWebVirtualDir);
					writeWebPreferences(iisWebVirtualDir);
					writeMIMETypes(iisWebVirtualDir);
					// virtual virtual path
					string currentVirtualPath = Path.Combine(virtualPath, iisWebVirtualDir.Name);
					// Child elements must be written before WriteEndElement below, so nested
					// directories end up inside this IISWebVirtualDir element.
					writeCustomErrors(iisWebVirtualDir);

					// Web VDirs call 
					writeWebVirtualDirs(iisWebVirtualDir, currentDumpPath, currentVirtualPath);

					// Dummy Dirs call
					writeDummyDirs(iisWebVirtualDir.GetDummyVirtualDirs(), currentDumpPath, currentAppRoot, currentVirtualPath);
					// Web Dirs call
					writeWebDirs(iisWebVirtualDir.GetWebDirectories(), currentDumpPath, currentVirtualPath);
					
					m_writer.WriteEndElement(); // IISWebVirtualDir
				}
			}
		}

		/// <summary>
		/// Dummy directories have no content of their own. Each is written as an IISWebVirtualDir
		/// with a rebuilt data path and its parent's AppRoot, then its children and nested dummy
		/// directories are written recursively inside it.
		/// </summary>
		private void writeDummyDirs(IISDummyVirtualDirs iisDummyVirtualDirs, string parentDumpPath, string appRoot, string virtualPath)
		{
			foreach (IISDummyVirtualDir iisDummyVirtualDir in iisDummyVirtualDirs)
			{
				string currentDumpPath = Path.Combine(parentDumpPath, iisDummyVirtualDir.Name);
				string currentDataPath = Path.Combine(m_currentDomainMovedContentPath, currentDumpPath);

				m_writer.WriteStartElement(m_iisWebVirtualDir);

				m_writer.WriteAttributeString(m_nameAttr, iisDummyVirtualDir.Name);
				m_writer.WriteAttributeString(m_dataPathAttr, currentDataPath);
				m_writer.WriteAttributeString(m_appRootAttr, appRoot);

				// Fixed preferences: every access and auth flag is False and DontLog is True,
				// whatever the dummy directory holds.
				m_writer.WriteStartElement(m_preferences);
				m_writer.WriteAttributeString(m_accessRead, "False");
				m_writer.WriteAttributeString(m_accessWrite, "False");
				m_writer.WriteAttributeString(m_accessSource, "False");
				m_writer.WriteAttributeString(m_accessScript, "False");
				m_writer.WriteAttributeString(m_accessExecute, "False");
				m_writer.WriteAttributeString(m_enableDirBrowsing, "False");
				m_writer.WriteAttributeString(m_enableDefaultDoc, "False");
				m_writer.WriteAttributeString(m_accessSSL, "False");
				m_writer.WriteAttributeString(m_authAnonymous, "False");
				m_writer.WriteAttributeString(m_dontLog, "True");
				
				
				m_writer.WriteEndElement(); // Preferences

				writeParams(iisDummyVirtualDir);
				
				string currentVirtualPath = Path.Combine(virtualPath, iisDummyVirtualDir.Name);
				writeWebVirtualDirs(iisDummyVirtualDir.GetWebVirtualDirs(), currentDumpPath, currentVirtualPath);
				writeWebDirs(iisDummyVirtualDir.GetWebDirectories(), currentDumpPath, currentVirtualPath);
				
				// The dummy directory is enumerated as the collection of its own nested dummy
				// directories.
				writeDummyDirs(iisDummyVirtualDir, currentDumpPath, appRoot, currentVirtualPath);

				m_writer.WriteEndElement(); // IISWebVirtualDir
			}
		}

		/// <summary>
		/// Plain web directories take their data path from the dump path under the moved-content
		/// path, never from the directory mapping. Their own AppRoot is passed down to any dummy
		/// directories beneath them.
		/// </summary>
		private void writeWebDirs(IISWebDirectories iisWebDirectories, string parentDumpPath, string virtualPath)
		{
			foreach (IISWebDirectory iisWebDirectory in iisWebDirectories)
			{
				string currentDumpPath = Path.Combine(parentDumpPath, iisWebDirectory.Name);
				string currentDataPath = Path.Combine(m_currentDomainMovedContentPath, currentDumpPath);
				string currentAppRoot = iisWebDirectory.AppRoot;
				
				m_writer.WriteStartElement(m_iisWebVirtualDir);

				m_writer.WriteAttributeString(m_dataPathAttr, currentDataPath);
				m_writer.WriteAttributeString(m_nameAttr, iisWebDirectory.Name);
				m_writer.WriteAttributeString(m_appRootAttr, currentAppRoot);
				
				writeWebAppExtensions(m_writer, iisWebDirectory);
				writeParams(iisWebDirectory);
				writeWebPreferences(iisWebDirectory);
				writeMIMETypes(iisWebDirectory);

				string currentVirtualPath = Path.Combine(virtualPath, iisWebDirectory.Name);
				writeCustomErrors(iisWebDirectory);
				//Web VDirs
				writeWebVirtualDirs(iisWebDirectory.GetWebVirtualDirs(), currentDumpPath, currentVirtualPath);
				// Dummy VDirs
				writeDummyDirs(iisWebDirectory.GetDummyVirtualDirs(), currentDumpPath, currentAppRoot, currentVirtualPath);

				writeWebDirs(iisWebDirectory.GetWebDirectories(), currentDumpPath, currentVirtualPath);
				
				m_writer.WriteEndElement(); // IISWebVirtualDir
			}
		}

		/// <summary>
		/// Writes one Preferences element whose flags are the directory's boolean properties as
		/// "True" or "False".
		/// </summary>
		private void writeWebPreferences(IISWebDirectory iisWebDirectory)
		{
			if (iisWebDirectory == null)
			{
				throw new ArgumentNullException("iisWebDirectory");
			}

			m_writer.WriteStartElement(m_preferences);
			
			m_writer.WriteAttributeString(m_accessRead, iisWebDirectory.AccessRead.ToString());
			m_writer.WriteAttributeString(m_accessWrite, iisWebDirectory.AccessWrite.ToString());
			m_writer.WriteAttributeString(m_accessSource, iisWebDirectory.AccessSource.ToString());
			m_writer.WriteAttributeString(m_accessScript, iisWebDirectory.AccessScript.ToString());
			m_writer.WriteAttributeString(m_accessExecute, iisWebDirectory.AccessExecute.ToString());
			m_writer.WriteAttributeString(m_enableDirBrowsing, iisWebDirectory.EnableDirBrowsing.ToString());
			m_writer.WriteAttributeString(m_enableDefaultDoc, iisWebDirectory.EnableDefaultDoc.ToString());
			m_writer.WriteAttributeString(m_accessSSL, iisWebDirectory.AccessSSL.ToString());
			m_writer.WriteAttributeString(m_authAnonymous, iisWebDirectory.AuthAnonymous.ToString());
			m_writer.WriteAttributeString(m_dontLog, iisWebDirectory.DontLog.ToString());
			
			
			m_writer.WriteEndElement(); // Preferences
		}

		private void writeCustomErrors(IISWebDirectory iisWebDirectory)
		{
			if (iisWebDirectory == null)
			{
				throw new ArgumentNullException("iisWebDirectory");
			}
			
			try
			{
				// Each entry is comma-separated as code, subcode, type, and then a location for
				// FILE or URL. For example, "404,*,FILE,c:\err\404.htm" gives Code 404, SubCode *,
				// Type FILE and the file location.
				string[] customErrors = iisWebDirectory.CustomErrors;
			
				foreach (string customErrorString in customErrors)
				{
					string[] customErrorValue = customErrorString.Split(',');
					m_writer.WriteStartElement(m_customError);
					m_writer.WriteAttributeString(m_codeAttr, customErrorValue[0]);
					m_writer.WriteAttributeString(m_subCodeAttr, customErrorValue[1]);
				
					// The type is upper-cased, so "file" and "File" also match the FILE case.
					// Other types get no Location attribute.
					string type = customErrorValue[2].ToUpper();
					m_writer.WriteAttributeString(m_typeAttr, type);
				
					try
					{
						switch(type)
						{
							case "FILE":
							{
								string fileName = customErrorValue[3];
							
								// The key uses the parent domain when one exists. For example,
								// "example.com|c:\err\404.htm" is used for a file under
								// "shop.example.com" when "example.com" is its parent.
								string key = (m_parentDomainName != null) ? m_parentDomainName + "|" + fileName : m_currentDomainName + "|" + fileName;
								if (m_customErrors.ContainsKey(key))
								{
									m_writer.WriteAttributeString(m_locationAttr, m_customErrors[key]);
								}
								else
								{
									// Without a mapping entry the original file path is written
									// unchanged.
									ForeignMigratorCore.Logger.Logger.Warning("Cannot find key for custom error mapping. Key = " + key);
									m_writer.WriteAttributeString(m_locationAttr, fileName);
								}
								break;
							}
							case "URL":
							{
								m_writer.WriteAttributeString(m_locationAttr, customErrorValue[3]);
								break;
							}
						}
					}
					finally
					{
						// The CustomError element is closed even if reading the location throws.
						m_writer.WriteEndElement(); // CustomError
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, such as an entry with fewer than three fields, stops the remaining
				// custom errors of this directory and is only logged.
				ForeignMigratorCore.Logger.Logger.IgnoreError(ex);
			}
		}

		private void writeParams(IISObject iisObject)
		{
			if (iisObject == null)
			{
				throw new ArgumentNullException("iisObject");
			}

			m_writer.WriteStartElement(m_params);

			try
			{
				try
				{
					// Enumerating the object as a CIISObject yields its property names. Empty
					// names and names rejected by isExportableProperty are skipped.
					foreach (string propertyName in (CIISObject)iisObject)
					{
						if (propertyName == string.Empty)
						{
							continue;
						}
						
						if ( isExportableProperty(iisObject, propertyName) == false)
						{
							continue;
						}
						
						int propertyValueCollectionCount = iisObject.GetPropertyValueCollectionCount(propertyName);
						
						// A multi-valued property gives one Param element per value, all with the
						// same Name. A count of zero writes none.
						for (int i = 0; i < propertyValueCollectionCount; i++)
						{
							m_writer.WriteStartElement(m_param);
							
							// A value that fails to convert is logged. Its Param element is still
							// closed by the finally block, possibly with only the Name attribute.
							try
							{
								m_writer.WriteAttributeString(m_nameAttr, propertyName);
								m_writer.WriteAttributeString(m_valueAttr, iisObject.GetPropertyValue(propertyName, i).ToString());
							}
							catch(Exception ex)
							{
								ForeignMigratorCore.Logger.Logger.Warning("writeParams::Name", iisObject.Name + "." + propertyName);
								ForeignMigratorCore.Logger.Logger.IgnoreError(ex);
							}
							finally
							{
								m_writer.WriteEndElement(); // Param
							}
						}
					}
				}
				catch(Exception ex)
				{
					// An error while enumerating properties ends the list for this object; the
					// outer finally still closes Params.
					ForeignMigratorCore.Logger.Logger.Warning("writeParams::IISObject.Name", iisObject.Name);
					ForeignMigratorCore.Logger.Logger.IgnoreError(ex);
				}
			}
			finally
			{
				m_writer.WriteEndElement(); // Params
			}
		}
		
		private void writeAliases(string[] domainAliases)
		{
			if (domainAliases.Length == 0)
			{
				return;
			}
			foreach (string alias in domainAliases)
			{
				m_writer.WriteStartElement(m_domainAlias);
				m_writer.WriteAttributeString(m_nameAttr, alias);
				m_writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Each MIMEMap entry becomes a MIMEType element, with the key as Extension and the value
		/// as Name.
		/// </summary>
		private void writeMIMETypes(IISWebDirectory iisWebDirectory)
		{
			if (iisWebDirectory == null)
			{
				throw new ArgumentNullException("iisWebDirectory");
			}
			foreach (DictionaryEntry dictionaryEntry in iisWebDirectory.MIMETypes)
			{
				m_writer.WriteStartElement(m_mimeType);
					m_writer.WriteAttributeString(m_extensionAttr, (string)dictionaryEntry.Key);
					m_writer.WriteAttributeString(m_nameAttr, (string)dictionaryEntry.Value);
				m_writer.WriteEndElement();
			}
		}

		private void writeCertificate(IISWebServer iisWebServer)
		{
			if (iisWebServer == null)
			{
				throw new ArgumentNullException("iisWebServer");
			}
			
			string certificate = null;
			string privateKey = null;
			
			try
			{
				// If the SSL manager throws, the error is logged and no Certificate element is
				// written.
				m_sslManager.GetDomainCertificate(iisWebServer.Name, out certificate, out privateKey);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Logger.Logger.IgnoreError(ex);
				return;
			}
			
			// write element
			m_writer.WriteStartElement(m_Certificate);
			m_writer.WriteAttributeString("Certificate", certificate);
			
			// The private key attribute is added only when the SSL manager returned one.
			if (privateKey != null)
			{
				m_writer.WriteAttributeString(m_PrivateKeyAttr, privateKey);
			}
				
			m_writer.WriteEndElement();
		}

		/// <summary>
		/// Returns the ASP.NET version of the virtual directory named "ROOT", matched
		/// case-insensitively. It returns null when there is no such directory.
		/// </summary>
		private Version getAspNetVersion(IISWebServer iisWebServer)
		{
			if (iisWebServer == null)
			{
				throw new ArgumentNullException("iisWebServer");
			}

			foreach (IISWebVirtualDir iisWebVirtualDir in iisWebServer.GetWebVirtualDirs()) 
			{
				if (iisWebVirtualDir.Name.ToUpper() == "ROOT")
				{
					return iisWebVirtualDir.AspNetVersion;
				}
			}
			return null;
		}

		/// <summary>
		/// Finds the site's "ROOT" virtual directory by the same case-insensitive match, or returns
		/// null.
		/// </summary>
		private IISWebVirtualDir getDomainRootVDir(IISWebServer iisWebServer)
		{
			if (iisWebServer == null)
			{
				throw new ArgumentNullException("iisWebServer");
			}
			foreach (IISWebVirtualDir iisWebVirtualDir in iisWebServer.GetWebVirtualDirs()) 
			{
				if (iisWebVirtualDir.Name.ToUpper() == "ROOT")
				{
					return iisWebVirtualDir;
				}
			}
			return null;
		}

		// check whether or not subdomainName is subdomain of the domainName
		// it means that subdomainName contains domainName as a trailing part
		//
		// example:
		// domainName : mydomain.com
		// subdomainName : asubdomain.mydomain.com - return true
		// subdomainName : mydomain.com - return false
		// subdomainName : www.notmydomain.com - return false
		private  bool isSubdomain(string domainName, string subdomainName)
		{
            
			if (domainName == null) 
			{
				throw new ArgumentNullException("domainName");
			}
			if (domainName == string.Empty)
			{
				throw new ArgumentException("domainName");
			}
			if (subdomainName == null)
			{
				throw new ArgumentNullException("subdomainName");
			}
			if (subdomainName == string.Empty)
			{
				throw new ArgumentException("subdomainName");
			}
			
			// For example, "a.mydomain.com" and "mydomain.com" give an index of 1, and 1 + 12 + 1
			// = 14 equals the length, so the result is true. The length test rejects matches that
			// are not at the end.
			int	domainIndexInSubdomain = subdomainName.LastIndexOf("." + domainName);

			return (domainIndexInSubdomain >= 0) && (domainIndexInSubdomain + domainName.Length + 1 == subdomainName.Length);
		}

		private  string getParentDomain(string subdomainName)
		{
			if (!m_subdomainsEnable)
			{
				return null;
			}
			
			string parentDomain = null;
			// Starts at Int32.MaxValue so the first matching name is accepted. After that only
			// names with fewer dot-separated parts replace it.
			int numParentParts = Int32.MaxValue;

			foreach (string domainName in m_iisDomainNames)
			{
				// This is a substring test, not a suffix test. For "shop.a.example.com" with both
				// "example.com" (2 parts) and "a.example.com" (3 parts) listed, "example.com" is
				// chosen.
				if (subdomainName.Equals(domainName) == false && subdomainName.IndexOf(domainName) != -1)
				{
					string[] parts = domainName.Split('.');
                    
					if (parts.Length < numParentParts)
					{
						parentDomain = domainName;
						numParentParts = parts.Length;
					}
				}
			}

			return parentDomain;
		}

		private void writeWebServerIpAddress(IISWebServer iisWebServer)
		{
			if (iisWebServer == null)
			{
				throw new ArgumentNullException("iisWebServer");
			}

			// One IpAddress element is written for each address the IP composer returns for this
			// site; an empty list writes none.
			System.Collections.ArrayList ipAddresses = m_ipInfoComposer.GetIpFromWebServer(iisWebServer);

			foreach (string ipAddress in ipAddresses)
			{
				m_writer.WriteStartElement(m_ipAddress);
				m_writer.WriteAttributeString(m_addressAttr, ipAddress);
				m_writer.WriteEndElement();
			}
		}
		
		private bool isNetworkPath(string dataPath)
		{
			if (dataPath == null)
			{
				throw new ArgumentNullException("dataPath");
			}
			if (dataPath == string.Empty)
			{
				throw new ArgumentException("dataPath");
			}
			
			// True only for paths starting with two backslashes, as UNC paths do.
			return (dataPath.IndexOf(@"\\") == 0);
		}
		
		private bool isOutsideDomainPath(string dataPath)
		{
			if (dataPath == null)
			{
				throw new ArgumentNullException("dataPath");
			}
			if (dataPath == string.Empty)
			{
				throw new ArgumentException("dataPath");
			}

			// A path counts as outside the domain when its path relative to the root data path
			// climbs up with "..".
			return (ForeignMigratorCore.FileUtils.ReletivePath(m_currentDomainDataPath, dataPath).IndexOf("..") != -1);
		}

		private string buildVDirPath(IISWebVirtualDir iisWebVirtualDir, string parentDumpPath)
		{
			if (iisWebVirtualDir == null)
			{
				throw new ArgumentNullException("iisWebVirtualDir");
			}
			if (parentDumpPath == null)
			{
				throw new ArgumentNullException("parentDumpPath");
			}

			string vDirDataPath = iisWebVirtualDir.DataPath;

			string reletivePath = ForeignMigratorCore.FileUtils.ReletivePath(m_currentDomainDataPath, vDirDataPath);
			
			// Paths outside the root, and UNC paths, cannot keep their relative location. They get
			// a placeholder folder under the parent dump path, for example "img\$$data$$" for a
			// directory named "data".
			if (reletivePath.IndexOf("..") != -1 || isNetworkPath(vDirDataPath))
			{
				return Path.Combine(parentDumpPath, "$$" + iisWebVirtualDir.Name + "$$");
			}
			else
			{
				return reletivePath;
			}
		}

		// m_exportManagerTable<Type className, ArrayList of exportFilters>
		private Hashtable m_exportManagerTable = new Hashtable();

		// m_exportInterfaceTable<Type interfaceName, DistinguishDattribute to skip filter>  
		private Hashtable m_exportInterfaceTable = new Hashtable();
		
		private bool isExportableProperty(IISObject iisObject, string propertyName)
		{
			// find names in m_exportManagerTable
			Type classType = iisObject.GetType();
			
			// Filter lists are cached per class name. The first call for a type builds the list
			// from its interfaces, and later calls reuse it.
			ArrayList exportManagerArrayList = (ArrayList)m_exportManagerTable[classType.ToString()];
			if (exportManagerArrayList == null)
			{
				exportManagerArrayList = new ArrayList();
				TypeFilter typez = new TypeFilter(typeFilter);
				// typeFilter accepts every interface, so every interface of the type is checked
				// against m_exportInterfaceTable.
				Type[] classInterfaces = classType.FindInterfaces(typez,null);
				foreach (Type classInterface in classInterfaces)
				{
					if (m_exportInterfaceTable.ContainsKey(classInterface.ToString()))
					{
						exportManagerArrayList.Add(m_exportInterfaceTable[classInterface.ToString()]);
					}
				} 
				m_exportManagerTable.Add(classType.ToString(), exportManagerArrayList);
			}

			// A type with no registered filters exports every property.
			if (exportManagerArrayList.Count == 0)
			{
				return true;
			}
			

			// A property is exported when at least one filter accepts it.
			foreach (IsExportablePropertyDelegate isExportableProperty in exportManagerArrayList)
			{
				if(isExportableProperty(propertyName) == true)
				{
					return true;
				}
			}
			return false;
		}
		

		/// <summary>
		/// Accepts every interface passed by FindInterfaces.
		/// </summary>
		private bool typeFilter(Type m, object filterCriteria)
		{
			return true;
		}

		private delegate bool IsExportablePropertyDelegate(string propertyName);

		/// <summary>
		/// Maps a virtual directory's data path through the current domain's table in
		/// m_directoryMapping, a StringDictionary from source path to target path. It returns null
		/// when there is no mapping, no data path, no entry for the domain, or no matching key.
		/// </summary>
		private string getMappedDataPath(IISWebVirtualDir iisWebVirtualDir)
		{
			if (iisWebVirtualDir == null)
			{
				throw new ArgumentNullException("iisWebVirtualDir");
			}

			if (m_directoryMapping == null)
			{
				return null;
			}
			
			string dataPath = iisWebVirtualDir.DataPath;
			if (dataPath == null || dataPath == string.Empty)
			{
				return null;
			}

			StringDictionary domainMapping = (StringDictionary)m_directoryMapping[m_currentDomainName];
			
			if (domainMapping == null)
			{
				return null;
			}

			string reletivePath = null;
			
			//find source key with minimum relative path to dataPath
			string keyRelativeIndex = null;

			foreach (string sourceKey in domainMapping.Keys)
			{
				reletivePath = ForeignMigratorCore.FileUtils.ReletivePath(sourceKey, dataPath);
				// A key matches when the data path is the key itself or lies beneath it, meaning
				// the relative path is empty or has no "..".
				if (reletivePath == string.Empty || reletivePath.IndexOf("..") == -1)
				{
					// Among matching keys the longest wins, so the most specific source folder is
					// used.
					if (keyRelativeIndex == null || keyRelativeIndex.Length < sourceKey.Length)
					{
						keyRelativeIndex = sourceKey;
					}
				}
			}
			if (keyRelativeIndex != null)
			{
				// For example, keys "C:\a" and "C:\a\b" with data path "C:\a\b\c" pick "C:\a\b".
				// The result is that key's target combined with the remaining relative path "c".
				return Path.Combine(domainMapping[keyRelativeIndex], ForeignMigratorCore.FileUtils.ReletivePath(keyRelativeIndex, dataPath));
			}
			return null;
		}
	}
}
