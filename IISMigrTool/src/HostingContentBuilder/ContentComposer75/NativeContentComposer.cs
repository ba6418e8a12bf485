/*
 * Builds a migration backup of IIS-hosted web and anonymous FTP content. For each selected domain
 * it copies the physical folders behind the virtual directories into a dump tree, records the
 * layout in an XML mapping file, packs the tree into a .tgz archive and then deletes the dumped
 * folder. PrepareContent drives the run: it first caches web servers and anonymous FTP servers by
 * domain name, then writeDomain walks the root virtual directory through copyVirtualDir, which
 * recurses over nested virtual, dummy and web directories. Per-domain state (content root,
 * processed-dir map, copied physical dirs) is reset in writeDomain and writeSubdomain and must be
 * set before any copy helper runs.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;
using System.ComponentModel;
using System.Xml;
using IISMigrTool.Localization;
using IISMigrTool.MigrationCore.ManagerCore;
using IISMigrTool.MigrationCore.ManagerCore.FtpCore;
using IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpServers;
using IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpVirtualDirs;
using IISMigrTool.MigrationCore.ManagerCore.WebCore;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.DummyVirtualDir;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebDirectory;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs;
using Translator = IISMigrTool.Localization.Translator;

namespace IISMigrTool.HostingContentBuilder.ContentComposer75
{
	/// <summary>
	/// The directory and custom-error mapping tables are created with the instance and only grow;
	/// callers read them through the properties after PrepareContent.
	/// </summary>
	public class NativeContentComposer : IContentComposer
	{
		/// <summary>
		/// The selection list is copied, so later changes to the caller's list do not affect
		/// filtering; a null list leaves m_selectedDomains null, which PrepareContent treats as
		/// selecting every domain. AutoDetectProvider runs before any service is queried.
		/// </summary>
		public NativeContentComposer(IISManager iisManager, ArrayList selectedDomains, bool migrateClientOnly)
		{
            m_migrateClientOnly = migrateClientOnly;
			m_iisManager = iisManager;
			m_iisManager.AutoDetectProvider();
			if (selectedDomains != null)
			{
				m_selectedDomains = new ArrayList(selectedDomains);
			}
		}

		#region IContentComposer Members

		public void PrepareContent(string backupFolder)
		{
			if (backupFolder == null)
			{
				throw new ArgumentNullException("backupFolder");
			}
			if (backupFolder == String.Empty)
			{
				throw new ArgumentException("backupFolder");
			}
            // Every output path hangs off this root; for example, backupFolder "D:\bk" gives
            // "D:\bk\hosting service/" and a Domains folder beneath it.
            m_backupRootDir = Path.Combine(backupFolder, "hosting service/");
            m_domainsContentRootDir = Path.Combine(m_backupRootDir, c_domainsDirName);
            // Budget for the destination path relative to the Domains folder, used by
            // internalCopyDirectory to skip deep folders; with a 40-character Domains path the
            // limit is 248 - 40 - 20 = 188 characters.
            m_maxRelativePathLegth = 248 - m_domainsContentRootDir.Length - 20;

			FileUtils.CreateDirectory(m_backupRootDir, true);
			FileUtils.CreateDirectory(m_domainsContentRootDir, true);
            m_mapFilename= Path.Combine(m_backupRootDir, "Mapping.xml"); 
            // Client-only mode writes a mapping file with an empty domains element, archives it
            // and copies no content.
            if (m_migrateClientOnly)
            {
                createEmptyContentArchive();
                return;
            }
            // Both lookup tables must be filled before the loop, because isSubdomain,
            // getSubdomains and writeFtpContent read them.
            fillWebServers();
            fillAnonFtpServers();
            m_subdomainsEnable = IISAgentConfig.SubdomainsEnable;
            m_migrateVDirsPointingOutsideDomainRoot = IISAgentConfig.MigrateVDirsPointingOutsideDomainRoot;
			// The finally block closes the writer even when enumeration throws; in that case the
			// exception propagates and the mapping archive is not made.
			try
			{
                m_writer = new XmlTextWriter(m_mapFilename, Encoding.UTF8);
				m_writer.WriteStartElement("domains");
				IISWebService iisWebService = m_iisManager.GetWebService();
				foreach (IISWebServer iisWebServer in iisWebService.GetWebServers())
				{
					string currentDomainName = iisWebServer.GetDomainName();
					// A subdomain is skipped here because its content is written inside its parent
					// domain's element.
					if (m_subdomainsEnable && isSubdomain(currentDomainName))
					{
						continue;
					}
					// An empty or null selection means every domain is migrated.
					if ((m_selectedDomains != null) && (m_selectedDomains.Count > 0) && 
						(!m_selectedDomains.Contains(currentDomainName)))
					{
						continue;
					}
                    if (!Utilities.IsCorrectDomainName(iisWebServer.GetDomainName()))
                    {
                        Logger.Warning(string.Format("NativeContentComposer::PrepareContent. Skip domain with invalid name [{0}]", currentDomainName));
                        continue;
                    }
					// A failure in one domain is logged, its partial dump folder is removed, and
					// the loop moves on; writeDomain's finally has already closed the domain XML
					// element.
					try
					{
						writeDomain(iisWebServer);
						makeArchives(currentDomainName);
					}
					catch (Exception exc)
					{
						Logger.IgnoreError(exc);
						deleteDirectory(Path.Combine(m_domainsContentRootDir, currentDomainName));
					}
				}
			}
			finally
			{
				if (m_writer != null)
				{
					m_writer.Close();
				}
			}
			// Runs only after the writer is closed, so the XML is complete when it is archived;
			// this also deletes the whole Domains folder.
			makeMapFileArchive();
		}

        /// <summary>
        /// Unlike the main path, this writes the XML declaration; Close ends the still-open domains
        /// element before the file is archived.
        /// </summary>
        private void createEmptyContentArchive()
        {
            try
            {
                m_writer = new XmlTextWriter(m_mapFilename, Encoding.UTF8);
                m_writer.WriteStartDocument();
                m_writer.WriteStartElement("domains");
            }
            finally
            {
                if (m_writer != null)
                {
                    m_writer.Close();
                }
            }
            makeMapFileArchive();
        }

		/// <summary>
		/// Content mapping file name.
		/// </summary>
		public string MappingFileName
		{
			// This is the name of the XML file inside the archive, not the archive itself, which
			// is saved as mapping.tgz.
			get
			{
                return "Mapping.xml";
			}
		}

		/// <summary>
		/// Directory mapping. dir path and site content mapping.
		/// </summary>
		public Hashtable DirectoryMapping
		{
			get
			{
				// Key is a domain or subdomain name; value is that name's StringDictionary from
				// source physical path to dump path relative to the Domains folder.
				// StringDictionary stores its keys in lower case.
				return m_directoryMapping;
			}
		}

		/// <summary>
		/// Custom errors list. Key = "domainName|fileName".
		/// </summary>
		public StringDictionary CustomErrorsMapping
		{
			get
			{
				// Values are paths relative to the domain's CustomErrors dump folder, as computed
				// in writeCustomErrors.
				return m_customErrors;
			}
		}

		#endregion

		/// <summary>
		/// Fill antFtpServers hashtable. Key = serverName, Value = serverObject.
		/// </summary>
		private void fillAnonFtpServers()
		{
            // The inner try keeps one failing server (including a duplicate domain name, which
            // makes Add throw) from stopping the rest; the outer try leaves the table empty if the
            // FTP service cannot be read, so no FTP content is written.
            m_anonFtpServers = new Hashtable();
			try
			{
				IISFtpService iisFtpService = m_iisManager.GetFtpService();
				foreach (IISFtpServer iisFtpServer in iisFtpService.GetFtpServers())
				{
					try
					{
						if (iisFtpServer.AllowAnonymous)
						{
							m_anonFtpServers.Add(iisFtpServer.GetDomainName(), iisFtpServer);
						}
					}
					catch (Exception exc)
					{
						Logger.IgnoreError(exc);
					}
				}
			}
			catch (Exception exc)
			{
				Logger.IgnoreError(exc);
			}
		}

		/// <summary>
		/// Fill webServer hashtable. Key = serverName, Value = serverObject.
		/// </summary>
		private void fillWebServers()
		{
            // There is no try here: a duplicate domain name makes Add throw out of PrepareContent
            // before the mapping writer is opened.
            m_webServers = new Hashtable();
			IISWebService iisWebService = m_iisManager.GetWebService();
			foreach (IISWebServer iisWebServer in iisWebService.GetWebServers())
			{
				m_webServers.Add(iisWebServer.GetDomainName(), iisWebServer);
			}
		}

		/// <summary>
		/// Writes the domain content xml format.
		/// </summary>
		private void writeDomain(IISWebServer iisWebServer)
		{
			if (iisWebServer == null)
			{
				throw new ArgumentNullException("iisWebServer");
			}
			// If no ROOT directory exists, the null result makes the next line throw and
			// PrepareContent skips the domain.
			IISWebVirtualDir iisWebVirtualDir = getDomainRootVDir(iisWebServer);
			m_currentIISDomainContentRoot = iisWebVirtualDir.DataPath;
			// A root with a non-blank HttpRedirect has no content of its own, so below only its
			// custom error files are collected.
			bool isHosedOnIISSite = (iisWebVirtualDir.GetPropertyValueCollectionCount("HttpRedirect") > 0) &&
				(iisWebVirtualDir.GetPropertyValue("HttpRedirect", 0).ToString().Trim() != String.Empty);
			m_currentDomainName = iisWebServer.GetDomainName();
			// Per-domain state is reset here; m_allProcessedPhysicalDirs is cleared only per
			// domain, so junction checks also span that domain's subdomains.
			m_processedDirs = new StringDictionary();
            m_allProcessedPhysicalDirs.Clear();
			m_directoryMapping.Add(m_currentDomainName, m_processedDirs);
			string domainDstDir = Path.Combine(m_domainsContentRootDir, m_currentDomainName);
			FileUtils.CreateDirectory(domainDstDir);
			try
			{
				m_writer.WriteStartElement("domain");
				m_writer.WriteAttributeString("name", m_currentDomainName);
				// root_dir is the folder name under Domains, which is the domain name itself.
				m_writer.WriteAttributeString("root_dir", m_currentDomainName);
				string domainHttpDocsFullName = Path.Combine(domainDstDir, iisWebVirtualDir.Name);
				// Written relative to the Domains folder, such as "example.com\ROOT" when the root
				// is named ROOT.
				m_writer.WriteElementString("domain_httpdocs", 
					FileUtils.ReletivePath(m_domainsContentRootDir, domainHttpDocsFullName));
				m_currentDomainCustomErrorsDir = Path.Combine(domainDstDir, c_customErrors);
				m_writer.WriteElementString("domain_error_docs",
		            FileUtils.ReletivePath(m_domainsContentRootDir, Path.Combine(domainDstDir,
					c_customErrors)));
				if (isHosedOnIISSite)
				{
					writeCustomErrors(iisWebVirtualDir); 
				}
				else
				{
					// getDumpDir appends the root's name, so the web root lands in
					// domainDstDir\ROOT for a root named ROOT.
					copyVirtualDir(iisWebVirtualDir, domainDstDir);
					writeFtpContent(domainDstDir, m_currentDomainName);
					// process subdomains
					if (m_subdomainsEnable)
					{
						string[] subdomains = getSubdomains(m_currentDomainName);
						foreach (string subdomainName in subdomains)
						{
							try
							{
								writeSubdomain(m_currentDomainName, domainDstDir, subdomainName);
							}
							catch (Exception exc)
							{
								Logger.IgnoreError("Skiped subdomain " + subdomainName, exc);
							}
						}
					}
				}
			}
			finally
			{
				// Closing the element in finally keeps the XML balanced when copying throws, so
				// later domains still nest correctly.
				m_writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Writes ftp content not deleting DataPath real root copy.
		/// </summary>
		/// <param name="domainDstDir">Domain directory contantains root and anon_ftp (subdomains have their own directory).</param>
		private void writeFtpContent(string domainDstDir, string domainName)
		{
			if (domainDstDir == null) 
			{
				throw new ArgumentNullException("domainDstDir");
			}
			if (domainDstDir == String.Empty)
			{
				throw new ArgumentNullException("domainDstDir");
			}
			if (domainName == null) 
			{
				throw new ArgumentNullException("domainName");
			}
			if (domainName == String.Empty)
			{
				throw new ArgumentNullException("domainName");
			}
			// Only anonymous FTP sites whose domain name matches the web site are migrated.
			if (!m_anonFtpServers.ContainsKey(domainName))
			{
				return; // server not found
			}
            if (!Utilities.IsCorrectDomainName(domainName))
            {
                Logger.Warning(string.Format("NativeContentComposer::writeFtpContent. Skip domain with invalid name [{0}]", domainName));
                return;
            }

			string ftpDomainContentRoot = Path.Combine(domainDstDir, "AnonFtp");
			FileUtils.CreateDirectory(ftpDomainContentRoot);
            // The path is relative to the Domains folder, for example "example.com\AnonFtp".
            m_writer.WriteElementString("anon_ftp", Path.Combine(domainName, "AnonFtp")); 

			IISFtpServer iisFtpServer = (IISFtpServer)m_anonFtpServers[domainName];
			IISFtpVirtualDir iisFtpVirtualDir = getDomainRootVDir(iisFtpServer);
			// copyVirtualDir judges outside paths against m_currentIISDomainContentRoot, which
			// here is still the web root.
			copyVirtualDir(iisFtpVirtualDir, ftpDomainContentRoot);
		}

		/// <summary>
		/// Check that directory already processed
		/// </summary>
		private bool isDirectoryProcessed(string directory)
		{
			if (directory == null)
			{
				throw new ArgumentNullException("directory");
			}
			if (directory == String.Empty)
			{
				throw new ArgumentException("directory");
			}
			// A directory counts as processed when it equals or lies inside any recorded path. For
			// example, with "c:\sites\a" recorded, "c:\sites\a\img" gives "img" (processed), while
			// "c:\sites\b" gives "..\b" (not processed).
			foreach (string processedDir in m_processedDirs.Keys)
			{
				if (FileUtils.ReletivePath(processedDir, directory).IndexOf("..") == -1)
				{
					return true;
				}
			}
			// A junction is also processed when its target was recorded exactly as a key.
			if (FileUtils.IsReparseDir(directory))
			{
				return m_processedDirs.ContainsKey(FileUtils.GetReparseDirTarget(directory));
			}
			return false;
		}

		/// <summary>
		/// Creates subdomains content directory and copy
		/// </summary>
		private void writeSubdomain(string domainName, string domainContentDir, 
			string subdomainName)
		{
			if (domainName == null)
			{
				throw new ArgumentNullException("domainName");
			}
			if (domainName == String.Empty)
			{
				throw new ArgumentException("domainName");
			}
			if (domainContentDir == null)
			{
				throw new ArgumentNullException("domainContentDir");
			}
			if (domainContentDir == String.Empty)
			{
				throw new ArgumentException("domainContentDir");
			}
            // Only names that are known web servers and pass the name check are written.
            if (!m_webServers.ContainsKey(subdomainName) || !Utilities.IsCorrectDomainName(subdomainName))
            {
                Logger.Warning(string.Format("NativeContentComposer::writeSubdomain. Skip subdomain with invalid name [{0}]", subdomainName));
                return;
            }
            // The subdomain gets its own mapping dictionary; m_processedDirs keeps pointing to it
            // for the rest of the parent domain.
            m_processedDirs = new StringDictionary();
            m_directoryMapping.Add(subdomainName, m_processedDirs);
            
            // Strips the parent suffix, so "blog.example.com" under "example.com" becomes "blog".
            string shortSubdomainName = subdomainName.Replace("."+domainName, string.Empty);
			m_writer.WriteStartElement("subdomain");
            try
            {
                IISWebServer iisWebServer = (IISWebServer)m_webServers[subdomainName];
                IISWebVirtualDir iisWebVirtualDir = getDomainRootVDir(iisWebServer);
                // Outside-root checks for this subdomain's vdirs are measured against the
                // subdomain's own root.
                m_currentIISDomainContentRoot = iisWebVirtualDir.DataPath;
                m_writer.WriteAttributeString("name", shortSubdomainName);
                string subdomainDirName = Path.Combine(domainContentDir, subdomainName);
                // For example "example.com\blog.example.com\ROOT", relative to the Domains folder.
                m_writer.WriteElementString("subdomain_httpdocs", 
                    Path.Combine(FileUtils.ReletivePath(m_domainsContentRootDir, subdomainDirName), iisWebVirtualDir.Name));
                copyVirtualDir(iisWebVirtualDir, subdomainDirName);
            }
            finally
            {
                m_writer.WriteEndElement();
            }
			// Runs after the subdomain element is closed; the FTP copy writes no XML.
			writeSubdomainFtp(domainName, domainContentDir, subdomainName);
		}

		/// <summary>
		/// Copies subdomains ftp content
		/// </summary>
		private void writeSubdomainFtp(string domainName, string domainDstDir, 
			string subdomainName)
		{
			if (domainName == null)
			{
				throw new ArgumentNullException("domainName");
			}
			if (domainName == String.Empty)
			{
				throw new ArgumentException("domainName");
			}
			if (domainDstDir == null)
			{
				throw new ArgumentNullException("domainContentDir");
			}
			if (domainDstDir == String.Empty)
			{
				throw new ArgumentException("domainContentDir");
			}
			if (m_anonFtpServers.ContainsKey(subdomainName))
			{
				string subftpDomainContentRoot = Path.Combine(domainDstDir, "AnonFtp");
				FileUtils.CreateDirectory(subftpDomainContentRoot);
				IISFtpServer iisFtpServer = (IISFtpServer)m_anonFtpServers[subdomainName];
				IISFtpVirtualDir iisFtpVirtualDirRoot = getDomainRootVDir(iisFtpServer);
				string shortSubdomainName = subdomainName.Replace("." + domainName, string.Empty);
				// The subdomain's FTP root is placed under the parent's AnonFtp folder in a
				// "!!blog!!" folder, with the root name appended by getDumpDir.
				copyVirtualDir(iisFtpVirtualDirRoot, Path.Combine(subftpDomainContentRoot, 
					"!!" + shortSubdomainName + "!!"));
			}
		}

		/// <summary>
		/// Copies Web virtual directory data path and process nested directories
		/// </summary>
		/// <param name="iisVirtualDir">Virtual directory to copy.</param>
		/// <param name="parentDumpDir">Dump directory of the parent.</param>
		private void copyVirtualDir(IISVirtualDir iisVirtualDir, string parentDumpDir)
		{
			if (iisVirtualDir == null)
			{
				throw new ArgumentNullException("iisVirtualDir");
			}
			if (parentDumpDir == null)
			{
				throw new ArgumentNullException("parentDumpDir");
			}
			if (parentDumpDir == String.Empty)
			{
				throw new ArgumentException("parentDumpDir");
			}
			string dataPath = iisVirtualDir.DataPath;
			// Check custom errors defined in this VDir
			IISWebDirectory iisWebDirectory = iisVirtualDir as IISWebDirectory;
			// Every web directory contributes its custom errors; a redirecting one has no content,
			// so neither it nor its children are copied.
			if (iisWebDirectory != null)
			{
				writeCustomErrors(iisWebDirectory);
                string httpRedirect = iisWebDirectory.HttpRedirect;
                if (httpRedirect != null && httpRedirect != string.Empty)
                {
                    return;
                }
			}
			// With no physical path there is nothing to copy and the children are not visited
			// either.
			if (dataPath == null || dataPath == string.Empty)
			{
				return;
			}
			string currentDumpDir;
			// is VDir physical path outside current Domain Root dir ?
			if (m_migrateVDirsPointingOutsideDomainRoot ||
				(!isNetworkPath(dataPath) && 
				 !isOutsideDomainPath(dataPath) &&
				(!FileUtils.IsReparseDir(dataPath) || 
				 !isOutsideDomainPath(FileUtils.GetReparseDirTarget(dataPath)))))
			{
				currentDumpDir = getDumpDir(iisVirtualDir, parentDumpDir);
				bool isNetworkDataPath = isNetworkPath(dataPath);
				try
				{
					// Network paths are always copied; a local path is skipped when an already
					// recorded folder covers it.
					if (isNetworkDataPath || !isDirectoryProcessed(dataPath))
					{
						if (!isNetworkDataPath)
						{
							copyDirectory(dataPath, currentDumpDir);
						}
						else
						{
							networkCopyVirtualDir(iisVirtualDir,  dataPath, currentDumpDir);
						}
						// The mapping records where the source landed, relative to the Domains
						// folder; a repeated key makes Add throw, which the catch below logs.
						string relatReference = FileUtils.ReletivePath(m_domainsContentRootDir, currentDumpDir);
						{
							m_processedDirs.Add(dataPath, relatReference);
						}
						// The junction target is recorded as well, so a later vdir that points
						// straight at the target is treated as processed.
						if (FileUtils.IsReparseDir(dataPath))
						{
							m_processedDirs.Add(FileUtils.GetReparseDirTarget(
								dataPath), relatReference);
						}
					}
				}
				catch (Exception exc)
				{
					Logger.IgnoreError(exc);
				}
			}
			else
			{
				// The folder is not copied, but the dump path is still computed so its children
				// nest in the same relative place.
				currentDumpDir = Path.Combine(parentDumpDir, iisVirtualDir.Name);
			}
			// Copy nested virtual directories
			IISWebVirtualDir iisWebVirtualDir = iisVirtualDir as IISWebVirtualDir;
			if (iisWebVirtualDir != null)
			{
				// Dummy and web directories are handled before the child virtual directories that
				// the vdir enumerates.
				processDummyDirs(iisWebVirtualDir.GetDummyVirtualDirs(), currentDumpDir);
				processWebDirs(iisWebVirtualDir.GetWebDirectories(), currentDumpDir);
			}
			// processing subObjects
			foreach (IISVirtualDir child in iisVirtualDir)
			{
				copyVirtualDir(child, currentDumpDir);
			}
		}

		/// <summary>
		/// Copies elements from dummy dir
		/// </summary>
		private void processDummyDirs(IISDummyVirtualDirs iisDummyVirtualDirs, string parentDumpDir)
		{
			// A dummy directory has no content of its own; its name only extends the dump path so
			// nested vdirs land at their URL position.
			foreach (IISDummyVirtualDir iisDummyVirtualDir in iisDummyVirtualDirs)
			{
                string currentDumpDir = Path.Combine(parentDumpDir, iisDummyVirtualDir.Name);
				// process Web Virtual Dir
				foreach (IISWebVirtualDir iisWebVirtualDir in iisDummyVirtualDir.GetWebVirtualDirs())
				{
					copyVirtualDir(iisWebVirtualDir, currentDumpDir);
				}
				// process dummy dirs
				processDummyDirs(iisDummyVirtualDir, currentDumpDir);
				// process web dirs
				processWebDirs(iisDummyVirtualDir.GetWebDirectories(), currentDumpDir);
			}
		}

		/// <summary>
		/// Copies elements from web dir
		/// </summary>
		private void processWebDirs(IISWebDirectories iisWebDirectory, string parentDumpDir)
		{
			// Same walk as processDummyDirs, but nested web directories are visited before dummy
			// ones.
			foreach (IISWebDirectory iisWebDir in iisWebDirectory)
			{
                string currentDumpDir = Path.Combine(parentDumpDir, iisWebDir.Name);

				// process Web Virtual Dir
				foreach (IISWebVirtualDir iisWebVirtualDir in iisWebDir.GetWebVirtualDirs())
				{
					copyVirtualDir(iisWebVirtualDir, currentDumpDir);
				}

				// process sub web dirs
				processWebDirs(iisWebDir.GetWebDirectories(), currentDumpDir);

				// process dummy dirs
				processDummyDirs(iisWebDir.GetDummyVirtualDirs(), currentDumpDir);
			}
		}

		/// <summary>
		/// Processes custom errors definition
		/// </summary>
		private void writeCustomErrors(IISWebDirectory iisWebDirectory)
		{
			string[] customErrorStrings = iisWebDirectory.CustomErrors;
			foreach (string customError in customErrorStrings)
			{
				// Each entry is comma separated, such as "404,*,FILE,C:\errors\404.htm": field 2
				// is the type and field 3 the file. An entry with fewer fields throws out of this
				// method, since the split happens outside the try.
				string[] customErrorDefinition = customError.Split(',');
				string customErrorType = customErrorDefinition[2];
				if (customErrorType.ToUpper() == "FILE")
				{
					string customErrorFileName = customErrorDefinition[3];
					// The key makes each file copied only once per domain, even when many
					// directories reference it.
					string customErrorKey = m_currentDomainName + "|" + 
						customErrorFileName;
				
					if (!m_customErrors.ContainsKey(customErrorKey))
					{
						try
						{
							string vDirPath = iisWebDirectory.Path;
							// Keeps the part of the metabase path after the first "root"; for
							// example, "/LM/W3SVC/1/ROOT/images" gives "/images", and the leading
							// separator is then dropped.
							string relativePath = vDirPath.Substring(vDirPath.ToLower().IndexOf("root") +4);
							if (relativePath.Length > 0)
							{
								relativePath = relativePath.Substring(1); // ignore \ at nedinning
							}
							string customErrorDir = Path.Combine(m_currentDomainCustomErrorsDir, 
								relativePath);
							string customErrorFile = Path.Combine(customErrorDir, 
								Path.GetFileName(customErrorFileName));
							// A name clash inside the same folder is resolved by inserting a GUID
							// before the extension, for example "404<guid>.htm".
							if (FileUtils.IsFileExists(customErrorFile))
							{
								customErrorFile = Path.Combine(customErrorDir, Path.GetFileNameWithoutExtension(customErrorFile) + 
									Guid.NewGuid().ToString() + Path.GetExtension(customErrorFile));
							}
							if (!FileUtils.IsDirectoryExists(customErrorDir))
							{
								FileUtils.CreateDirectory(customErrorDir);
							}
							FileUtils.CopyFile(customErrorFileName, customErrorFile);
							// The stored value is relative to the domain's CustomErrors folder.
							m_customErrors.Add(customErrorKey, FileUtils.ReletivePath(
								m_currentDomainCustomErrorsDir, customErrorFile));
						}
						catch (Exception exc)
						{
							Logger.IgnoreError("writeCustomErrors", exc);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns dump directory full path.
		/// </summary>
		private string getDumpDir(IISVirtualDir iisVirtualDir, string parentDumpDir)
		{
			string dataPath = iisVirtualDir.DataPath;
			string relativePath = FileUtils.ReletivePath(m_currentIISDomainContentRoot, dataPath);
			// normalize dir name
			if (relativePath.IndexOf("..") != -1 || isNetworkPath(dataPath))// Is Outside the domain root or |network
			{
				// Folders outside the domain root or on the network are wrapped, so a vdir named
				// "shared" goes to "$$shared$$".
				return Path.Combine(parentDumpDir, "$$" + iisVirtualDir.Name + "$$");
			}
			else
			{
				return Path.Combine(parentDumpDir, iisVirtualDir.Name);
			}
		}

		/// <summary>
		/// Copies all files and directories from source to destination.
		/// </summary>
		private void copyDirectory(string source, string destination)
		{
			// After copying, folders that were dumped earlier from outside the domain root but lie
			// inside this source are moved into the new copy. For example, "D:\shared\lib" already
			// dumped as $$lib$$ is moved to destination\lib when "D:\shared" is copied later.
			// internalCopyDirectory skipped that "lib" subfolder because it was already recorded.
			internalCopyDirectory(source, destination);
			ArrayList movedDirs = new ArrayList();
			foreach (DictionaryEntry dirDesc in m_processedDirs)
			{
				if (FileUtils.ReletivePath(m_currentIISDomainContentRoot, (string)dirDesc.Key).IndexOf("..") != -1)
				{
					string dstPath = FileUtils.ReletivePath(source, (string)dirDesc.Key);
					if (dstPath != string.Empty && dstPath.IndexOf("..") == -1)
					{
						try 
						{
							FileUtils.MoveDirectory(Path.Combine(m_domainsContentRootDir, 
								(string)dirDesc.Value), Path.Combine(destination, dstPath));
							// Moved entries are removed afterwards, so the caller's new entry for
							// source covers them through the prefix match in isDirectoryProcessed.
							movedDirs.Add(dirDesc.Key);
						}
						catch (Exception exc)
						{
							Logger.IgnoreError(exc);
						}
					}
				}
			}
			foreach (string movedDir in movedDirs)
			{
				m_processedDirs.Remove(movedDir);
			}
		}

		/// <summary>
		/// Copies all files and directories from source to destination.
		/// </summary>
		private void internalCopyDirectory(string source, string destination) 
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			if (source == String.Empty)
			{
				throw new ArgumentException("source");
			}
			if (destination == null)
			{
				throw new ArgumentNullException("destination");
			}
			if (destination == String.Empty)
			{
				throw new ArgumentException("destination");
			}

			// This check runs again for every recursion level, so subfolders that are junctions
			// pointing outside the root are dropped too.
			if (!m_migrateVDirsPointingOutsideDomainRoot)
			{
				if (isNetworkPath(source) ||
					isOutsideDomainPath(source) ||
					FileUtils.IsReparseDir(source) && isOutsideDomainPath(FileUtils.GetReparseDirTarget(source)))
				{
					return;
				}
			}
			
			// Folders already covered by an earlier copy are skipped; this is what leaves room for
			// copyDirectory to move them in.
			if (isDirectoryProcessed(source))
			{
				return;
			}

            string lowerCaseSource = source.ToLower();

			string relativeDestination = FileUtils.ReletivePath(m_domainsContentRootDir, destination);
			// If the path is too long
			if (relativeDestination.Length > m_maxRelativePathLegth)
			{
				Logger.Debug(Translator.GetString("WRG_SKIP_LONG_PATH", source));
				Logger.Admin(Translator.GetString("WRG_SKIP_LONG_PATH", source));				
				return;
			}
				
			try
			{
				if (!FileUtils.IsDirectoryExists(source))
				{
					throw new DirectoryNotFoundException(source);
				}
				// A junction whose target was already copied in this domain is skipped, so the
				// same content is not copied twice through links.
				if (FileUtils.IsReparseDir(lowerCaseSource))
				{
					string junctionTarget = FileUtils.GetReparseDirTarget(lowerCaseSource);
					if (m_allProcessedPhysicalDirs.Contains(junctionTarget.ToLower()))
					{
						string msg = Translator.GetString("WRG_SKIP_JUNCTION", source, junctionTarget);
						Logger.Warning(msg);
						Logger.Admin(msg);
						return;
					}
				}
			}
			catch (Exception exc)
			{
				Logger.Debug(source, source.Length.ToString());
				Logger.IgnoreError(exc);
				return;
			}
			try
			{
				// Paths are stored in lower case so later Contains checks ignore letter case.
				if (!m_allProcessedPhysicalDirs.Contains(lowerCaseSource))
				{
					m_allProcessedPhysicalDirs.Add(lowerCaseSource);
				}
				if (FileUtils.IsReparseDir(lowerCaseSource))
				{
					string reparseDirTarget = FileUtils.GetReparseDirTarget(source).ToLower();
					if (reparseDirTarget != null)
					{
						if (!m_allProcessedPhysicalDirs.Contains(reparseDirTarget))
						{
							m_allProcessedPhysicalDirs.Add(reparseDirTarget);
						}
					}
				}
				FileUtils.CreateDirectory(destination, true);
			}
			catch (Exception exc)
			{
				Logger.IgnoreError(exc);
				return;
			}
			// copy source files 
			string[] srcFiles = FileUtils.GetFiles(source);
			foreach (string srcFile in srcFiles)
			{
				try
				{
					FileUtils.CopyFile(srcFile, 
						Path.Combine(destination, Path.GetFileName(srcFile)), true);
				}
				catch (Exception exc)
				{
					Logger.IgnoreError(exc);
				}
			}
			// Each subfolder goes through the same guards, including the length, processed and
			// junction checks.
			string[] subdirs = FileUtils.GetDirectories(source);
			// only for subdirptories
			foreach (string subdir in subdirs)
			{
				internalCopyDirectory(subdir, Path.Combine(destination, Path.GetFileName(subdir)));
			}
		}

		private void networkCopyVirtualDir(IISVirtualDir iisVirtualDir, string dataPath, 
			string dumpDir)
		{
			if (iisVirtualDir == null)
			{
				throw new ArgumentNullException("iisVirtualDir");
			}
			if (dumpDir == null)
			{
				throw new ArgumentNullException("dumpDir");
			}
			if (dumpDir == String.Empty)
			{
				throw new ArgumentException("dumpDir");
			}
			if (dataPath == null)
			{
				throw new ArgumentNullException("dataPath");
			}
			if (dataPath == String.Empty)
			{
				throw new ArgumentException("dataPath");
			}

			// The connection uses the UNC credentials stored on the virtual directory, for the
			// host taken from the path.
			RemoteWinConnection remoteWinConnection = new RemoteWinConnection();
			ConnectionParameters connectionParameters = new ConnectionParameters();
			connectionParameters.m_HostName = getHostFromPath(dataPath);
			connectionParameters.m_AdminLogin = iisVirtualDir.UNCUserName;
			connectionParameters.m_AdminPassword = iisVirtualDir.UNCPassword;
			try
			{
				remoteWinConnection.ConnectToNetworkResource(connectionParameters);
				try
				{
                    copyDirectory(dataPath, dumpDir);
				}
				finally
				{
					// The connection is cancelled even when the copy throws.
					remoteWinConnection.CancelNetworkConnection();
				}
			}
			catch (Win32Exception exc)
			{
				// On native error 1219 the copy runs without opening a connection; any other Win32
				// error is rethrown.
				if (exc.NativeErrorCode == 1219)
				{
                    copyDirectory(dataPath, dumpDir);
				}
				else
				{
					throw exc;
				}
			}
		}

		/// <summary>
		/// Returns host name from network dataPath.
		/// </summary>
		private string getHostFromPath(string dataPath)
		{
			if (dataPath == null)
			{
				throw new ArgumentNullException("dataPath");
			}
			if (dataPath == String.Empty)
			{
				throw new ArgumentException("dataPath");
			}
			// For example, "\\server\share\dir" is trimmed to "server\share\dir" and yields
			// "server"; a path with no further backslash makes Substring throw.
			dataPath = dataPath.Trim(new char[]{'\\'});
			return dataPath.Substring(0, dataPath.IndexOf('\\'));
		}

		/// <summary>
		/// Is network path.
		/// </summary>
		private bool isNetworkPath(string dataPath)
		{
			if (dataPath == null)
			{
				throw new ArgumentNullException("dataPath");
			}
			if (dataPath == String.Empty)
			{
				throw new ArgumentException("dataPath");
			}
			// Only paths starting with two backslashes (UNC form) count as network paths.
			return dataPath.IndexOf(@"\\") == 0;
		}

		/// <summary>
		/// Is reletive outside root domain content dir.
		/// </summary>
		private bool isOutsideDomainPath(string dataPath)
		{
			if (dataPath == null)
			{
				throw new ArgumentNullException("dataPath");
			}
			if (dataPath == String.Empty)
			{
				throw new ArgumentException("dataPath");
			}
			// Measured against m_currentIISDomainContentRoot, so the result depends on which
			// domain or subdomain is being written.
			return FileUtils.ReletivePath(m_currentIISDomainContentRoot, dataPath).IndexOf("..") != -1;
		}

		/// <summary>
		/// Returns Website domain root directory.
		/// </summary>
		private IISWebVirtualDir getDomainRootVDir(IISWebServer iisWebServer)
		{
			if (iisWebServer == null)
			{
				throw new ArgumentNullException("iisWebServer");
			}
			// The root match ignores case; null is returned when no ROOT exists.
			foreach (IISWebVirtualDir iisWebDirectory in iisWebServer.GetWebVirtualDirs())
			{
				if (iisWebDirectory.Name.ToUpper() == "ROOT")
				{
					return iisWebDirectory;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns FTPSite domain root directory.
		/// </summary>
		private IISFtpVirtualDir getDomainRootVDir(IISFtpServer iisFtpServer)
		{
			if (iisFtpServer == null)
			{
				throw new ArgumentNullException("iisFtpServer");
			}
			// Same search as the web version; writeFtpContent and writeSubdomainFtp pass the
			// result straight to copyVirtualDir.
			foreach (IISFtpVirtualDir iisFtpDirectory in iisFtpServer.GetFtpVirtualDirs())
			{
				if (iisFtpDirectory.Name.ToUpper() == "ROOT")
				{
					return iisFtpDirectory;
				}
			}
			return null;
		}

		/// <summary>
		/// Create archives
		/// </summary>
		private void makeMapFileArchive()
		{
			TgzArchive tgzArchive = new TgzArchive();
			// delete incomlplete dir if error occured during archive process
			deleteDirectory(m_domainsContentRootDir);
            // The XML file is archived alone as mapping.tgz in the backup root; an archive failure
            // propagates, and the XML is then deleted on a best-effort basis.
            tgzArchive.CreateTgzArchiveFromSingleFile(Path.Combine(m_backupRootDir, 
				c_mappingFilename), m_mapFilename, false);
			// delete map file
            try
            {
                FileUtils.DeleteFile(m_mapFilename);
            }
            catch (Exception exc)
            {
                Logger.IgnoreError(exc);
            }
		}

		private void makeArchives(string domainName)
		{
			if (domainName == null)
			{
				throw new ArgumentNullException("domainName");
			}
			if (domainName == String.Empty)
			{
				throw new ArgumentException("domainName");
			}
			string destinationDir = null;
			try
			{
				// If the domain produced no folder, nothing is archived.
				destinationDir = Path.Combine(m_domainsContentRootDir, domainName);
				if (!FileUtils.IsDirectoryExists(destinationDir))
				{
					return;
				}
				TgzArchive tgzArchive = new TgzArchive();
				// The whole Domains folder is archived, but each earlier domain folder is deleted
				// after its own archive, so it holds this domain's folder.
				tgzArchive.CreateTgzArchiveFromDirectory(Path.Combine(m_backupRootDir, 
					domainName + ".tgz"), m_domainsContentRootDir, false);  
			}
			catch (Exception exc)
			{
				Logger.IgnoreError(exc);
			}
			finally
			{
				// The domain folder is removed even when archiving fails.
				if (destinationDir != null)
				{
					deleteDirectory(destinationDir);
				}
			}
		}

		/// <summary>
		/// Deletion is best effort and bottom-up: files, then subfolders recursively, then the
		/// folder itself, with each failure logged and ignored.
		/// </summary>
		private void deleteDirectory(string directory)
		{
			if (directory == null)
			{
				throw new ArgumentNullException("directory");
			}
			if (directory == String.Empty)
			{
				throw new ArgumentException("directory");
			}
			try
			{
				string[] files = FileUtils.GetFiles(directory);
				foreach (string file in files)
				{
					try
					{
						FileUtils.DeleteFile(file);
					}
					catch (Exception exc)
					{
						Logger.IgnoreError(exc);
					}
				}
			}
			catch (Exception exc)
			{
				Logger.IgnoreError(exc);
			}
			try
			{
				string[] subdirs = FileUtils.GetDirectories(directory);
				foreach (string subdir in subdirs)
				{
					deleteDirectory(subdir);
				}
			}
			catch (Exception exc)
			{
				Logger.IgnoreError(exc);
			}
			try
			{
				FileUtils.RemoveDirectory(directory, true);
			}
			catch (Exception exc)
			{
				Logger.IgnoreError(exc);
			}
		}

		/// <summary>
		/// Checks that subdomain is a subdomain 
		/// </summary>
		/// <param name="domainName">Parent domain name.</param>
		/// <param name="subdomainName">Possible subdomain name.</param>
		private bool isSubdomain(string domainName, string subdomainName)
		{
			if (domainName == null)
			{
				throw new ArgumentNullException("domainName");
			}
			if (domainName == String.Empty)
			{
				throw new ArgumentException("domainName");
			}
			if (subdomainName == null)
			{
				throw new ArgumentNullException("subdomainName");
			}
			if (subdomainName == String.Empty)
			{
				throw new ArgumentException("subdomainName");
			}
			// For example, "blog.example.com" under "example.com": index 4, and 4 + 11 + 1 = 16
			// equals the length, so true. "example.com" itself and "myexample.com" give false.
			// Matching is case-sensitive.
			int index = subdomainName.LastIndexOf("." + domainName);
			return index > 0 && index + domainName.Length + 1 == subdomainName.Length;
		}

		/// <summary>
		/// Returns true if domainName contains in another domain as subdomain.
		/// </summary>
		private bool isSubdomain(string domainName)
		{
			if (domainName == null)
			{
				throw new ArgumentNullException("domainName");
			}
			if (domainName == String.Empty)
			{
				throw new ArgumentException("domainName");
			}
			// True when any cached web server is a parent of this name.
			foreach (string webServerName in m_webServers.Keys)
			{
				if (isSubdomain(webServerName, domainName))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the names of all web servers that are subdomains of the domain.
		/// </summary>
		private string[] getSubdomains(string domainName)
		{
			if (domainName == null)
			{
				throw new ArgumentNullException("domainName");
			}
			if (domainName == String.Empty)
			{
				throw new ArgumentException("domainName");
			}
			ArrayList retSubdomainNames = new ArrayList();
			// Nested levels count too: "a.blog.example.com" is returned for "example.com" as well
			// as for "blog.example.com".
			foreach (string possibleSubdomainName in m_webServers.Keys)
			{
				if (isSubdomain(domainName, possibleSubdomainName))
				{
					retSubdomainNames.Add(possibleSubdomainName);
				}
			}
			return (string[])retSubdomainNames.ToArray(typeof(string));
		}

		#region Private Data

		/// <summary>
		/// Set in PrepareContent from the Domains folder length; compared with relative destination
		/// paths.
		/// </summary>
		private int m_maxRelativePathLegth;
		private IISManager m_iisManager;

		private ArrayList m_selectedDomains;

		private XmlTextWriter m_writer;

		private string m_backupRootDir;
		private string m_domainsContentRootDir;
		/// <summary>
		/// Physical root of the domain or subdomain being written; all outside-root checks and
		/// getDumpDir use it.
		/// </summary>
		private string m_currentIISDomainContentRoot;
		private string m_currentDomainName;
		private const string c_mappingFilename = "mapping.tgz";
		/// <summary>
		/// Source path to dump path relative to Domains; the same instance is stored in
		/// m_directoryMapping, so entries added or removed here show up there.
		/// </summary>
		private StringDictionary m_processedDirs = new StringDictionary();
		private string m_mapFilename;
		private const string c_domainsDirName = "Domains";
		private Hashtable m_directoryMapping = new Hashtable();
		private StringDictionary m_customErrors = new StringDictionary();
		private bool m_subdomainsEnable;
		private bool m_migrateVDirsPointingOutsideDomainRoot;

		// {serverName, anonFtpServerObject)
		private Hashtable m_anonFtpServers;
		// {serverName, WebServer object)
		private Hashtable m_webServers;

		/// <summary>
		/// Lower-case physical folders and junction targets copied for the current domain; cleared
		/// per domain in writeDomain.
		/// </summary>
		private StringCollection m_allProcessedPhysicalDirs = new StringCollection();

		private const string c_customErrors = "CustomErrors";
		/// <summary>
		/// Set per domain in writeDomain; writeCustomErrors builds destinations and stored paths
		/// relative to it.
		/// </summary>
		private string m_currentDomainCustomErrorsDir;

	    private bool m_migrateClientOnly;
		#endregion
	}
}
