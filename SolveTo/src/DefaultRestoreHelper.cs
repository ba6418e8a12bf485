/*
 * Restores one dump description. A restore manager chosen by the target version and the dump's
 * format restores the client's domains, and the names of those domains then drive the follow-up
 * restores. For one fixed source platform, the database, DNS and mail-account data under the
 * transformed dump folder are restored in that order; for any other platform only mail messages
 * are restored. Each folder-based restore points the shared dump description at one data subfolder
 * at a time and sets it back in a finally block, so m_LocalTransformedDumpDirectory changes while
 * those helpers run. Failures in one subfolder or one area are logged and do not stop the rest.
 */
using System;
using System.Collections;
using System.IO;

using DbMigrMng;
using DNSMigrMng;
using ForeignMigratorCore;
using RestoreManager = ForeignMigratorCore.RestoreManager;
using Logger = ForeignMigratorCore.Logger;
using MailMsgMigrMng;

namespace SolveTo
{
	public class DefaultRestoreHelper
	{
		#region Fields
        /// <summary>
        /// Dump being restored. Every helper reads it, and the folder helpers temporarily change
        /// its m_LocalTransformedDumpDirectory.
        /// </summary>
        private DumpDescription m_dumpDesc;

		#endregion Fields

		#region Constructors
        public DefaultRestoreHelper(DumpDescription dumpDesc)
		{
            // A null dump is rejected here, so Restore and the helpers can use m_dumpDesc without
            // checking it.
            if (dumpDesc == null)
                throw new ArgumentNullException("dumpDesc");

            m_dumpDesc = dumpDesc;
		}
		#endregion Constructors

		#region Methods
        public RestoreManager.RestoreResults Restore()
        {
            // Lookup uses MigratorConfig.ZalnotorVersion together with the dump's format ID and
            // format version. A null result means no manager supports that combination and ends
            // the restore with MigratorException.
            IMigratorRestore restoreManager = MigratorRestoreManager.GetRestoreManager(MigratorConfig.ZalnotorVersion,
                m_dumpDesc.m_FormatID, m_dumpDesc.m_FormatVersion);

            if (restoreManager == null)
                throw new MigratorException(string.Format("Could not find restore manager for Zalnotor ({0}) and Dump ({1},{2})",
                    MigratorConfig.ZalnotorVersion.ToString(), m_dumpDesc.m_FormatID, m_dumpDesc.m_FormatVersion));

            RestoreManager.RestoreResults results = new RestoreManager.RestoreResults();
            // Returns the names of the restored domains. They are joined with commas, e.g.
            // {"a.com","b.org"} gives "a.com,b.org", and that list is what the follow-up restores
            // receive.
            String[] sNames = restoreManager.Restore(m_dumpDesc.m_ClientAccountToRestore, m_dumpDesc);
            string restoredDomainsList = string.Join(",", sNames);
            results.DomainsMigrated(sNames.Length);
            // With no restored domains nothing else runs. This matters because restoreDatabases,
            // restoreDNS and restoreMail throw ArgumentException on an empty list.
            if (sNames.Length > 0)
            {
                // Databases come before DNS and mail. Each step catches its own errors, so a
                // failure in one does not skip the next.
                if (m_dumpDesc.m_SourcePlatformID == "{F2B61B43-0348-4fdd-8A6A-82782F569E0C}")
                {
                    restoreDatabases(restoredDomainsList, results);
                    
                    restoreDNS(restoredDomainsList, results);
                    
                    restoreMail(restoredDomainsList, results);
                }
                else
                {
                    // Any other source platform gets only the mail message restore, whatever data
                    // folders the dump contains.
                    restoreMailContent();
                }
            }

            return results;
        }

