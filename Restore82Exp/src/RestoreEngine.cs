/*
 * Extends the Restore811Exp restore engine to insert ColdFusion DSNs and their parameters under
 * the domain being restored, and to run the CFMng utility for committed domains.
 * onEngineInitialized records whether ColdFusion is installed, and every add call and the CFMng
 * step are skipped with a warning when it is not. AddColdfusionDSN with Included inserts a DSN and
 * makes it current, AddColdfusionDSNParam attaches parameters to that current DSN, and
 * AddColdfusionDSN with Excluded clears it, so calls must come in that order. Apart from null
 * arguments, which throw, failures are logged and returned as false.
 */
using System;
using System.Collections;
using ForeignMigratorCore;
using Logger = ForeignMigratorCore.Logger;
using Restore76Exp;
using psabackup;
using MigrModels76;
using RestoreCommon;
using psaobsolete;

namespace Restore82Exp
{
    public class RestoreEngine : Restore811Exp.RestoreEngine, IMigrationEngine82
    {
        /// <summary>
        /// Descriptor of the DSN that parameters attach to; set by the Included stage and cleared
        /// by the Excluded stage.
        /// </summary>
        private ObjectDesc m_currentCFDSN;
        /// <summary>
        /// Cached from the environment in onEngineInitialized; it is false until then, so adds made
        /// before initialization are skipped.
        /// </summary>
        private bool m_isColdFusionInstalled;

        public RestoreEngine(bool forInplace) : base(forInplace)
        {                   
        }       		       		

        public bool AddColdfusionDSN(ObjectMigrationStage stage, cf_dsn cfDSN)
        {
            if (cfDSN == null)
            {
                throw new ArgumentNullException("cfDSN");
            }

            // A DSN can only be placed under a domain, so nothing is inserted while no domain is
            // current.
            if(m_currentDomain == null)
            {
                Logger.Logger.Warning("RestoreEngine.AddColdfusionDSN failed because m_currentDomain is null");
                return false;
            }

            // The warning names the domain and the DSN, and goes to both the regular and the admin
            // log.
            if (!m_isColdFusionInstalled)
            {
                string warnText = RL.GetString(
                                            "WRG_CF_NOT_INSTALLED_SKIP_CF_DSN"
                                            , ((domain)m_currentDomain.m_obj).m_displayName
                                            , cfDSN.m_dsn_name);

                Logger.Logger.Warning(warnText);
                Logger.Logger.Admin(warnText);
                return false;
            }

            try
            {
                ObjectMigrationStage migrStage = stage;
                switch(migrStage)
                {
                    case ObjectMigrationStage.Included:
                        domain dom = (domain)m_currentDomain.m_obj;
                        // The DSN takes the domain's id before insert, so the inserted record
                        // belongs to that domain.
                        cfDSN.m_domain_id = dom.m_id;
                        ObjectDesc descCFDSN = createObjectDesc(cfDSN);
                        if(!insert(descCFDSN))                     
                        {
                            return false;
                        }
                        
                        // Links parent and child both ways in the descriptor tree and makes this
                        // DSN current for the parameter calls that follow.
                        m_currentDomain.m_childs.Add(descCFDSN);
                        descCFDSN.m_parents.Add(m_currentDomain);
                        m_currentCFDSN = descCFDSN;
                        return true;                        
                        
                    // Closing a DSN only clears the current pointer; the cfDSN argument is not
                    // used in this branch.
                    case ObjectMigrationStage.Excluded:
                        if (m_currentCFDSN == null)
                        {
                            Logger.Logger.Warning("RestoreEngine.AddColdfusionDSN failed because m_currentCFDSN is null");
                            return false;
                        }
                        m_currentCFDSN = null;
                        return true;
                    
                    // Any other stage value is rejected without changing state.
                    default:
                        return false;
                }
            }
            catch (Exception excp) 
            {
                // Exceptions from the cast or insert are logged as ignored, and control falls
                // through to return false.
                Logger.Logger.IgnoreError(excp);                
            }           
            
            return false;
        }

