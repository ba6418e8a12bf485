/*
 * Declares the steps of the schema 7.5 dump engine: Start and Finish bracket the whole run, and
 * each staged Process method is called once with Beginning and once with Ending around its child
 * objects.
 */
using ForeignMigratorCore;

using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs;

namespace IISMigrTool.DumpBuilder.DumpComposer75
{
	public interface IDumpEngine75
	{
		#region Schema 7.5
		void Start( string backupFolder );
		void Finish();

		void ProcessClient( ObjectMigrationStage stage, MigrModels75.Client client );
		void ProcessDomain( ObjectMigrationStage stage, IISWebServer iisWebServer );
		void ProcessVirtualDir( IISWebVirtualDir iisWebVirtualDir );
		void ProcessHosting( ObjectMigrationStage stage, IISWebServer iisWebServer, MigrModels75.IpAddress ipAddress );
		void ProcessIpAddress( MigrModels75.IpAddress ipAddress );
		void ProcessDomainAlias( MigrModels75.DomainAlias domainAlias );
		#endregion
	}
}