        private void restoreMail(string restoredDomainsList, RestoreManager.RestoreResults restoreResults)
        {
            // The argument checks sit outside the try, so they reach the caller. Errors inside the
            // try are only recorded through IgnoreError.
            if (restoredDomainsList == null || restoredDomainsList == string.Empty)
                throw new ArgumentException("restoredDomainsList");
            if (restoreResults == null)
                throw new ArgumentException("restoreResults");

            try
            {
                // Restores only when a "mail" folder exists in the transformed dump; its results
                // are merged into the caller's results.
                if (FileUtils.IsDirectoryExists(Path.Combine(m_dumpDesc.m_LocalTransformedDumpDirectory, "mail")))
                {
                    restoreResults.AddRestoreResults(restoreMailAccountsFromUniqueDumpFolder(
                        m_dumpDesc, "mail", restoredDomainsList));
                }
            }
            catch (Exception e)
            {
                Logger.Logger.IgnoreError(e);
            }
        }

        private void restoreDNS(string restoredDomainsList, RestoreManager.RestoreResults restoreResults)
        {
            if (restoredDomainsList == null || restoredDomainsList == string.Empty)
                throw new ArgumentException("restoredDomainsList");
            if (restoreResults == null)
                throw new ArgumentException("restoreResults");

            try
            {
                if (FileUtils.IsDirectoryExists(Path.Combine(
                    m_dumpDesc.m_LocalTransformedDumpDirectory, "dns")))
                {
                    // DNS settings are switched to their restore defaults before the restore
                    // starts. This changes shared configuration, not just this call.
                    DnsMigratorConfig.SetPropertiesAsDefaultToRestoreToZalnotorAsDNSComponentBackup();
                    restoreResults.AddRestoreResults(restoreDnsFromUniqueDumpFolder(
                        m_dumpDesc, "dns", restoredDomainsList));
                }

            }
            catch (Exception e)
            {
                Logger.Logger.IgnoreError(e);
            }
        }

        private void restoreDatabases(string restoredDomainsList, RestoreManager.RestoreResults restoreResults)
        {
            if (restoredDomainsList == null || restoredDomainsList == string.Empty)
                throw new ArgumentException("restoredDomainsList");
            if (restoreResults == null)
                throw new ArgumentException("restoreResults");

            try
            {
                // The "databases/" name keeps its trailing slash through Path.Combine, and the
                // directory checks accept it.
                if (FileUtils.IsDirectoryExists(Path.Combine(
                    m_dumpDesc.m_LocalTransformedDumpDirectory, "databases/")))
                {
                    restoreResults.AddRestoreResults(restoreDatabasesFromUniqueDumpFolder(m_dumpDesc,
                        "databases/", restoredDomainsList));
                }
            }
            catch (Exception e)
            {
                Logger.Logger.IgnoreError(e);
            }
        }

        #region Restore Engines
        /// <summary>
        /// Each immediate subfolder of StartFolderInDump is treated as a separate DNS dump and
        /// restored with the full comma-separated domain list. The results for each folder are
        /// added into one RestoreResults.
        /// </summary>
        private RestoreManager.RestoreResults restoreDnsFromUniqueDumpFolder(DumpDescription dumpDesc, string StartFolderInDump, string SelectedDomains)
        {
            if(dumpDesc == null)
                throw new ArgumentNullException("dumpDesc");
            if(dumpDesc.m_LocalTransformedDumpDirectory == null)
                throw new ArgumentNullException("dumpDesc.m_LocalTransformedDumpDirectory");
            // The dump root must exist. A missing StartFolderInDump folder only logs at debug
            // level and returns empty results.
            if(!Directory.Exists(dumpDesc.m_LocalTransformedDumpDirectory))
                throw new DirectoryNotFoundException(dumpDesc.m_LocalTransformedDumpDirectory);
            if(StartFolderInDump == null)
                throw new ArgumentNullException("StartFolderInDump");


            RestoreManager.RestoreResults results = new RestoreManager.RestoreResults();

            ArrayList dirTemporaryDomainList = null;
            if (SelectedDomains != null)
            {
                dirTemporaryDomainList = new ArrayList();
                dirTemporaryDomainList.AddRange(SelectedDomains.Split(','));
            }

            string dumpDirectory = Path.Combine(dumpDesc.m_LocalTransformedDumpDirectory, StartFolderInDump);
            if(Directory.Exists(dumpDirectory))
            {
                // Saved so the finally block can put the dump description back even if listing the
                // subfolders or a restore throws.
                string oldDumpDirName = dumpDesc.m_LocalTransformedDumpDirectory;
                try
                {
                    foreach (string dumpDataDirectory in Directory.GetDirectories(dumpDirectory))
                    {
                        try
                        {
                            // The engine reads its data location from this field, so it is
                            // redirected to the current subfolder before each call.
                            dumpDesc.m_LocalTransformedDumpDirectory = dumpDataDirectory;
                            results.AddRestoreResults(DnsRestoreEngine.GetDnsRestoreEngine().RestoreDns(
                                dumpDesc, SelectedDomains));
                        }
                        catch (Exception e)
                        {
                            // RestoreDns reports and rethrows its errors, including the
                            // engine-not-found error. They are caught here for each folder, logged
                            // and registered, and the loop moves on.
                            Logger.Logger.Error(string.Format(
                                "Error occured while restoring DNS dump from path '{0}'!", dumpDataDirectory));
                            Msc.HandleException(e, false, true);
                            Logger.Logger.RegisterError(e);
                        }
                    }
                }
                finally
                {
                    dumpDesc.m_LocalTransformedDumpDirectory = oldDumpDirName;
                }      
            }
            else
            {
                Logger.Logger.Debug(string.Format("DNS restore path '{0}' not found. Backup was not done?", dumpDirectory));
            }

            return results;
        }

