/*
 * Wires up the 8.1.1 restore. The manager keeps its base workflow but supplies this version's
 * engine and structure, and the structure receives the engine it later casts to
 * IMigrationEngine811.
 */
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;

using Restore76Exp;
using RestoreCommon;

namespace Restore811Exp
{
	public class RestoreManager: Restore76Exp.RestoreManager, IMigratorRestore
	{
		public RestoreManager()
			: base()
		{
		}

		override protected Restore76Exp.RestoreStructure getRestoreStructure( MigrationEngine migrationEngine,
			string clientLogin, IDatabaseMappingManager databaseMappingManager )
		{
			return new RestoreStructure( clientLogin, m_backupDirectory, migrationEngine, databaseMappingManager );
		}

		override protected InplaceRestoreEngine getMigrationEngine( bool forInplace )
		{
			return new RestoreEngine( forInplace );
		}
	}
}
