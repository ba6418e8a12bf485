/*
 * Drives a migration agent on a remote Unix host through an IUnixConnection: it runs Perl scripts
 * inside a per-session folder there, pulls back their output and status files, and parses the
 * quick-info XML they produce. Initialize calls GetQuickInfoXml, which fetches and transforms the
 * quick info and then rebuilds four lookup tables: shared IP references, exclusive IP references,
 * client IP pools and domain IPs. GetIPAddressesXml and PrepareDump both read those tables, so
 * Initialize or GetQuickInfoXml must run before them. PrepareDump runs a dump script for
 * everything or for a selection, then the objects, hosting, databases and archives scripts in that
 * order, and stops at the first step whose status file does not start with "success". Status moves
 * from idle to ready in Initialize, then to preparing and done in PrepareDump.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;
using UnixConnection;
using realdev.net.idna;

namespace CrossSysAgentSup
{
	public class UnixAgent : IAgent
	{
		private readonly IUnixMigratorPlatform m_platform;
		private readonly IUnixConnection m_unixConnection;
		/// <summary>
		/// Its string form names the per-session folder under the platform's AgentTargetFolder that
		/// GetAgentPath builds every remote path from.
		/// </summary>
		private Guid m_sessionKey;
		private AgentStatus m_status = AgentStatus.idle;
		private MigrationParameters m_migrParams;
		/// <summary>
		/// Transformed quick info; every table-filling method and getQuickInfoWithoutIP parse this
		/// string, not the native one.
		/// </summary>
		private string m_quickInfo = null;
		/// <summary>
		/// Raw quick-info text downloaded from the remote host, before the optional quickinfo.xsl
		/// transform.
		/// </summary>
		private string m_nativeQuickInfo = null;
		
		/// <summary>
		/// Maps an ip element's id to the text of its old child, for ip elements found after a
		/// shared tag.
		/// </summary>
		private Hashtable m_ipRefTableShared = null;
		/// <summary>
		/// Same as the shared table, but for ip elements found after an exclusive tag.
		/// </summary>
		private Hashtable m_ipRefTableExclusive = null;
		/// <summary>
		/// Maps a client name to an ArrayList of the ip_ref values of client_ip elements inside
		/// that client's ip_pool.
		/// </summary>
		private Hashtable m_clientIPPoolTable = null;
		/// <summary>
		/// Maps a domain name to the ip_ref of the first domain_ip element that follows it.
		/// </summary>
		private Hashtable m_domainIPTable = null;
		
		public UnixAgent(Guid sessionKey,
						IUnixConnection unixConnection,
						IUnixMigratorPlatform platform)
		{
			// Both dependencies are required; the tables are created empty here so that each fill
			// method only has to Clear them.
			if( platform == null )
			throw new ArgumentNullException("platform");
			if( unixConnection == null)
			throw new ArgumentNullException("unixConnection");

			m_sessionKey = sessionKey;
			m_unixConnection = unixConnection;
			m_platform = platform;

			m_ipRefTableShared = new Hashtable();
			m_ipRefTableExclusive = new Hashtable();
			m_clientIPPoolTable = new Hashtable();
			m_domainIPTable = new Hashtable();
		
		}
		
		#region IAgent Members
		// инициализация (разбор) дампа, получение описания дампа
		public DumpDescription InitializeDump(DumpDescription dumpDesc)
		{
			if( dumpDesc == null )
			throw new ArgumentNullException("dumpDesc");
			
			// Stamps a fixed format ID and version 1.0 onto the caller's object and returns that
			// same instance.
			dumpDesc.m_FormatID      = "{7ADEA586-78CA-48c0-BC7E-74C6AEF7EBAE}";
			dumpDesc.m_FormatVersion = new Version(1,0);
			
			Logger.Debug(String.Format
			( "UnixMigratorAgent::InitializeDump. FormatID ({0}), FormatVersion ({1})"
			, dumpDesc.m_FormatID
			, dumpDesc.m_FormatVersion
			));

			return dumpDesc;
		}

		// получение версии агента
		public Version AgentVersion
		{
			get
			{
				// Reports the version of the assembly that holds the runtime type of this object.
				return this.GetType().Assembly.GetName().Version;
			}
		}

		#endregion

		#region IAgentSource Members

		// подготовка к созданию дампа
		public DumpDescription PrepareDump(DumpDescription dumpDesc, string accountsInfo)
		{
			if( dumpDesc == null )
			throw new ArgumentNullException("dumpDesc");

			m_status = AgentStatus.preparing;
		
			ArrayList selectedDomains = new ArrayList();
		
			// With no account list, the whole server is dumped and the domain list for the later
			// steps is taken from the keys of m_domainIPTable. Only domains that had a domain_ip
			// entry in the last quick info are passed on, in Hashtable order.
			if( accountsInfo == null )
			{
				Logger.Debug("UnixMigratorAgent::PrepareDump All accounts");
				runDumpAll();
				IDictionaryEnumerator domainIPTableEnumerator = m_domainIPTable.GetEnumerator() as IDictionaryEnumerator;
				while ( domainIPTableEnumerator.MoveNext() )
				{
					selectedDomains.Add( domainIPTableEnumerator.Key);
				}
			}
			else
			{
				Logger.Debug("UnixMigratorAgent::PrepareDump Selected accounts");
				ArrayList selectedClients;
				// Otherwise the account XML supplies both lists: account elements become clients
				// and domain elements become domains.
				parseClientsAndDomains(accountsInfo, out selectedClients, out selectedDomains);
				runDumpSelected(selectedClients, selectedDomains);
			}
			
			// Each of these three steps throws when its status file does not start with "success",
			// so later steps are skipped and m_status stays at preparing.
			prepareHosting(selectedDomains);
			prepareDatabases(selectedDomains);
			prepareArchives(selectedDomains);

			// The trailing slash marks the remote dump folder as a directory for the caller.
			dumpDesc.m_RemoteNativeDumpDirectory = GetAgentPath("dump") + "/";
			m_status = AgentStatus.done;

			Logger.Debug("UnixMigratorAgent::PrepareDump finished");
			return dumpDesc;
		}
		public string PlatformID {
			get {
				// m_platform must also implement IMigratorPlatform, because the result of the
				// as-cast is used without a null check.
				IMigratorPlatform basePlatform = m_platform as IMigratorPlatform;
				return basePlatform.PlatformID; }
		}
		
		public bool Initialize(MigrationParameters param)
		{
			if( param == null )
			throw new ArgumentNullException("param");
		
			Logger.Debug("UnixMigratorAgent::Initialize started");
			// The string returned by GetQuickInfoXml is discarded here; the call is made for its
			// side effects of filling m_quickInfo and the four lookup tables.
			m_migrParams = param;
		
			// при первичной инициализации получаем IQI и IQF
			GetQuickInfoXml();
			
			// Reached only when no exception escaped; a remote, XSLT or MigratorException error
			// leaves the status unchanged.
			m_status = AgentStatus.ready;
			
			Logger.Debug("UnixMigratorAgent::Initialize finished");

			return true;
		}

		public string GetQuickInfoXml()
		{
			Logger.Debug("UnixMigratorAgent::GetQuickInfoXml started");
		
			// The order matters: the native text must exist before it is transformed, and all
			// three fill methods and getQuickInfoWithoutIP read the transformed m_quickInfo.
			m_nativeQuickInfo = getQuickInfo();
			Logger.Debug( string.Format("UnixMigratorAgent::GetQuickInfoXml m_nativeQuickInfo = ({0})", m_nativeQuickInfo) );
			
			m_quickInfo = transformQuickInfo();
			Logger.Debug( string.Format("UnixMigratorAgent::GetQuickInfoXml transformed = ({0})", m_quickInfo) );
			
			fillIPRefTable();
			fillClientIPPoolTable();
			fillDomainIPTable();
			
			// The caller gets only the client subtrees; the IP data stays behind in the tables.
			string quickInfoWithoutIP = getQuickInfoWithoutIP ();
			Logger.Debug( string.Format("UnixMigratorAgent::GetQuickInfoXml quickInfoWithoutIP = ({0})", quickInfoWithoutIP) );

			Logger.Debug("UnixMigratorAgent::GetQuickInfoXml finished");
			return quickInfoWithoutIP;
		}

		public AgentStatus Status { get { return m_status; } }

		#endregion

		public string GetIPAddressesXml(string selectedAccounts)
		{
			// A null selection returns every known source IP. Otherwise only the IPs reached from
			// the selected domains, or from the clients when no domains are given, are returned.
			if (selectedAccounts == null)
			{
				Logger.Debug("UnixMigratorAgent::GetIPAddressesXml IPAddresses for All accounts");
				return buildIpMapXml();
			}
			
			Logger.Debug("UnixMigratorAgent::GetIPAddressesXml IPAddresses for Selected accounts");

			ArrayList selectedClients;
			ArrayList selectedDomains;
			parseClientsAndDomains(selectedAccounts, out selectedClients, out selectedDomains);
		
			return buildIpMapXml (selectedClients, selectedDomains);
		}
		
		#region Implementation
		// получение полного пути файла на агенте
		private string GetAgentPath(string agentFile)
		{
			// Joins the platform's target folder, the session key and the file name with
			// UnixConnection.Combine, so every remote file of one session shares one folder.
			return ( UnixConnection.UnixConnection.Combine(UnixConnection.UnixConnection.Combine(m_platform.AgentTargetFolder, m_sessionKey.ToString()), agentFile) );
		}
		
		private string makePerlTask(string unixFilePath, string args)
		{
			// Returns the script's output text unchanged.
			string scriptResult = m_unixConnection.ExecutePerlScriptRemotely(
				unixFilePath,
				args);
			return ( scriptResult );
		}
		
		private void fillClientIPPoolTable()
		{
			// The table is rebuilt from scratch on each quick-info refresh.
			m_clientIPPoolTable.Clear();
			ArrayList ipList = new ArrayList();
			
			XmlTextReader xmlReader = null;
			string accountName = null;
			try
			{
				xmlReader = new XmlTextReader(new StringReader(m_quickInfo));
				xmlReader.XmlResolver = null;
				// The flag is reset at each client, so client_ip elements seen before that
				// client's ip_pool are not collected.
				bool isIpPool = false;
				while( xmlReader.Read() )
				{
					if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToLower() == "client")
					{
						// A client's list is stored only when the next client starts, or in
						// finally for the last one. For example, a client named a with client_ip
						// ip_ref 1 and 2 inside its ip_pool, followed by a client named b, gives
						// a→[1,2] and b→[]. A client without a name attribute leaves accountName
						// null, so its refs stay in ipList and are stored under the next named
						// client.
						if (accountName != null)
						{
							// A repeated client name makes Hashtable.Add throw ArgumentException.
							m_clientIPPoolTable.Add( accountName, ipList );
							ipList = new ArrayList();
						}
						accountName = xmlReader.GetAttribute("name");
						isIpPool = false;
					}
					else if ( xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToLower() == "ip_pool" )
					{
						isIpPool = true;
					}
					else if ( xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToLower() == "client_ip" )
					{
						if (isIpPool)
						{
							string ipRef = xmlReader.GetAttribute("ip_ref");
							ipList.Add( ipRef );
						}
					}
				}
			}
			catch(Exception exc)
			{
				Logger.Error( string.Format("UnixAgentProxy::fillClientIPPoolTable Exception processed ({0})", exc.ToString()) );
			}
			finally
			{
				if (xmlReader != null)
				{
					xmlReader.Close();
				}
				// The last client is stored here, so it is recorded even when parsing stopped
				// early with a logged exception.
				if (accountName != null)
				{
					m_clientIPPoolTable.Add( accountName, ipList );
				}
			}
		}
		
		private void fillDomainIPTable()
		{
			m_domainIPTable.Clear();
			
			XmlTextReader xmlReader = null;
			
			try
			{
				// Both values are cleared after each domain_ip, so only the first domain_ip after
				// a domain element is recorded; later ones find domainName empty.
				string ipRef = String.Empty;
				string domainName = String.Empty;
				
				xmlReader = new XmlTextReader(new StringReader(m_quickInfo));
				xmlReader.XmlResolver = null;
				
				while( xmlReader.Read() )
				{
					if (    xmlReader.NodeType == XmlNodeType.Element
						&&  xmlReader.Name.ToLower() == "domain" )
					{
						domainName = xmlReader.GetAttribute("name");
					}
					else if (    xmlReader.NodeType == XmlNodeType.Element
							&&  xmlReader.Name.ToLower() == "domain_ip" )
					{
						ipRef = xmlReader.GetAttribute("ip_ref");
						
						if( !String.Empty.Equals(domainName) )
						{
							// add new domain-ip
							m_domainIPTable.Add(domainName, ipRef);
						}
						
						ipRef      = String.Empty;
						domainName = String.Empty;
					}
				}
			}
			catch(Exception exc)
			{
				Logger.Error(
					String.Format("UnixAgentProxy::fillDomainIPTable Exception processed ({0})",
					 exc.ToString()));
			}
			finally
			{
				if (xmlReader != null)
				{
					xmlReader.Close();
				}
			}
		}

		private void fillIPRefTable()
		{
			m_ipRefTableShared.Clear();
			m_ipRefTableExclusive.Clear();

			// Holds whichever of shared or exclusive was opened last; it is not cleared at end
			// tags.
			string parentTagName = string.Empty;
		
			XmlTextReader xmlReader = null;
			try
			{
				string id = string.Empty;
				xmlReader = new XmlTextReader(new StringReader(m_quickInfo));
				xmlReader.XmlResolver = null;
				while( xmlReader.Read() )
				{
					if (xmlReader.NodeType == XmlNodeType.Element)
					{
						switch( xmlReader.Name.ToLower() )
						{
							case "shared":
								parentTagName = "shared";
								break;
							case "exclusive":
								parentTagName = "exclusive";
								break;
							case "ip":
								// The id is kept until the next old element pairs it with an
								// address.
								id = xmlReader.GetAttribute("id");
								break;
							
							case "old":
								// ReadString returns the text content of old and moves the reader
								// past it. For example, a shared section holding ip id 3 with old
								// text X gives Shared["3"] = "X".
								string str = xmlReader.ReadString();
								
								if( "shared".Equals(parentTagName) )
								{
									m_ipRefTableShared.Add(id, str);
								}
								else if( "exclusive".Equals(parentTagName) )
								{
									m_ipRefTableExclusive.Add(id, str);
								}

								// Cleared so that an old element with no preceding ip does not
								// reuse the previous id.
								id = string.Empty;
								break;
						}
					}
				}
			}
			catch(Exception exc)
			{
				Logger.Error( string.Format("UnixAgentProxy::fillIPRefTable Exception processed ({0}) m_ipQuickInfo=({1})", exc.ToString(), m_quickInfo ) );
			}
			finally
			{
				if (xmlReader != null)
				{
					xmlReader.Close();
				}
			}
		}
		private string getQuickInfoWithoutIP()
		{
			// Empty quick info yields just the empty ZalnotorXdump root.
			if (m_quickInfo.Equals(string.Empty))
			{
				return "<ZalnotorXdump></ZalnotorXdump>";
			}

			string quickInfoWithoutIP = "<ZalnotorXdump>";
			
			XmlTextReader xmlReader = null;
			try
			{
				xmlReader = new XmlTextReader(new StringReader(m_quickInfo));
				xmlReader.XmlResolver = null;
				while( xmlReader.Read() )
				{
					// This is a while rather than an if because ReadOuterXml consumes the whole
					// client element and leaves the reader on the next node. When that node is a
					// sibling client, the inner loop takes it before the outer Read could step
					// past it.
					while (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToLower() == "client" )
					{
						string clientNodeStr = xmlReader.ReadOuterXml();
						quickInfoWithoutIP += clientNodeStr;
					}
				}
			}
			catch(Exception exc)
			{
				Logger.Error( string.Format("UnixAgentProxy::getQuickInfoWithoutIP Exception processed ({0})", exc.ToString()) );
			}
			finally
			{
				if (xmlReader != null)
				{
					xmlReader.Close();
				}
			}
			// The root is closed even after a logged exception, so the caller gets well-formed
			// text holding the clients read so far.
			return quickInfoWithoutIP + "</ZalnotorXdump>";
		}
		
		private string buildIpMapXml()
		{
			// Builds a map root with shared and exclusive children. Each ip child gets a source
			// holding the old address and an empty destination for the caller to fill.
			XmlDomAssistant xmlDoc = new XmlDomAssistant("map");
			XmlNode root = xmlDoc.GetRoot();
			try
			{
				XmlNode shared = xmlDoc.CreateNode("shared", root);
				// Entries follow Hashtable order, and an address stored under two ids appears
				// twice here.
				foreach(DictionaryEntry de in m_ipRefTableShared)
				{
					string sourceIPAddress = (string)de.Value;
					XmlNode ipNode = xmlDoc.CreateNode("ip", shared);
					xmlDoc.CreateNodeWithInnerText("source", ipNode, sourceIPAddress);
					xmlDoc.CreateNode("destination", ipNode);
				}
				
				XmlNode excl = xmlDoc.CreateNode("exclusive", root);
				foreach(DictionaryEntry de in m_ipRefTableExclusive)
				{
					string sourceIPAddress = (string)de.Value;
					XmlNode ipNode = xmlDoc.CreateNode("ip", excl);
					xmlDoc.CreateNodeWithInnerText("source", ipNode, sourceIPAddress);
					xmlDoc.CreateNode("destination", ipNode);
				}
			}
			catch(Exception exc)
			{
				Logger.Error( string.Format("UnixAgentProxy::buildIPMapXml() processed Exception ({0})", exc.ToString()) );
			}
			return ( xmlDoc.GetOuterXml() );
		}
		
		private string buildIpMapXml(ArrayList clients, ArrayList domains)
		{
			ArrayList sharedIPs = new ArrayList();
			ArrayList exclIPs   = new ArrayList();

			// Domains take precedence: the client list is used only when no domain was selected.
			if (domains.Count > 0)
			{
				foreach(string domain in domains)
				{
					if ( m_domainIPTable.Contains(domain) )
					{
						string ipRef = (string)m_domainIPTable[ domain ];
						// The shared table is checked first, so a ref present in both tables is
						// treated as shared only.
						if (m_ipRefTableShared.Contains(ipRef))
						{
							// Addresses are de-duplicated by value; two domains on ip_ref 5
							// produce a single source entry.
							if (!sharedIPs.Contains(m_ipRefTableShared[ ipRef ]))
							{
								sharedIPs.Add(m_ipRefTableShared[ ipRef ]);
							}
						}
						else if (m_ipRefTableExclusive.Contains(ipRef))
						{
							if (!exclIPs.Contains(m_ipRefTableExclusive[ ipRef ]))
							{
								exclIPs.Add(m_ipRefTableExclusive[ ipRef ]);
							}
						}
					}
				}
			}
			else
			{
				foreach(string client in clients)
				{
					if (m_clientIPPoolTable.Contains(client))
					{
						// Each id in the client's ip_pool is resolved against the shared table,
						// then the exclusive one.
						ArrayList tmpList = (ArrayList)m_clientIPPoolTable[ client ];
						foreach(string id in tmpList)
						{
							if (m_ipRefTableShared.Contains(id))
							{
								if (!sharedIPs.Contains(m_ipRefTableShared[ id ]))
								{
									sharedIPs.Add(m_ipRefTableShared[ id ]);
								}
							}
							else if (m_ipRefTableExclusive.Contains(id))
							{
								if (!exclIPs.Contains(m_ipRefTableExclusive[ id ]))
								{
									exclIPs.Add(m_ipRefTableExclusive[ id ]);
								}
							}
						}
					}
				}
			}
			
			XmlDomAssistant xmlDoc = new XmlDomAssistant("map");
			XmlNode root = xmlDoc.GetRoot();
			try
			{
				XmlNode shared = xmlDoc.CreateNode("shared", root);
				foreach(string sourceIPAddress in sharedIPs)
				{
					XmlNode ipNode = xmlDoc.CreateNode("ip", shared);
					xmlDoc.CreateNodeWithInnerText("source", ipNode, sourceIPAddress);
					xmlDoc.CreateNode("destination", ipNode);
				}
				
				XmlNode excl = xmlDoc.CreateNode("exclusive", root);
				foreach(string sourceIPAddress in exclIPs)
				{
					XmlNode ipNode = xmlDoc.CreateNode("ip", excl);
					xmlDoc.CreateNodeWithInnerText("source", ipNode, sourceIPAddress);
					xmlDoc.CreateNode("destination", ipNode);
				}
			}
			catch(Exception exc)
			{
				Logger.Error( string.Format("UnixAgentProxy::buildIPMapXml(ArrayList,ArrayList) Exception processed ({0})", exc.ToString()) );
			}
			return ( xmlDoc.GetOuterXml() );
		}
		
		private void parseClientsAndDomains(string selectedAccounts, out ArrayList selectedClients, out ArrayList selectedDomains)
		{
			ArrayList tmpClients = new ArrayList();
			ArrayList tmpDomains = new ArrayList();
			XmlTextReader xmlReader = null;
			try
			{
				// Both account and domain elements are collected at any depth, each by its name
				// attribute.
				xmlReader = new XmlTextReader(new StringReader(selectedAccounts));
				xmlReader.XmlResolver = null;
				while( xmlReader.Read() )
				{
					if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToLower() == "account")
					{
						tmpClients.Add ( xmlReader.GetAttribute("name") );
					}
					else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToLower() == "domain")
					{
						tmpDomains.Add ( xmlReader.GetAttribute("name") );
					}
				}
			}
			catch(Exception exc)
			{
				Logger.Error( string.Format("UnixAgentProxy::parseClientsAndDomains processed Exception ({0})", exc.ToString()) );
			}
			finally
			{
				if (xmlReader != null)
				{
					xmlReader.Close();
				}
				// The out lists are assigned in finally, so malformed XML gives partial or empty
				// lists instead of an exception.
				selectedClients = tmpClients;
				selectedDomains = tmpDomains;
			}
		}
		private string transformQuickInfo()
		{
			// Without native quick info the transformed value is null too.
			if (null == m_nativeQuickInfo)
			{
				return null;
			}
			string quickInfo = m_nativeQuickInfo;
			
			// The stylesheet is optional: without quickinfo.xsl in the platform directory, the
			// native text is used unchanged.
			string platformDir = MigratorPlatformsManager.GetPlatformDirectoryByID(PlatformID);
			
			string quickInfoXslFileName = Path.Combine(platformDir, "quickinfo.xsl");
			if (File.Exists(quickInfoXslFileName))
			{
				try
				{
					XmlTextReader quickInfoReader = new XmlTextReader( new StringReader(m_nativeQuickInfo) );
					quickInfoReader.XmlResolver = null;
					XPathDocument xpathDoc = new XPathDocument( quickInfoReader );
					XslTransform xslTrans = new XslTransform();
					
					xslTrans.Load(quickInfoXslFileName);

					MemoryStream ms = new MemoryStream();
					// UTF8Encoding(false) writes no byte-order mark, so the decoded string carries
					// none into the later XmlTextReader parses.
					StreamWriter stw = new StreamWriter(ms, new UTF8Encoding(false));
					
					xslTrans.Transform(xpathDoc, null, stw, null);
					// Flushing before ToArray makes sure all buffered output is in the stream.
					stw.Flush();
					
					quickInfo = Encoding.UTF8.GetString(ms.ToArray());
					stw.Close();
				}
				catch( Exception exc )
				{
					// The error is wrapped rather than logged, so it leaves GetQuickInfoXml and
					// makes Initialize fail.
					throw new MigratorException(
						string.Format("UnixAgentProxy::quickInfoToIPInfo error. m_nativeQuickInfo=({0}), quickInfoXslFileName=({1})",
							 m_nativeQuickInfo,
							 quickInfoXslFileName),
						exc);
				}
			}
			return quickInfo;
		}
		
	    private static void xsltTransform(string inputXMLFile, string outputXMLFile, string XSLFile)
	    {
			// Transforms one local file into another with indented output; any failure is rethrown
			// as MigratorException naming all three paths.
			if (inputXMLFile == null)
			{
				throw new ArgumentNullException("inputXMLFile");
			}
			if (outputXMLFile == null)
			{
				throw new ArgumentNullException("outputXMLFile");
			}
			if (XSLFile == null)
			{
				throw new ArgumentNullException("XSLFile");
			}
			try
			{
		        //creates source xml
		        XmlDocument xmlDoc = new XmlDocument();
		        xmlDoc.XmlResolver = null;
		        
		        //load the input xml file
		        xmlDoc.Load(inputXMLFile);

		        //Instantiate the document root Element
		        XmlElement docEle = xmlDoc.DocumentElement;

		        //Transform the document
		        //Instantiate the document navigator
		        XPathNavigator xpathNav = ((XmlNode)docEle).CreateNavigator();

		        //instantiate xslt transformer
		        XslTransform xslTran = new XslTransform();
		        
		        //Load XSLT file
		        xslTran.Load(XSLFile);

		        //Save the transformation in a file
		        XmlTextWriter xtw = new XmlTextWriter(outputXMLFile, null);
		        // The writer was created with a null encoding, which XmlTextWriter writes as
		        // UTF-8.
		        xtw.Formatting = Formatting.Indented;
		        xslTran.Transform(xpathNav, null, xtw, null);
		        xtw.Close();
			}
			catch( Exception exc )
			{
				throw new MigratorException(
					string.Format("XSLTransform error. inputXMLFile=({0}), outputXMLFile=({1}),XSLFile=({2})",
						inputXMLFile,
						outputXMLFile,
						XSLFile),
					exc);
			}
	    }
		
		private bool prepareDumpFolder()
		{
			Logger.Debug( "UnixMigratorAgent::prepareDumpFolder started" );

			// The result is judged only by the objects.status file; the log file is read just to
			// be written to the debug log.
			m_unixConnection.ExecutePerlScriptRemotely(GetAgentPath("objects.pl"),"");
			string scriptResult = m_unixConnection.ReceiveTextFromFile(GetAgentPath("objects.status"));
			Logger.Debug( string.Format("UnixMigratorAgent::PrepareDatabases objects.status.log begin text-->{0}<--end text", (m_unixConnection.ReceiveTextFromFile(GetAgentPath("objects.status.log")) ) ));

			if ( scriptResult.StartsWith ("success") )
			{
				Logger.Debug( "UnixMigratorAgent::prepareDumpFolder success" );
				return true;
			}
			else
			{
				Logger.Debug( "UnixMigratorAgent::prepareDumpFolder failed" );
				return false;
			}
		}
		private bool prepareDumpFile(ArrayList selectedClients, ArrayList selectedDomains)
		{
			Logger.Debug( "UnixMigratorAgent::prepareDumpFile started" );

			// The old dump file is removed first, so the remote file afterwards comes only from
			// this run's script.
			m_unixConnection.RemoveFile(GetAgentPath( m_platform.AgentDumpFile));
			string scriptResult = "";

			// Both lists null is how runDumpAll selects the dump-all script; any other case lets
			// the platform choose the script and its arguments from the lists.
			if (selectedClients == null && selectedDomains == null )
			{
				scriptResult =
					m_unixConnection.ExecutePerlScriptRemotely(
						GetAgentPath( m_platform.AgentDumpAllScript() ),
						m_platform.AgentDumpAllScriptArgs()
					);
			}
			else
			{
				scriptResult =
					m_unixConnection.ExecutePerlScriptRemotely(
						GetAgentPath( m_platform.AgentDumpSelectedScript(selectedClients, selectedDomains) ),
						m_platform.AgentDumpSelectedScriptArgs(selectedClients, selectedDomains)
					);
			}

			Logger.Debug( string.Format("UnixMigratorAgent::prepareDumpFile scriptResult=({0})",scriptResult) );

			Logger.Debug( "UnixMigratorAgent::prepareDumpFile failed" );
			
			return true;
		}

		private string getQuickInfo()
		{
			Logger.Debug("UnixMigratorAgent::GetQuickInfoXml started");
			// The previous quick-info file is removed first, so the download below reads only this
			// run's output.
			m_unixConnection.RemoveFile(GetAgentPath( m_platform.AgentQuickInfoFile));
			m_unixConnection.ExecutePerlScriptRemotely(
				GetAgentPath( m_platform.AgentQuickInfoScript ),
				m_platform.AgentQuickInfoScriptArgs);
		
			string iqiContent;
			// GetTempFileName creates an empty file in the system temp folder; only its generated
			// name is reused under AgentSourceFolder.
			string localTempFile = Path.Combine(m_platform.AgentSourceFolder, Path.GetFileName(Path.GetTempFileName()));
		
			m_unixConnection.ReceiveFile(GetAgentPath( m_platform.AgentQuickInfoFile), localTempFile);
		
			// When the platform names an XSLT file, the download is transformed locally before
			// reading. The intermediate file is then deleted, and a failed delete is only logged.
			if (null != m_platform.AgentXsltFile && ""!= m_platform.AgentXsltFile)
			{
				string localTempFile2 = Path.Combine(m_platform.AgentSourceFolder, Path.GetFileName(Path.GetTempFileName()));
				string xsltFilePath = Path.Combine(m_platform.AgentSourceFolder, m_platform.AgentXsltFile);
			
				xsltTransform(localTempFile, localTempFile2, xsltFilePath);

				try
				{
					File.Delete(localTempFile);
				}
				catch( Exception exc )
				{
					Logger.Debug( string.Format("UnixMigratorAgent::GetQuickInfoXml Exception processed ({0})", exc.ToString()) );
				}
			
				localTempFile = localTempFile2;
			}
			
			using (StreamReader sr = new StreamReader( localTempFile ))
			{
				iqiContent = sr.ReadToEnd();
			}
			
			try
			{
				File.Delete(localTempFile);
			}
			catch( Exception exc )
			{
				Logger.Debug( string.Format("UnixMigratorAgent::GetQuickInfoXml Exception processed ({0})", exc.ToString()) );
			}
		
			// удаляем слово DTD которое не нужно для определения quick info
			iqiContent = iqiContent.Replace("&lt;!DOCTYPE zalnotor7dump SYSTEM 'Zalnotor70.dtd'&gt;" , "");
			
			Logger.Debug("UnixMigratorAgent::GetQuickInfoXml finished");
			return iqiContent;
		}
		private void runDumpSelected (ArrayList selectedClients, ArrayList selectedDomains)
		{
			// Both lists are required here, unlike runDumpAll, which passes null on purpose.
			if ( selectedClients == null )
			{
				throw new ArgumentNullException("selectedClient");
			}
			if ( selectedDomains == null )
			{
				throw new ArgumentNullException("selectedDomains");
			}

			Logger.Debug( "UnixMigratorAgent::RunDumpSelected start creating dump file" );

			// (1) Create dump
			if( !prepareDumpFile(selectedClients, selectedDomains) )
			{
				Logger.Debug( "UnixMigratorAgent::RunDumpSelected dump file not prepared" );
				throw new Exception("Dump file not prepared");
			}

			Logger.Debug( "UnixMigratorAgent::RunDumpSelected dump file created" );

			// (2) Create dump folder
			Logger.Debug( "UnixMigratorAgent::RunDumpSelected start creating dump directory" );

			// The folder step runs only after the dump file step has returned true; either failure
			// throws and stops PrepareDump.
			if( !prepareDumpFolder() )
			{
				Logger.Debug( "UnixMigratorAgent::RunDumpSelected dump folder not prepared" );
				throw new Exception("Dump folder not prepared");
			}

			Logger.Debug( "UnixMigratorAgent::RunDumpSelected dump directory created" );
		}
		private void runDumpAll()
		{
			// (1) Create dump

			Logger.Debug( "UnixMigratorAgent::RunDumpAll start creating dump file" );

			// Passing null for both lists selects the dump-all branch of prepareDumpFile.
			if( !prepareDumpFile(null, null) )
			{
				Logger.Debug( "UnixMigratorAgent::RunDumpAll dump file not prepared" );
				throw new Exception("Dump file not prepared");
			}

			Logger.Debug( "UnixMigratorAgent::RunDumpAll dump file created" );

			// (2) Create dump folder

			Logger.Debug( "UnixMigratorAgent::RunDumpAll start creating dump directory" );

			if( !prepareDumpFolder() )
			{
				Logger.Debug( "UnixMigratorAgent::RunDumpAll dump folder not prepared" );
				throw new Exception("Dump folder not prepared");
			}

			Logger.Debug( "UnixMigratorAgent::RunDumpAll dump directory created" );
		}

		private void prepareHosting(ArrayList domainsForHosting)
		{
			if( domainsForHosting == null )
			throw new ArgumentNullException("domainsForHosting");

			Logger.Debug( "UnixMigratorAgent::PrepareHosting started" );

			// Writes one angle-bracketed name per line, each passed through DnsIDNA.toASCII;
			// domains d1 and d2 give "<d1>\n<d2>\n". An empty list sends empty text.
			string domainsList = "";
			
			foreach(string d in domainsForHosting)
			{
				domainsList += "<" + DnsIDNA.toASCII(d) + ">\n";
			}
			
			m_unixConnection.SendTextToFile(domainsList, GetAgentPath("hosting.domains"), false);
			
			m_unixConnection.ExecutePerlScriptRemotely(GetAgentPath("hosting.pl"),"");
		
			{
				string scriptResult = m_unixConnection.ReceiveTextFromFile(GetAgentPath("hosting.status"));
				Logger.Debug( string.Format("UnixMigratorAgent::PrepareHosting hosting.status.log begin text-->{0}<--end text", (m_unixConnection.ReceiveTextFromFile(GetAgentPath("hosting.status.log")) ) ));
				// A status not starting with "success" throws, which stops PrepareDump before the
				// databases step.
				if ( !scriptResult.StartsWith ("success") )
				{
					Logger.Debug( "UnixMigratorAgent::PrepareHosting failed" );
					throw new Exception("UnixMigratorAgent::PrepareHosting failed");
				}

				Logger.Debug( "UnixMigratorAgent::PrepareHosting success" );
			}
		}
		
		public void prepareDatabases(ArrayList domainsForDatabases)
		{
			if( domainsForDatabases == null )
			throw new ArgumentNullException("domainsForDatabases");
			
			Logger.Debug( "UnixMigratorAgent::PrepareDatabases started" );
			
			// databases.pl gets no arguments, and the outcome is read back from databases.status.
			m_unixConnection.ExecutePerlScriptRemotely(GetAgentPath("databases.pl"),"");
			string scriptResult = m_unixConnection.ReceiveTextFromFile(GetAgentPath("databases.status"));
			Logger.Debug( string.Format("UnixMigratorAgent::PrepareDatabases databases.status.log begin text-->{0}<--end text", (m_unixConnection.ReceiveTextFromFile(GetAgentPath("databases.status.log")) ) ));
			// The log text has already been written to the debug log by this point, so it is kept
			// for both success and failure.
			if ( !scriptResult.StartsWith ("success") )
			{
				Logger.Debug( "UnixMigratorAgent::PrepareDatabases failed" );

				throw new Exception("UnixMigratorAgent::PrepareDatabases failed");
			}

			Logger.Debug( "UnixMigratorAgent::prepareDumpFolder success" );
		}
		
		public void prepareArchives(ArrayList domainsForArchives)
		{
			if( domainsForArchives == null )
			throw new ArgumentNullException("domainsForArchives");
		
			Logger.Debug( "UnixMigratorAgent::PrepareArchives started" );
		
			// archives.pl is the last step of PrepareDump; only after it succeeds does PrepareDump
			// set its status to done.
			m_unixConnection.ExecutePerlScriptRemotely(GetAgentPath("archives.pl"),"");
		
			string scriptResult = m_unixConnection.ReceiveTextFromFile(GetAgentPath("archives.status"));
			Logger.Debug( string.Format("UnixMigratorAgent::PrepareDatabases archives.status.log begin text-->{0}<--end text", (m_unixConnection.ReceiveTextFromFile(GetAgentPath("archives.status.log")) ) ));
			if ( !scriptResult.StartsWith ("success") )
			{
				Logger.Debug( "UnixMigratorAgent::PrepareArchives failed" );

				throw new Exception("UnixMigratorAgent::PrepareArchives failed");
			}
			Logger.Debug( "UnixMigratorAgent::prepareDumpFolder success" );
		
			return;
		}
		#endregion
	}
}
