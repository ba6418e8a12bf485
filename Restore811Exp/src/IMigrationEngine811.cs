/*
 * Declares the 8.1.1 engine contract, adding database-server selection to the 8.0 engine.
 */
using Restore76Exp;
using RestoreCommon;
using ForeignMigratorCore.ZalnotorData;
using Restore80Exp;

namespace Restore811Exp
{
	public interface IMigrationEngine811 : MigrationEngine, IMigrationEngine80
	{
		void SetDatabaseServer(ZalnotorDBServerInfo dbServerInfo);
	}
}