        public bool AddColdfusionDSNParam(cf_dsn_param cfDSNParam)
        {
            if (cfDSNParam == null)
            {
                throw new ArgumentNullException("cfDSNParam");
            }

            if (!m_isColdFusionInstalled)
            {
                Logger.Logger.Warning("RestoreEngine.AddColdfusionDSNParam failed because ColdFusion is not installed");
                return false;
            }

            if (m_currentCFDSN == null)
            {
                Logger.Logger.Warning("RestoreEngine.AddColdfusionDSNParam failed because m_currentCFDSN is null");
                return false;
            }

            try
            {
                // The parameter is linked to the current DSN by the id held in that DSN's object.
                cfDSNParam.m_cf_dsn_id = ((cf_dsn)m_currentCFDSN.m_obj).m_id;
                ObjectDesc descCFDSNParam = createObjectDesc(cfDSNParam);
                if (!insert(descCFDSNParam))
                {
                    Logger.Logger.Warning("RestoreEngine.AddColdfusionDSNParam failed because insert has returned false");
                    return false;
                }

                m_currentCFDSN.m_childs.Add(descCFDSNParam);
                descCFDSNParam.m_parents.Add(m_currentCFDSN);
                
                return true;
            }
            catch (System.Exception exc)
            {
                Logger.Logger.IgnoreError(exc);
                
            }

            return false;
        }

        /// <summary>
        /// Sets up the shared ZalnotorUtilsMonitor with this engine's in-place mode and caches
        /// whether ColdFusion is installed.
        /// </summary>
        protected override void onEngineInitialized()
        {
            ZalnotorUtilsMonitor.Instance.Init(new ZalnotorUtilsExecutor(m_inplaceMode));
            m_isColdFusionInstalled = m_env.ComponentInstalled(Constants.ColdFusionComponentName);
        }

        protected override void invokeZalnotorUtilities(string commitedDomainsFileName, string commitedDomainsWithHostingFileName)
        {
            base.invokeZalnotorUtilities(commitedDomainsFileName, commitedDomainsWithHostingFileName);            
            // CFMng runs after the base utilities, for the domains committed in this transaction.
            invokeCFMng();            
        }

        private void invokeCFMng()
        {
            try
            {
                if (!m_isColdFusionInstalled)
                {
                    Logger.Logger.Warning("ColdFusion is not installed on the Zalnotor server so CFMng.exe invocation will be skipped");
                    return;                    
                }

                // The inner catch registers the error as well as ignoring it, so a failed
                // registration shows in the report; the outer catch also covers getDomainIds and
                // its query.
                string[] domainIds = getDomainIds(m_transactionHelper.CommitedDomains);
                
                try
                {
                    ZalnotorUtilsMonitor.Instance.RegisterCFMng(domainIds);
                }
                catch (System.Exception e)
                {                    
                    Logger.Logger.RegisterError(e);
                    Logger.Logger.IgnoreError(e);
                }
                
            }
            catch (System.Exception e)
            {
                Logger.Logger.IgnoreError(e);
            }
        }

        private string[] getDomainIds(IList domainName)
        {
            if (domainName == null)
            {
                throw new ArgumentNullException("domainName");
            }
            
            // Copies the names into a string array; a non-string element makes this copy throw.
            string[] cfDomainNames = (string[])new ArrayList(domainName).ToArray(typeof(string));
            for (int i = 0; i < cfDomainNames.Length; i++)
            {
                if (cfDomainNames[i] != null)
                {
                    // Backslashes are doubled before quotes are escaped, so the backslash added
                    // for a quote is not doubled again; e.g. O'Neil\x becomes O\'Neil\\x.
                    cfDomainNames[i] = cfDomainNames[i].Replace("\\", "\\\\").Replace("'", "\\'");
                }
            }
            // Joining with quote-comma-quote inside the outer quotes gives e.g. IN ('a.com',
            // 'b.org'); a null name becomes '' and an empty list gives IN ('').
            string cfDomainNamesStr = string.Join("', '", cfDomainNames);
            string sql = string.Format("SELECT `id` FROM `domains` WHERE `name` IN ('{0}')", cfDomainNamesStr);

            using(PSAMySQLRecordSet rs = m_env.db.query(sql))
            {
                ArrayList questionParams = new ArrayList();

                while(rs.next())                
                {    
                    questionParams.Add(rs[0]);
                }

                // Returns the ids in result order; when no names match, the array is empty.
                return (string[])questionParams.ToArray(typeof(string));
            }
        }
    }
}
