/*
 * Serializes IIS web servers into an XML object dump for schema 7.5 and then packs it. Start opens
 * a SerialXmlTextFormatter over an in-memory stream. The Process methods must then be called in
 * nested Beginning/Ending pairs: the client around its domains, and each domain around its hosting
 * and virtual directories. Finish writes the buffer to objects/structure.xml and packs it. The
 * open client, domain and hosting are kept in fields so each inner call can check that its parent
 * is open. Every Process method logs exceptions through ExceptionHandler instead of throwing, and
 * the client, domain and hosting methods clear their own field when they fail.
 */
using System;
using System.IO;
using System.Collections;

using ForeignMigratorCore;

using IISMigrTool.HostingContentBuilder;
using IISMigrTool.HostingContentBuilder.ContentComposer75;
using IISMigrTool.ExceptionProcessing;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs;

namespace IISMigrTool.DumpBuilder.DumpComposer75
{
	public class CIISDumpEngine75 : IDumpEngine75
	{
		/// <summary>
		/// Metabase property; any non-null value at index 0 marks the server as a redirect.
		/// </summary>
		private const string HTTP_REDIRECT = "HttpRedirect";
		/// <summary>
		/// Multi-valued property read entry by entry in GetIpFromWebServer.
		/// </summary>
		private const string SERVER_BINDINGS = "ServerBindings";

		private SerialXmlTextFormatter   m_serialFormatter   = null;
		private MemoryStream             m_serialStream      = null;
		private MigrModels75.Client      m_client            = null;
		private MigrModels75.Domain      m_domain            = null;
		private string                   m_destinationDirectory = null;
		private MigrModels75.Hosting     m_hosting           = null;

