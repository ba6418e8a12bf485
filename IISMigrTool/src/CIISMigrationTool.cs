/*
 * Front end for IIS migration on one machine. Each instance holds an IIS manager bound to a
 * machine name (default localhost) and a migration version, and hands both to short-lived dump and
 * content builders created per call. PrepareDump is the main path: it makes sure the backup
 * folders exist, optionally runs the content builder first, then passes that builder's directory
 * and custom-error mappings into the dump builder. The accounts XML given by the caller decides
 * both the list of domains to migrate and whether the run is client-only. ClearIISSettings reads
 * domain names back from a backup folder and clears them from IIS.
 */
#region

using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using IISMigrTool.DumpBuilder;
using IISMigrTool.ExceptionProcessing;
using IISMigrTool.HostingContentBuilder;
using IISMigrTool.MigrationCore.ManagerCore;
using IISMigrTool.MigrationManagement;
using Microsoft.Win32;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;

#endregion

namespace IISMigrTool
{
	/// <summary>
	/// Version tag passed to every builder this class creates; Native is what each tool instance
	/// holds until SetMigrationVersion changes it.
	/// </summary>
	public enum MigrationVersion
	{
		Native = 0,
		MV75 = 75
	}

	/// <summary>
	/// Class performs IIS migration facilities
	/// </summary>
	public class CIISMigrationTool
	{
		/// <summary>
		///                 "SYSTEM\\CurrentControlSet\\Services\\W3SVC"
		/// </summary>
		private const string REG_W3SVC = @"SYSTEM\CurrentControlSet\Services\W3SVC";

		private MigrationVersion m_migrationVersion = MigrationVersion.Native;
		private string m_machineName = "localhost";
		/// <summary>
		/// Created by init from either constructor and shared by every builder this class creates.
		/// </summary>
		private IISManager m_iisManager;

		public CIISMigrationTool()
		{
			init();
		}

		/// <summary>
		/// The machine name is stored before init runs, because init binds the manager to it.
		/// </summary>
		public CIISMigrationTool(string machineName)
		{
			m_machineName = machineName;
			init();
		}

		/// <summary>
		/// True when the W3SVC service key can be opened under HKEY_LOCAL_MACHINE; an exception
		/// while opening is logged and counted as not found.
		/// </summary>
		public bool IISDetected()
		{
			RegistryKey key = null;
			try
			{
				key = Registry.LocalMachine.OpenSubKey(REG_W3SVC);
			}
			catch (Exception e)
			{
				ExceptionHandler.Process(HandlingType.Logging, e);
			}
			FileLog.AddFormattedEntry("IISDetected returns {0}, key {1}",
				key != null, key);
			return key != null;
		}

		public IISManager IISManager
		{
			get { return m_iisManager; }
		}

		/// <summary>
		/// Asks the manager first; if that throws or still gives the placeholder text, it falls
		/// back to the registry, and if that also throws the placeholder is returned unchanged.
		/// </summary>
		public string GetIISVersion()
		{
			string version = "Undefined version";
			try
			{
				try
				{
					version = m_iisManager.GetIISVersion();
				}
				catch (Exception e)
				{
					Logger.IgnoreError(e);
				}
				if (version == "Undefined version")
					version = m_iisManager.GetIISVersionFromRegistry();
			}
			catch (Exception e)
			{
				Logger.IgnoreError(e);
			}
			return version;
		}

		public string GetQuickInfo()
		{
			CIISDumpBuilder dumpBuilder =
				new
					CIISDumpBuilder(m_iisManager, null, m_migrationVersion, false);
			return dumpBuilder.GetQuickInfo();
		}

		/// <summary>
		/// The same accounts XML decides the client-only flag handed to the builder.
		/// </summary>
		public string GetIPAddressesInfo(string selectedAccounts)
		{
			CIISDumpBuilder dumpBuilder =
				new CIISDumpBuilder(m_iisManager, null, m_migrationVersion, isClientOnlyMigration(selectedAccounts));
			return dumpBuilder.GetIPAddressesInfo(selectedAccounts);
		}

