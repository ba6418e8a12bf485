/*
 * Builds backup dumps of selected IIS domains and lists the domains stored in an existing backup.
 * The constructor keeps its settings and picks an inner composer by migration version, and
 * PrepareDump only hands the work to that composer. GetDomainsFromBackup unpacks structure.tgz
 * from the backup's objects folder, reads the extracted structure.xml, gathers the distinct names
 * of web and FTP server entries, and then deletes the extracted XML.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Collections.Specialized;

using ForeignMigratorCore;
using IISMigrTool.DumpBuilder.DumpComposer75;
using IISMigrTool.MigrationCore.ManagerCore;
using Logger = ForeignMigratorCore.Logger.Logger;

namespace IISMigrTool.DumpBuilder {

    /// <summary>
    /// Composes backup corresponded current set of settings.
    /// </summary>
    public class DumpComposer: IDumpComposer {

	    private IISManager m_iisManager;
        private ArrayList m_selectedDomains;
        private MigrationVersion m_migrationVersion;
        private bool m_migrateClientOnly;

        /// <summary>
        /// Set only for the Native migration version; for any other version it stays null and
        /// PrepareDump throws.
        /// </summary>
        private IDumpComposer m_inner = null;

        public DumpComposer(IISManager iisManager, ArrayList selectedDomains, MigrationVersion migrationVersion, bool migrateClientOnly) {
            this.m_iisManager = iisManager;
            this.m_selectedDomains = selectedDomains;
            this.m_migrationVersion = migrationVersion;
            this.m_migrateClientOnly = migrateClientOnly;

            switch (m_migrationVersion) {
                case MigrationVersion.Native:
                    m_inner = new NativeDumpComposer(m_iisManager, m_selectedDomains, m_migrateClientOnly);
                    break;
            }
        }

        #region IDumpComposer Members

        public void PrepareDump(string backupFolder, Hashtable directoryMapping, StringDictionary customErrorsMapping) {
            // No composer exists for this migration version, so the call fails instead of
            // producing a partial dump.
            if (m_inner == null)
                throw new NotImplementedException();
            m_inner.PrepareDump(backupFolder, directoryMapping, customErrorsMapping);
        }

	    public string[] GetDomainsFromBackup(string backupFolder) {

		    if (backupFolder == null)
			    throw new ArgumentNullException("backupFolder");

		    if (backupFolder == string.Empty)
			    throw new ArgumentException("backupFolder");

			string tempFolder = Path.Combine(backupFolder,"objects/");
			const string structureArchive = "structure.tgz";
			const string structureFile = "structure.xml";

			string structureArchivePath = Path.Combine(tempFolder, structureArchive);

			TgzArchive archiver = new TgzArchive();
			// Unpacks into the same objects folder, so structure.xml is expected to appear next to
			// the archive.
			archiver.ExtractTgzArchiveContents(structureArchivePath, tempFolder);

			string structurePath = Path.Combine(tempFolder, structureFile);
			
			if (File.Exists(structurePath)) {
			    try {
				    ArrayList result = new ArrayList();

				    XmlDomAssistant assistant = new XmlDomAssistant(structurePath, true);

				    // select nodes with IIS_WEB_SERVER objects
				    XmlNodeList webServersList = assistant.SelectNodes("//IISWebService/IISWebServer");
				    if (webServersList != null) {
					    for (int i = 0; i < webServersList.Count; i++) {
						    XmlAttribute name_attribute = webServersList[i].Attributes["Name"];
						    if (name_attribute != null) {
							    // Skips names already collected, so a name found under both the
							    // web and FTP service appears once, in first-seen order.
							    if (result.IndexOf(name_attribute.Value) == -1) {
								    result.Add(name_attribute.Value);
							    }
						    }
					    }
				    }

				    // select nodes with IIS_FTP_SERVER objects
				    webServersList = assistant.SelectNodes("//IISFtpService/IISFtpServer");
				    if (webServersList != null) {
					    for (int i = 0; i < webServersList.Count; i++) {
						    XmlAttribute name_attribute = webServersList[i].Attributes["Name"];
						    if (name_attribute != null) {
							    if (result.IndexOf(name_attribute.Value) == -1) {
								    result.Add(name_attribute.Value);
							    }
						    }
					    }
				    }
				    return (string[]) result.ToArray(typeof(string));
			    }
			    finally {
				    // Removes the extracted XML whether parsing succeeded or threw; a failed
				    // delete is only logged, so it neither replaces the result nor hides the
				    // original exception.
				    try {
					    File.Delete(structurePath);
				    } catch (Exception x) {
                        Logger.IgnoreError(x);
				    }
			    }

			} else {
				// A missing structure.xml yields null rather than an empty array, so callers must
				// handle both.
				return null;
		    }
        }

        #endregion
    }
}