		/// <summary>Constructor</summary>
		public CIISDumpEngine75()
		{
		}
		public void Start(string backupFolder)
		{
			if( null == backupFolder )
			{
				throw new ArgumentNullException("backupFolder == null");
			}

			// All dump output goes under this subfolder, and Finish writes structure.xml into it,
			// so Start has to run first.
			m_destinationDirectory = Path.Combine(backupFolder, "objects/");

			if( false == Directory.Exists( m_destinationDirectory ) )
			{
				Directory.CreateDirectory( m_destinationDirectory );
			}

			string sStructureSchemaNamespace = "MigrModels75";
			string sMigrModelsAssemblyName = "MigrModels75";
			m_serialFormatter = new SerialXmlTextFormatter( null, sStructureSchemaNamespace, sMigrModelsAssemblyName );

			// The whole document is buffered in memory and only reaches disk in Finish.
			m_serialStream = new MemoryStream();
			m_serialFormatter.BeginWrite( m_serialStream );
		}
		public void Finish()
		{
			if( null == m_serialFormatter )
			{
				throw new InvalidOperationException("m_serialFormatter == null");
			}
			if( null == m_serialStream )
			{
				throw new InvalidOperationException("m_serialStream == null");
			}

			// EndWrite runs before the buffer is copied, so whatever it emits is included in the
			// file.
			m_serialFormatter.EndWrite();

			string sSerialFilePath = Path.Combine( m_destinationDirectory, "structure.xml" );

			// Both modes leave an empty file before the write, so an older structure.xml is fully
			// replaced.
			FileMode fileMode = (File.Exists(sSerialFilePath))?FileMode.Truncate:FileMode.Create;
			FileStream fs = new FileStream( sSerialFilePath, fileMode, FileAccess.Write );
			fs.Write( m_serialStream.ToArray(), 0, (int)m_serialStream.Length );
			fs.Close();

			// With both fields cleared, a second Finish throws InvalidOperationException instead
			// of writing again; Pack then works on the file on disk.
			m_serialStream = null;
			m_serialFormatter = null;
			MigrModels75.MigrModel75.Pack( sSerialFilePath );
		}
		public void ProcessClient(ObjectMigrationStage stage, MigrModels75.Client client)
		{
			try
			{
				if( null == client )
				{
					throw new ArgumentNullException("client == null");
				}

				switch( stage )
				{
					case ObjectMigrationStage.ObjectMigrationStageBeginning:
					{
						// ProcessDomain requires this field, and it stays set until the Ending
						// stage.
						m_client = client;	
						m_serialFormatter.BeginWriteObject( m_client );
						break;
					}
					case ObjectMigrationStage.ObjectMigrationStageEnding:
					{
						m_serialFormatter.EndWriteObject( m_client );
						m_client = null;
						break;
					}
				}
			}
			catch( Exception exception )
			{
				// Clearing the client on failure makes the domain calls that follow log
				// InvalidOperationException rather than write into a half-built object.
				m_client = null;
				ExceptionHandler.Process( HandlingType.Logging, exception );
			}
		}
		public void ProcessDomain(ObjectMigrationStage stage, IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers.IISWebServer iisWebServer)
		{
			try
			{
				if( null == m_client )
				{
					throw new InvalidOperationException("m_client == null");
				}
				if( null == iisWebServer )
				{
					throw new ArgumentNullException("iisWebServer == null");
				}

				switch( stage )
				{
					case ObjectMigrationStage.ObjectMigrationStageBeginning:
					{
						m_domain = new MigrModels75.Domain();
						m_domain.dom_name = iisWebServer.GetDomainName();
						m_domain.displayName = iisWebServer.GetDomainName();

						ArrayList arrIPList = GetIpFromWebServer( iisWebServer );

						// The redirect check wins over bindings: a redirected server becomes
						// std_fwd even if it has IPs, and a server with neither keeps the default
						// htype and gets no hosting.
						if( null != iisWebServer.GetPropertyValue(HTTP_REDIRECT,0) )
						{
							m_domain.htype = "std_fwd";
						}
						else if( 0 != arrIPList.Count )
						{
							m_domain.htype = "vrt_hst";
						}

						m_serialFormatter.BeginWriteObject( m_domain );

						// The hosting is opened inside the domain object using only the first
						// collected IP, so virtual directories written next land inside the
						// hosting.
						if( "vrt_hst" == m_domain.htype )
						{
							MigrModels75.IpAddress ipAddress = new MigrModels75.IpAddress();
							ipAddress.ip_address = arrIPList[0].ToString();
							ProcessHosting( stage, iisWebServer, ipAddress );
						}

						break;
					}
					case ObjectMigrationStage.ObjectMigrationStageEnding:
					{
						// The hosting is ended before the domain object, mirroring the order of
						// the Beginning stage.
						if( "vrt_hst" == m_domain.htype )
						{
							ProcessHosting( stage, iisWebServer, null );
						}
						m_serialFormatter.EndWriteObject( m_domain );
						m_domain = null;
						break;
					}
				}
			}
			catch( Exception exception )
			{
				m_domain = null;
				ExceptionHandler.Process( HandlingType.Logging, exception );
			}
		}
		public void ProcessVirtualDir(IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs.IISWebVirtualDir iisWebVirtualDir)
		{
			try
			{
				// Virtual directories are only written while a hosting is open, that is, for
				// vrt_hst domains; for any other domain this throws, and the directory is logged
				// and skipped.
				if( null == m_hosting )
				{
					throw new InvalidOperationException("m_hosting == null");
				}
				if( null == iisWebVirtualDir )
				{
					throw new ArgumentNullException("iisWebVirtualDir == null");
				}

				MigrModels75.VirtualDirectory vDir = new MigrModels75.VirtualDirectory();
				vDir.name = iisWebVirtualDir.Name;
				vDir.path = iisWebVirtualDir.Path;

				m_serialFormatter.WriteObject( vDir );
			}
			catch( Exception exception )
			{
				ExceptionHandler.Process( HandlingType.Logging, exception );
			}
		}
		public void ProcessHosting(ObjectMigrationStage stage, IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers.IISWebServer iisWebServer, MigrModels75.IpAddress ipAddress)
		{
			try
			{
				if( null == m_domain )
				{
					throw new InvalidOperationException("m_domain == null");
				}
				if( null == iisWebServer )
				{
					throw new ArgumentNullException("iisWebServer == null");
				}

				// Redirected servers get no hosting in either stage, matching the htype choice in
				// ProcessDomain.
				if( null != iisWebServer.GetPropertyValue(HTTP_REDIRECT,0) )
				{
					return;
				}

				switch( stage )
				{
					case ObjectMigrationStage.ObjectMigrationStageBeginning:
					{
						if( null == ipAddress )
						{
							throw new ArgumentNullException("ipAddress == null");
						}

						m_hosting = new MigrModels75.Hosting();
						m_serialFormatter.BeginWriteObject( m_hosting );

						MigrModels75.SysUser sysUser = new MigrModels75.SysUser();
						// The system user's login is the domain name, and the same login is reused
						// as fp_adm below.
						sysUser.login =  iisWebServer.GetDomainName();

						MigrModels75.Account acnt = new MigrModels75.Account();

						// The account password is read from a separate SysUser instance after its
						// MaxLoginLen is set to 14.
						SysUser p = new SysUser();
						p.MaxLoginLen = 14;
						acnt.password = p.Password;

						m_hosting.sys_usr = sysUser;
						m_hosting.acnt = acnt;
						m_hosting.ip_addr = ipAddress;
						m_hosting.fp_adm = sysUser.login;

						// These are written after BeginWriteObject(m_hosting), so they appear
						// inside the hosting object.
						m_serialFormatter.WriteObject( sysUser );
						m_serialFormatter.WriteObject( acnt );
						ProcessIpAddress( ipAddress );

						break;
					}
					case ObjectMigrationStage.ObjectMigrationStageEnding:
					{
						// The hosting is attached to the domain only at the Ending stage, after
						// all its children have been written.
						m_domain.dom_hosting = m_hosting;
						m_serialFormatter.EndWriteObject( m_hosting );
						m_hosting = null;
						break;
					}
				}
			}
			catch( Exception exception )
			{
				m_hosting = null;
				ExceptionHandler.Process( HandlingType.Logging | HandlingType.OutsideScope, exception );
			}
		}
		public void ProcessIpAddress(MigrModels75.IpAddress ipAddress)
		{
			try
			{
				if( null == ipAddress )
				{
					throw new ArgumentNullException("ipAddress == null");
				}

				m_serialFormatter.WriteObject( ipAddress );
			}
			catch( Exception exception )
			{
				ExceptionHandler.Process( HandlingType.Logging, exception );
			}
		}