		/// <summary>
		/// Fills in a default dump directory under the temp folder when none is set, and ensures
		/// that directory and its databases subfolder exist; the same description object is changed
		/// and returned.
		/// </summary>
		public DumpDescription PrepareDump(DumpDescription dumpDesc,
										   string selectedAccounts)
		{
			if (dumpDesc.m_RemoteNativeDumpDirectory == null)
				dumpDesc.m_RemoteNativeDumpDirectory =
					Path.Combine(Path.GetTempPath(), "migrator backup/");
			if (!Directory.Exists(dumpDesc.m_RemoteNativeDumpDirectory))
				Directory.CreateDirectory(dumpDesc.m_RemoteNativeDumpDirectory);
			if (!Directory.Exists(Path.Combine(dumpDesc.m_RemoteNativeDumpDirectory,
											   "databases/")))
				Directory.CreateDirectory(
					Path.Combine(dumpDesc.m_RemoteNativeDumpDirectory,
								 "databases/"));
			ArrayList allAccs =
				extractDomains(selectedAccounts);
			bool isClientOnly =
				isClientOnlyMigration(selectedAccounts);
			Hashtable dirMap = null;
			StringDictionary customErrorsMapping = null;
			// Content is prepared before the dump because the dump builder consumes the directory
			// and custom-error mappings it produces; with content migration off, both mappings
			// stay null.
			if (IISAgentConfig.MigrateContent)
			{
				CIISHostingContentBuilder migrationHost = new CIISHostingContentBuilder(m_iisManager, allAccs, m_migrationVersion, isClientOnly);
				migrationHost.PrepareContent(dumpDesc.m_RemoteNativeDumpDirectory);
				dumpDesc.m_DumpTransformMapFilename = migrationHost.MappingFileName;
				dirMap = migrationHost.DirectoryMapping;
				customErrorsMapping = migrationHost.CustomErrorsMapping;
			}
			CIISDumpBuilder dumpBuilder =
				new
					CIISDumpBuilder(m_iisManager, allAccs, m_migrationVersion, isClientOnly);
			dumpBuilder.PrepareDump(
				dumpDesc.m_RemoteNativeDumpDirectory, dirMap, customErrorsMapping);
			return dumpDesc;
		}

		public MigrationVersion GetMigrationVersion()
		{
			return m_migrationVersion;
		}

		public void SetMigrationVersion(MigrationVersion version)
		{
			m_migrationVersion = version;
		}

		/// <summary>
		/// Nothing is cleared when the description has no dump directory, or when the backup yields
		/// no domain names.
		/// </summary>
		public void ClearIISSettings(DumpDescription dumpDesc)
		{
			if (dumpDesc == null)
				throw new ArgumentNullException("dumpDesc");
			Logger.Debug("ClearIISSettings started");
			if (dumpDesc.m_RemoteNativeDumpDirectory != null)
			{
				CIISDumpBuilder dumpBuilder =
					new CIISDumpBuilder(m_iisManager, null, m_migrationVersion, false);
				string[] domains =
					dumpBuilder.GetDomainsFromBackup(
						dumpDesc.m_RemoteNativeDumpDirectory);
				if (domains != null && domains.Length > 0)
					IISManager.ClearIISDomains(domains);
				else
					Logger.Debug("There is no domains migrated.");
			}
			Logger.Debug("ClearIISSettings finished");
		}

		/// <summary>
		/// False for null or empty input; otherwise it scans elements up to the first one named
		/// domain and returns true only when none exists. For example
		/// &lt;agentinfo&gt;&lt;accountslist/&gt;&lt;/agentinfo&gt; gives true, while any document
		/// with a &lt;domain&gt; element gives false.
		/// </summary>
		private static bool isClientOnlyMigration(string selectedAccounts)
		{
			if (selectedAccounts == null || selectedAccounts == string.Empty)
				return false;
			XmlReader reader = null;
			bool retVal = false;
			try
			{
				XmlTextReader textReader = new XmlTextReader(new
					StringReader(selectedAccounts));
				// With no resolver, the reader does not fetch external DTDs or entities.
				textReader.XmlResolver = null;
				reader = textReader;
				// The loop stops right after the first domain element, so the rest of the document
				// is not read.
				while (reader.Read() && !retVal)
				{
					if (reader.NodeType == XmlNodeType.Element &&
						reader.Name == "domain")
						retVal = true;
				}
			}
			finally
			{
				// The reader is closed even when malformed XML makes Read throw; the exception
				// still reaches the caller.
				if (reader != null)
					reader.Close();
			}
			return !retVal;
		}

		private void init()
		{
			m_iisManager = new CIISManager(m_machineName);
		}

		// Utilities

		private ArrayList extractDomains(string selectedAccounts)
		{
			// Returns the name attribute of every agentinfo/accountslist/account/domain element,
			// or an empty list when the input is null.
			ArrayList allAccs = new ArrayList();
			if (selectedAccounts != null)
			{
				// Create XML document object
				XmlDomAssistant xmlDom =
					new XmlDomAssistant(selectedAccounts, false);

				// Check type of XML parameter
				string xmlTopNode =
					xmlDom.GetNodeAttributeValue("agentinfo/accountslist", "type");

				// agentinfo/accountslist/account/domain
				allAccs = xmlDom.GetNodesAttributesValues(
					@"agentinfo/accountslist/account/domain", "name");
			}
			return allAccs;
		}
	}
}