        private RestoreManager.RestoreResults restoreDatabasesFromUniqueDumpFolder(DumpDescription dumpDesc, string StartFolderInDump, string SelectedDomains)
        {
            if(dumpDesc == null)
                throw new ArgumentNullException("dumpDesc");
            if(dumpDesc.m_LocalTransformedDumpDirectory == null)
                throw new ArgumentNullException("dumpDesc.m_LocalTransformedDumpDirectory");
            if(!Directory.Exists(dumpDesc.m_LocalTransformedDumpDirectory))
                throw new DirectoryNotFoundException(dumpDesc.m_LocalTransformedDumpDirectory);
            if(StartFolderInDump == null)
                throw new ArgumentNullException("StartFolderInDump");

            //when selecting one domain at a time databases from earlier restored domains was updated
            ArrayList dirTemporaryDomainList = null;
            if (SelectedDomains != null)
            {
                dirTemporaryDomainList = new ArrayList();
                dirTemporaryDomainList.AddRange(SelectedDomains.Split(','));
            }
            // The selected-domain list is stored on the parameters object for this dump before the
            // loop, so the restore of every subfolder sees the same selection. A null
            // SelectedDomains stores null.
            DatabaseMigratorParameters.GetDatabaseMigratorParameters(dumpDesc).SelectedDomainList = dirTemporaryDomainList;
            RestoreManager.RestoreResults results = new RestoreManager.RestoreResults();

            string dumpDirectory = Path.Combine(dumpDesc.m_LocalTransformedDumpDirectory, StartFolderInDump);
            if (System.IO.Directory.Exists(dumpDirectory))
            {
                string oldDumpDirName = dumpDesc.m_LocalTransformedDumpDirectory;
                try
                {
                   foreach (string dumpDataDirectory in System.IO.Directory.GetDirectories(dumpDirectory))
                    {
                        try
                        {
                            dumpDesc.m_LocalTransformedDumpDirectory = dumpDataDirectory;
                            // Each subfolder must hold its own dbmap.xml, which is loaded with the
                            // shared parameters and domain list before the engine runs.
                            DbMigrMng.DbMigrMng.LoadDbMap(
                                System.IO.Path.Combine(dumpDataDirectory, "dbmap.xml"), DatabaseMigratorParameters.GetDatabaseMigratorParameters(dumpDesc), dirTemporaryDomainList);
                            // Databases is passed as null. RestoreDatabase reports its own
                            // exceptions and does not rethrow them, so the catch below mainly sees
                            // failures from LoadDbMap or from locating the engine.
                            DatabaseRestoreEngine.GetDatabaseRestoreEngine().RestoreDatabase(
                                dumpDesc, null);
                        }
                        catch (Exception e)
                        {
                            Logger.Logger.Error(string.Format(
                                "Error occured while restring database dump from path '{0}'!", dumpDataDirectory));
                            Msc.HandleException(e, false, true);
                            Logger.Logger.RegisterError(e);
                        }
                    }
                 }
                finally
                {
                    dumpDesc.m_LocalTransformedDumpDirectory = oldDumpDirName;
                }      
            }
            else
            {
                Logger.Logger.Debug(string.Format("Database restore path '{0}' not found. Backup was not done?", dumpDirectory));
            }

            return results;
        }

