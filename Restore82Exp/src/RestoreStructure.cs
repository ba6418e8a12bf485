/*
 * Extends the Restore811Exp restore structure to pass ColdFusion DSNs and their parameters read
 * from the backup to the engine, and to copy the miva value onto hosting and subdomain records. A
 * DSN read at the Started stage is converted, added as Included and remembered. Parameters read
 * while it is remembered are converted and added to it, and the closing read adds it as Excluded
 * and forgets it. Failures log a warning or swallow the exception and return false.
 */
using System;
using ForeignMigratorCore;
using Logger = ForeignMigratorCore.Logger;
using Restore76Exp;
using MigrModels76;
using psabackup;
using RestoreCommon;

namespace Restore82Exp
{
    public class RestoreStructure : Restore811Exp.RestoreStructure
    {
        /// <summary>
        /// The engine cast to IMigrationEngine82; if the given engine doesn't implement it, this is
        /// null and the process calls fail inside their try blocks and return false.
        /// </summary>
        protected IMigrationEngine82 m_migrationEngine;		
		/// <summary>
		/// Model DSN currently open while reading; parameters are only accepted while it is set.
		/// </summary>
		private CFDSN m_currentCFDSN;
		
        public RestoreStructure(string clientLogin, string backupDirectory, MigrationEngine migrationEngine, IDatabaseMappingManager databaseMappingManager) 
            : base(clientLogin, backupDirectory, migrationEngine, databaseMappingManager)
		{			
            m_migrationEngine = migrationEngine as IMigrationEngine82;
		}
		
        protected override bool processCFDSNParam(object obj, ReadStage stage)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            try
            {
                // A parameter read outside an open DSN is rejected.
                if (m_currentCFDSN == null)
                {
                    Logger.Logger.Warning("RestoreStructure.processCFDSNParam failed because m_currentCFDSN is null");
                    return false;
                }
                
                // An object of another type makes this cast throw, which is caught and returns
                // false.
                CFDSNParam migrModelWebUserParam = (CFDSNParam)obj;
                
                if(!m_migrationEngine.AddColdfusionDSNParam(MigrModelToPsaBackup.CFDSNParam(migrModelWebUserParam)))
                {
                    Logger.Logger.Warning("RestoreStructure.processCFDSNParam failed because m_migrationEngine.AddColdfusionDSNParam has returned false");
                    return false;
                }
                
                return true;
            }
            catch (Exception excp)
            {
                Logger.Logger.IgnoreError(excp);
                
            }
        
            return false;
        }

        protected override bool processCFDSN(object obj, ReadStage stage)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            try
            {
                // Any stage other than Started is treated as the end of the DSN.
                if(stage == ReadStage.Started)
                {
                    // Set before the engine call, so it stays set even if the add fails, and later
                    // parameters are still attempted.
                    m_currentCFDSN = (CFDSN)obj;
                            
                    if(!m_migrationEngine.AddColdfusionDSN(ObjectMigrationStage.Included, MigrModelToPsaBackup.CFDSN(m_currentCFDSN)))
                    {
                        Logger.Logger.Warning("RestoreStructure.processCFDSN failed because m_migrationEngine.AddColdfusionDSN has returned false");
                        return false;
                    }
                }
                else
                {                    
                    if(m_currentCFDSN == null)
                    {
                        Logger.Logger.Warning("RestoreStructure.processCFDSN failed because m_currentCFDSN is null");
                        return false;
                    }
                    
                    // The DSN is converted again only to fill the argument; the engine ignores it
                    // for Excluded.
                    if (!m_migrationEngine.AddColdfusionDSN(ObjectMigrationStage.Excluded, MigrModelToPsaBackup.CFDSN(m_currentCFDSN)))
                    {
                        Logger.Logger.Warning("RestoreStructure.processCFDSN failed because m_migrationEngine.AddColdfusionDSN has returned false");
                        return false;
                    }
                            
                    // Cleared only after the engine accepts the close, so a failed close leaves
                    // the DSN open.
                    m_currentCFDSN = null;                    
                }
                return true;
            }
            catch (Exception excp)
            {
                Logger.Logger.IgnoreError(excp);
                
            }
        
            return false;
        }        

        protected override hosting getPsaBackupHosting(Hosting hosting)
        {
            if (hosting == null)
            {
                throw new ArgumentNullException("hosting");
            }

            // The base method builds the record; only the miva value is added on top.
            hosting psaHosting = base.getPsaBackupHosting(hosting);
            psaHosting.m_miva = hosting.miva;                
            
            return psaHosting;
        }

        protected override subdomain getPsaBackupSubdomain(SubDomain subdomain)
        {
            if (subdomain == null)
            {
                throw new ArgumentNullException("subdomain");
            }

            subdomain psaSubdomain = base.getPsaBackupSubdomain(subdomain);
            psaSubdomain.m_miva = subdomain.miva;

            return psaSubdomain;
        }
    }
}
