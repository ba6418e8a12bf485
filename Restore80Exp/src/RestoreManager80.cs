/*
 * Restore manager that plugs this module's RestoreStructure and RestoreEngine into the base
 * restore flow by overriding its two factory methods.
 */
using ForeignMigratorCore;

namespace Restore80Exp
{
    /// <summary>
    /// Restore manager for Zalnotor 8.0.
    /// </summary>
    public class RestoreManager80 : Restore76Exp.RestoreManager, IMigratorRestore
    {
        public RestoreManager80()
        {}

        protected override Restore76Exp.RestoreStructure getRestoreStructure(Restore76Exp.MigrationEngine migrationEngine, string clientLogin, RestoreCommon.IDatabaseMappingManager databaseMappingManager)
        {
            return new RestoreStructure(clientLogin, m_backupDirectory, migrationEngine, databaseMappingManager);
        }

        /// <summary>
        /// The forInplace flag is passed through unchanged.
        /// </summary>
        protected override Restore76Exp.InplaceRestoreEngine getMigrationEngine(bool forInplace)
        {
            return new RestoreEngine(forInplace);
        }
    }
}