        /// <summary>
        /// Walks the subfolders the same way as the DNS and database helpers, restoring mail
        /// accounts from each one through the mail account engine.
        /// </summary>
        private RestoreManager.RestoreResults restoreMailAccountsFromUniqueDumpFolder(DumpDescription dumpDesc, string StartFolderInDump, string SelectedDomains)
        {
             if(dumpDesc == null)
                throw new ArgumentNullException("dumpDesc");
            if(dumpDesc.m_LocalTransformedDumpDirectory == null)
                throw new ArgumentNullException("dumpDesc.m_LocalTransformedDumpDirectory");
            if(!Directory.Exists(dumpDesc.m_LocalTransformedDumpDirectory))
                throw new DirectoryNotFoundException(dumpDesc.m_LocalTransformedDumpDirectory);
            if(StartFolderInDump == null)
                throw new ArgumentNullException("StartFolderInDump");

            ArrayList dirTemporaryDomainList = null;
            if (SelectedDomains != null)
            {
                dirTemporaryDomainList = new ArrayList();
                dirTemporaryDomainList.AddRange(SelectedDomains.Split(','));
            }

            RestoreManager.RestoreResults results = new RestoreManager.RestoreResults();

            string dumpDirectory = Path.Combine(dumpDesc.m_LocalTransformedDumpDirectory, StartFolderInDump);
            if (System.IO.Directory.Exists(dumpDirectory))
            {
                string oldDumpDirName = dumpDesc.m_LocalTransformedDumpDirectory;
                try
                {
                    foreach (string dumpDataDirectory in System.IO.Directory.GetDirectories(dumpDirectory))
                    {
                        try
                        {
                            // Redirected for each subfolder as in the other helpers; the finally
                            // block below puts back the original folder.
                            dumpDesc.m_LocalTransformedDumpDirectory = dumpDataDirectory;
                            MailAccountRestoreEngine.GetMailAccountRestoreEngine().RestoreMailAccounts(
                                dumpDesc);
                        }
                        catch (Exception e)
                        {
                            Logger.Logger.Error(string.Format(
                                "Error occured while resotring mail accounts dump from path '{0}'!", dumpDataDirectory));
                            Msc.HandleException(e, false, true);
                            Logger.Logger.RegisterError(e);
                        }
                    }
                }
                finally
                {
                    dumpDesc.m_LocalTransformedDumpDirectory = oldDumpDirName;
                }      
            }
            else
            {
                Logger.Logger.Debug(string.Format("Mail account restore path '{0}' not found. Backup was not done?", dumpDirectory));
            }

            return results;
        }

        /// <summary>
        /// Reloads the mail providers before creating the migrator, then restores messages for the
        /// whole dump. Any failure is recorded with IgnoreError, and a new RestoreResults is still
        /// returned.
        /// </summary>
        private RestoreManager.RestoreResults restoreMailContent()
        {
            RestoreManager.RestoreResults results = new RestoreManager.RestoreResults();
            try
            {
                MailMigratorMng.ReloadProviders();
                MailMigratorMng migrator = new MailMigratorMng();
                migrator.RestoreMessages(m_dumpDesc);
            }
            catch (Exception e)
            {
                Logger.Logger.IgnoreError("MailMigratorMng.ProcessRestore", e);
            }
            return results;
        }

        #endregion

		#endregion Methods
	}
}