		public void ProcessDomainAlias(MigrModels75.DomainAlias domainAlias)
		{
			try
			{
				throw new NotImplementedException();
			}
			catch( Exception exception )
			{
				ExceptionHandler.Process( HandlingType.Logging, exception );
			}
		}

		/// <summary>
		/// Collects the IP part of each ServerBindings entry, in order, keeping duplicates; entries
		/// have the form IP:port:host, so a binding such as IP:80:host contributes its IP.
		/// </summary>
		private ArrayList GetIpFromWebServer( IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers.IISWebServer iisWebServer )
		{
			ArrayList arrReturnIpAddress = new ArrayList();

			int nPropertyValueCollectionCount = iisWebServer.GetPropertyValueCollectionCount(SERVER_BINDINGS);
			for( int index = 0; index < nPropertyValueCollectionCount; index++ )
			{
				string sBinding = iisWebServer.GetPropertyValue(SERVER_BINDINGS,index).ToString();
				string[] sBindingParts = sBinding.Split(":".ToCharArray());
				// A binding such as :80:host has an empty first part, so it adds nothing.
				if( 0 != sBindingParts[0].Length )
				{
					arrReturnIpAddress.Add(sBindingParts[0]);
				}
			}

			return arrReturnIpAddress;
		}
	}
}
