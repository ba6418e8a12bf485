/*
 * Backs up the hosting content of IIS web servers into a "hosting service" folder under the given
 * backup folder. The code walks every web server that the IIS manager's web service reports and
 * filters them by the selected domain names. It skips sites that redirect or have no root path.
 * For each remaining site, one shared HostingServiceBackup is pointed at the domain, given the
 * root path as "httpdocs", and backed up. When the root has UNC credentials, a network connection
 * is opened before the content is added and cancelled after Backup.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;

using ForeignMigratorCore;

using IISMigrTool.ExceptionProcessing;
using IISMigrTool.MigrationCore.ManagerCore;
using IISMigrTool.MigrationCore.ManagerCore.WebCore;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs;

namespace IISMigrTool.HostingContentBuilder.ContentComposer75
{
	public class ContentComposer75 : IContentComposer
	{
		private const string PATH = "Path";
		private const string HTTP_REDIRECT = "HttpRedirect";
		private const string UNC_PASSWORD = "UNCPassword";
		private const string UNC_USER_NAME = "UNCUserName";

		private IISManager  m_iisManager = null;
		/// <summary>
		/// When null or empty, every web server is processed; otherwise only servers whose domain
		/// name it contains.
		/// </summary>
		private ArrayList   m_selectedDomains = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public ContentComposer75( IISManager iisManager, ArrayList selectedDomains )
		{
			m_iisManager = iisManager;
			m_selectedDomains = selectedDomains;
		}

		#region IContentComposer Members

		public Hashtable DirectoryMapping
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		public StringDictionary CustomErrorsMapping
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		public void PrepareContent(string backupFolder)
		{
            if (backupFolder == null)
            {
				throw new ArgumentNullException("path == null");
            }

			// The destination folder is created on first use and reused for every domain.
			string destinationDirectory = Path.Combine(backupFolder, "hosting service/");

			if( false == Directory.Exists(destinationDirectory) )
			{
				Directory.CreateDirectory(destinationDirectory);
			}

			// This single instance is shared across all sites, so DomainName and CreateRootDir
			// must be set per site before AddDirectory and Backup.
			HostingServiceBackup hostingServiceBackup = new HostingServiceBackup( destinationDirectory );

			IISWebService iisWebService = m_iisManager.GetWebService();
			IISWebServers iisWebServers = iisWebService.GetWebServers();
			foreach( IISWebServer iisWebServer in iisWebServers )
			{
				RemoteWinConnection _remoteWinConnection = null;

				// For example, with a selection of {"a.com"}, a server for "b.com" is skipped,
				// while an empty list keeps both.
				if( null != m_selectedDomains && 0 != m_selectedDomains.Count && m_selectedDomains.Contains( iisWebServer.GetDomainName() ) == false )
				{
					continue;
				}

				// Any non-null HttpRedirect value skips the site before its backup root is
				// created.
				if( null != iisWebServer.GetPropertyValue(HTTP_REDIRECT,0) )
				{
					continue;
				}

				hostingServiceBackup.DomainName = iisWebServer.GetDomainName();
				hostingServiceBackup.CreateRootDir();

				IISWebVirtualDir iisWebServerRoot = iisWebServer.GetRoot();

				// A missing or empty Path skips the site, even though CreateRootDir has already
				// run for it.
				object pathProperty = iisWebServerRoot.GetPropertyValue(PATH,0);
				if( null == pathProperty )
				{
					continue;
				}

				string path = pathProperty.ToString();
				if( 0 == path.Length )
				{
					continue;
				}

				#region Connect to remote network resource where web server root dir is placed

				object accountPassword = iisWebServerRoot.GetPropertyValue(UNC_PASSWORD,0);
				object accountName = iisWebServerRoot.GetPropertyValue(UNC_USER_NAME,0);
				// Both credentials must be present and non-empty before a connection is attempted.
				if( accountPassword != null && 0 != accountPassword.ToString().Length && accountName != null && 0 != accountName.ToString().Length )
				{
					string[] separators = new string[] {"\\\\", "\\"};
					// For example, "\\host\share" splits into "host" and "share";
					// "\\host\share\web" gives three parts, so no connection is opened.
					string[] pathParts = path.Split(separators, StringSplitOptions.RemoveEmptyEntries);
					if( 2 == pathParts.Length )
					{
						ConnectionParameters _connectorParams = new ConnectionParameters();
						_connectorParams.m_HostName = pathParts[0];
						_connectorParams.m_AdminPassword = accountPassword.ToString();
						_connectorParams.m_AdminLogin = accountName.ToString();

						_remoteWinConnection = new RemoteWinConnection();
						_remoteWinConnection.ConnectToNetworkResource( _connectorParams, pathParts[1] );
					}
				}
				#endregion

				hostingServiceBackup.AddDirectory( path, "httpdocs" );

				foreach( IISWebVirtualDir iisWebVirtualDir in iisWebServer.GetWebVirtualDirs() )
				{
					// The root was already added as "httpdocs" above, so it is excluded here by
					// reference comparison.
					if( iisWebVirtualDir == iisWebServerRoot )
					{
						continue;
					}

					PrepareWebVirtualDirContent( iisWebVirtualDir, hostingServiceBackup );
				}

				hostingServiceBackup.Backup();

				// The network connection is released once Backup has read the content.
				if( null != _remoteWinConnection )
				{
					_remoteWinConnection.CancelNetworkConnection();
				}
			}
		}

		public string MappingFileName
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		#endregion

		private void PrepareWebVirtualDirContent( IISWebVirtualDir iisWebVirtualDir, HostingServiceBackup hostingServiceBackup )
		{
		}
	}
}
