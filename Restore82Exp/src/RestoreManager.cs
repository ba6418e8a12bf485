/*
 * Makes the Restore811Exp restore manager build this module's RestoreStructure and RestoreEngine,
 * so restores get ColdFusion DSN handling.
 */
using Restore76Exp;
using RestoreCommon;
using ForeignMigratorCore;

namespace Restore82Exp
{
	public class RestoreManager : Restore811Exp.RestoreManager, ForeignMigratorCore.IMigratorRestore
    {
        protected override Restore76Exp.RestoreStructure getRestoreStructure(MigrationEngine migrationEngine, string clientLogin, IDatabaseMappingManager databaseMappingManager)
		{
			return new RestoreStructure(clientLogin, m_backupDirectory, migrationEngine, databaseMappingManager);
		}
		
		protected override InplaceRestoreEngine getMigrationEngine(bool forInplace)
		{
			return new RestoreEngine(forInplace);
		}

        /// <summary>
        /// Exposes the protected factory to outside callers; each call creates a new engine.
        /// </summary>
        public InplaceRestoreEngine GetMigrationEngine(bool forInplace)
        {
            return getMigrationEngine(forInplace);
        }
    }
}
