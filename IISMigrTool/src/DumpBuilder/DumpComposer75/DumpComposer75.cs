/*
 * Builds the schema 7.5 object dump of the IIS web servers by driving a CIISDumpEngine75 through
 * its required call order. The order is Start, then the Beginning of one client named IISDomains,
 * then for each selected server its domain Beginning, every virtual directory and its domain
 * Ending, and finally the client Ending and Finish. Servers are filtered against the domain names
 * given to the constructor.
 */
using System;
using System.Collections;

using ForeignMigratorCore;

using IISMigrTool.ConfigHandling;
using IISMigrTool.DataHandling;
using IISMigrTool.ExceptionProcessing;
using IISMigrTool.FileHandling;
using IISMigrTool.HostingContentBuilder;
using IISMigrTool.HostingContentBuilder.ContentComposer75;
using IISMigrTool.MigrationCore.BaseCore;
using IISMigrTool.MigrationCore.ManagerCore;
using IISMigrTool.MigrationCore.ManagerCore.WebCore;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers;
using System.Collections.Specialized;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs;

namespace IISMigrTool.DumpBuilder.DumpComposer75
{
	public class DumpComposer75 : IDumpComposer
	{
		private const string IISDOMAINS = "IISDomains";

		private IISManager  m_iisManager = null;
		private ArrayList   m_selectedDomains = null;

		public DumpComposer75( IISManager iisManager, ArrayList selectedDomains )
		{
			m_iisManager = iisManager;
			m_selectedDomains = selectedDomains;
		}

		#region IDumpComposer Members

        public void PrepareDump(string backupFolder, Hashtable directoryMapping, StringDictionary customErrorsMapping)
		{
            if (backupFolder == null)
            {
				throw new ArgumentNullException("backupFolder == null");
            }

			// A fresh engine is created for every dump.
			IDumpEngine75 dumpEngine = new CIISDumpEngine75();
			dumpEngine.Start( backupFolder );

			MigrModels75.Client client = new MigrModels75.Client();
			client.pname = IISDOMAINS;
			client.login = IISDOMAINS;
			dumpEngine.ProcessClient( ObjectMigrationStage.ObjectMigrationStageBeginning, client );

			IISWebService iisWebService = m_iisManager.GetWebService();
			IISWebServers iisWebServers = iisWebService.GetWebServers();
			foreach( IISWebServer iisWebServer in iisWebServers )
			{
				// A null or empty selection means every server is dumped; otherwise a server is
				// skipped unless its domain name is in the list.
				if( null != m_selectedDomains && 0 != m_selectedDomains.Count && m_selectedDomains.Contains( iisWebServer.GetDomainName() ) == false )
				{
					continue;
				}

				dumpEngine.ProcessDomain( ObjectMigrationStage.ObjectMigrationStageBeginning, iisWebServer );
				// Virtual directories are passed between the domain's Beginning and Ending, while
				// the engine's hosting for that domain is open.
				IISWebVirtualDirs iisWebVirtualDirs = iisWebServer.GetWebVirtualDirs();
				foreach( IISWebVirtualDir iisWebVirtualDir in iisWebVirtualDirs )
				{
					dumpEngine.ProcessVirtualDir( iisWebVirtualDir );
				}
				dumpEngine.ProcessDomain( ObjectMigrationStage.ObjectMigrationStageEnding, iisWebServer );
			}

			dumpEngine.ProcessClient( ObjectMigrationStage.ObjectMigrationStageEnding, client );
			dumpEngine.Finish();
		}

		#endregion
	}
}
