/*
 * Extends the Restore811Exp engine contract with calls that add ColdFusion data sources and their
 * parameters during a restore.
 */
using psabackup;
using ForeignMigratorCore;

namespace Restore82Exp
{
    public interface IMigrationEngine82 : Restore811Exp.IMigrationEngine811
    {
        bool AddColdfusionDSN(ObjectMigrationStage stage, cf_dsn cfDSN);
        bool AddColdfusionDSNParam(cf_dsn_param cfDSNParam);
    }
}
