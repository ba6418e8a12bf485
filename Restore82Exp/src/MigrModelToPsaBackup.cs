/*
 * Converts migration-model ColdFusion DSN and DSN parameter objects into the backup-layer cf_dsn
 * and cf_dsn_param records that the restore engine inserts.
 */
using System;
using MigrModels76;
using psabackup;
using ForeignMigratorCore;

namespace Restore82Exp
{
	public class MigrModelToPsaBackup
	{
        /// <summary>
        /// Throws on null input; only name, driver and description are copied here, and
        /// RestoreEngine fills in the domain id later.
        /// </summary>
        public static cf_dsn CFDSN(CFDSN cfDSN)
		{
            if (cfDSN == null)
            {
                throw new ArgumentNullException("cfDSN");
            }
			cf_dsn loc_dsn = new cf_dsn();
			
            // Null or empty source strings are skipped, so the target field keeps whatever value a
            // new cf_dsn starts with.
            if (cfDSN.name != null && cfDSN.name != String.Empty)
            {
                loc_dsn.m_dsn_name = cfDSN.name; 
            }
            if (cfDSN.driver != null && cfDSN.driver != String.Empty)
            {
                loc_dsn.m_driver_name = cfDSN.driver;
            }
            if (cfDSN.description != null && cfDSN.description != String.Empty) 
            { 
                loc_dsn.m_description = cfDSN.description; 
            }
            
            return loc_dsn;
		}

        public static cf_dsn_param CFDSNParam(CFDSNParam cfDSNParam)
		{
            if (cfDSNParam == null)
            {
                throw new ArgumentNullException("cfDSNParam");
            }
            cf_dsn_param loc_cfDSNparam = new cf_dsn_param();

            // Uses the same empty-string rule as CFDSN; m_cf_dsn_id is left for the engine to set
            // from the current DSN.
            if (cfDSNParam.name != null && cfDSNParam.name != String.Empty)
            {                
                loc_cfDSNparam.m_name = cfDSNParam.name;
            }
            if (cfDSNParam.value != null && cfDSNParam.value != String.Empty )
            {
                loc_cfDSNparam.m_value = cfDSNParam.value;
            }            
            return loc_cfDSNparam;
		}
	}
}
