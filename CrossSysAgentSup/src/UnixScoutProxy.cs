using System;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;
using System.IO;
using UnixConnection;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;
using Logger = ForeignMigratorCore.Logger;

namespace CrossSysAgentSup
{
	/// <summary>
	/// Formats the result returned by the unix scout script.
	/// </summary>
	public class UnixScoutResultFormatter
	{
		public static string FormatScoutResult(string scoutResult)
		{
			// Pass-through: the scout output is returned unchanged.
			return scoutResult;
		}
	}

		public class UnixScoutProxy : IScout
	{
		#region Constant
		private const string m_winScoutFileName = @"scout.pl";
		#endregion

		#region Fields
		private readonly ConnectionParameters m_connParams = null;
		private readonly UnixConnection.UnixConnection unixConnection = null;
		private readonly string m_winScoutFileNameFull = null;
		private bool m_platformDetected = false;
		private ArrayList m_hostPlatformDesc = null;
		private string m_platformOS;
		private string m_platformLoadAvg;
		private IAgent m_agent = null;
		/// <summary>
		/// Static, so one session lock is shared by every UnixScoutProxy in the process, not one
		/// per host.
		/// </summary>
		private static Guid m_sesionKey = Guid.Empty;
		/// <summary>
		/// Each pair holds two platform IDs. When the key ID is detected, one detected entry with
		/// the value ID is dropped; both are compared case-insensitively.
		/// </summary>
		private StringDictionary particularCommonPairs = new StringDictionary();
		#endregion Fields
		//--------------------------------------------------------------
		#region Constructor
		/// <summary>
		/// Construct UnixScoutProxy object.
		/// </summary>
		/// <param name="connParams"></param>
		/// <exception cref="ArgumentNullException">connParams are null</exception>
		public UnixScoutProxy(ConnectionParameters connParams)
		{
			if (connParams == null)
				throw new ArgumentNullException("connParams");

			particularCommonPairs.Add(
				"{F2CDBCA1-42D1-4c4a-A5AC-18D74EB1CF5A}",
				"{4385DAB5-4401-A334-5560-EB03624561AC}"
				);

			// The script path is fixed here, but the file is only checked for when GetHostInfo
			// runs.
			m_winScoutFileNameFull = Path.Combine(MigratorConfig.WorkDirectory, m_winScoutFileName);

			m_connParams = connParams;
			unixConnection = new UnixConnection.UnixConnection (connParams);
			m_hostPlatformDesc = new ArrayList();
		}

		#endregion Constructor
		//--------------------------------------------------------------
		#region Private Properties and Methods

		private string formHostInfo()
		{
			// This builds scout-result with os-detection (os, loadavg) and one panel (name, id)
			// per detected platform. Any exception yields an empty string.
			XmlDomAssistant xmlDomAssist = new XmlDomAssistant("scout-result");
			try
			{
				XmlNode root, OSDetection, PanelDetection, panel;
				root = xmlDomAssist.GetRoot();
				OSDetection = xmlDomAssist.CreateNodeWithAttribute("os-detection", root, "os", m_platformOS);
				xmlDomAssist.AddAttribute(OSDetection, "loadavg", m_platformLoadAvg);
				PanelDetection = xmlDomAssist.CreateNode("panel-detection", root);
				foreach (HostPlatformDesc platformDesc in m_hostPlatformDesc)
				{
					panel = xmlDomAssist.CreateNodeWithAttribute("panel", PanelDetection, "name", platformDesc.Name);
					xmlDomAssist.AddAttribute(panel, "id", platformDesc.ID);	
				}
				return xmlDomAssist.GetOuterXml();	
			}
			catch(Exception e)
			{
				Logger.Logger.Error("UnixScoutProxy::formHostInfo Exception processed ({0})", e.ToString());
				return string.Empty;
			}
		}

		private struct HostPlatformDesc
		{
			public string Name;
			public string ID;
		}

		/// <summary>
		/// All detection state is reset first, so an empty or unparsable scout result never leaves
		/// values from an earlier run.
		/// </summary>
		private void platformDetect(string scoutResult)
		{
			m_platformDetected = false;
			m_hostPlatformDesc.Clear();
			m_platformOS = "";
			m_platformLoadAvg = "";
			// Only the empty string is caught here. StringReader throws on null, and it runs
			// before the try is entered.
			if (scoutResult == string.Empty)
			{
				Logger.Logger.Debug("UnixScoutProxy::platformDetect Error : Empty scout result");
				return;
			}

			using (XmlTextReader reader = new XmlTextReader(new StringReader(scoutResult)))
			{
				try
				{
                    // Getting list of supported platforms
                    ArrayList supportedPlatforms = new ArrayList();
                    MigratorPlatformsManager.GetMigratorPlatforms(supportedPlatforms);

					// Element names match case-insensitively. A parse error, caught below, keeps
					// whatever was read before it.
					while (reader.Read())
					{
						if ( XmlNodeType.Element == reader.NodeType
							&& "os-detection" == reader.Name.ToLower() )
						{
							m_platformOS = reader.GetAttribute("os");
							m_platformLoadAvg = reader.GetAttribute("loadavg");
						}
						else if ( XmlNodeType.Element == reader.NodeType
							&& "panel" == reader.Name.ToLower() )
						{
							// Getting attributes of Xml elements
							string foundAgentName = reader.GetAttribute("agent");
							string foundOSName = reader.GetAttribute("name");

							// Search for supported platform
							foreach(IMigratorPlatform platform in supportedPlatforms)
							{
								// Platform should support IUnixMigratorPlatform interface,
								// since it can be deployed on UNIX agents
								if ( (platform is IUnixMigratorPlatform)
                                    && (string.Compare(foundAgentName, 0,
									                    platform.PlatformName, 0, 
									                    platform.PlatformName.Length,
									                    true) == 0) )
								{
									// Adding this platofrm to the list
									HostPlatformDesc desc = new HostPlatformDesc();
									// The ID is stored in XML GUID format. PlatformDetected
									// compares callers' IDs against this exact text.
									desc.ID = GuidFormatConverter.ToXMLFormat(platform.PlatformID);
									desc.Name = foundOSName;
									m_hostPlatformDesc.Add(desc);

									// Indicating, that at least one platform is detected
									m_platformDetected = true;
								}
							}
						}
					}
				}
				catch(Exception e)
				{
					Logger.Logger.Error(string.Format("UnixScoutProxy::platformDetect Exception processed ({0})", e.ToString()));
				}
			}

			// This runs after detection because it prunes the finished list.
			foreach (DictionaryEntry pair in particularCommonPairs)
			{
				bool nameWasFound = false;
				foreach(HostPlatformDesc d in m_hostPlatformDesc)
				{
					if (d.ID.ToLower() == ((string)pair.Key).ToLower()) 
					{
						nameWasFound = true;
						break;
					}
				}

				if (nameWasFound)
					foreach(HostPlatformDesc d in m_hostPlatformDesc)
				{
					if (d.ID.ToLower() == ((string)pair.Value).ToLower()) 
					{
						// The break right after Remove is required: continuing a foreach over an
						// ArrayList after changing it throws. Only one matching entry is removed
						// per pair.
						m_hostPlatformDesc.Remove(d);
						break;
					}
				}
			}
		}

		#endregion

		#region IScoutBase Members
		/// <summary>
		/// Core version property.
		/// </summary>
		public Version CoreVersion
		{
			get
			{
				// This is the version of the assembly that contains this class.
				return this.GetType().Assembly.GetName().Version;
			}
		}
		/// <summary>
		/// Tool for agent deployment
		/// </summary>
		/// <param name="platformID">OS ID string of agent</param>
		/// <returns>True, if agent has been successfully deployed, false other-wise</returns>
		/// <exception cref="ArgumentException">ID fo platform is null or platform has no agent to deploy</exception>
		/// <remarks>
		/// It is used to deploy the guest OS agent for the cross sys migration
		/// </remarks>
		public bool DeployAgent(string platformID)
		{
			// An empty ID is rejected like null, but both throw ArgumentException rather than
			// ArgumentNullException.
			if ((null == platformID) || (platformID == string.Empty))
			{
				throw new ArgumentException("platformID");
			}

			Logger.Logger.Debug(string.Format("UnixScoutProxy::DeployAgent started. platformID ({0})", platformID));

			IUnixMigratorPlatform platform = MigratorPlatformsManager.GetPlatformByID(platformID)
				as IUnixMigratorPlatform;
			// An unknown ID, or a platform without IUnixMigratorPlatform, gives false rather than
			// an exception.
			if (null == platform)
			{
				Logger.Logger.Debug("UnixScoutProxy::DeployAgent No platform finded or platform does not expose IUnixMigratorPlatform");
				return false;
			}
			Logger.Logger.Debug("UnixScoutProxy::DeployAgent Platform finded");

			bool retCode = UnixAgentProxy.Deploy(m_connParams, platform);
			if (retCode)
			{
				Logger.Logger.Debug("UnixScoutProxy::DeployAgent Agent deployed");
			}
			else
			{
				Logger.Logger.Debug("UnixScoutProxy::DeployAgent Agent not deployed");
			}

			return retCode;
		}

		/// <summary>
		/// Remove agent from remote host
		/// </summary>
		/// <param name="platformID">OS ID string of agent</param>
		/// <exception cref="ArgumentException">ID fo platform is null or platform has no agent to deploy</exception>
		public void RemoveAgent(string platformID)
		{
			if ((null == platformID) || (platformID == string.Empty))
			{
				throw new ArgumentException("platformID");
			}

			Logger.Logger.Debug(string.Format("UnixScoutProxy::RemoveAgent started. platformID ({0})", platformID));

			IUnixMigratorPlatform platform = MigratorPlatformsManager.GetPlatformByID(platformID)
				as IUnixMigratorPlatform;
			// Here an unresolved platform only logs a warning and returns.
			if (null == platform)
			{
				Logger.Logger.Warning("UnixScoutProxy::RemoveAgent No platform finded or platform does not expose IUnixMigratorPlatform");
				return;
			}

			bool retCode = UnixAgentProxy.Remove(m_connParams, platform);
			if (retCode)
			{
				Logger.Logger.Debug("UnixScoutProxy::RemoveAgent Agent removed");
			}
			else
			{
				Logger.Logger.Debug("UnixScoutProxy::RemoveAgent Agent not removed");
			}
		}

		/// <summary>
		/// This routine check connection to the machine (e.g. firewall configuration / password / etc)
		/// </summary>
		/// <returns>
		/// true - if connection can be established to agent.
		/// false - if connection can't be established to agent.
		/// </returns>
		public bool CheckConnection()
		{
			bool retCode = false;
			retCode = unixConnection.CheckConnection();
			if(retCode)
				Logger.Logger.Debug("UnixScoutProxy::CheckConnection Success");
			else
				Logger.Logger.Debug("UnixScoutProxy::CheckConnection Fail");
			return retCode;
		}

		/// <summary>
		/// This routine initialize scout object, passing configuration of migration session
		/// </summary>
		/// <param name="scoutConfig">Configuration of a migration session</param>
		public void InitializeScout(MigrationParameters scoutConfig)
		{
			return;
		}
		/// <summary>
		/// Scout the remote machine.
		/// </summary>
		/// <returns>
		/// String contains scout information about remote machine.
		/// This String is in XML format
		/// </returns>
		/// <exception cref="FileNotFoundException">Scout script not found</exception>
		public string GetHostInfo()
		{
			Logger.Logger.Debug("UnixScoutProxy::GetHostInfo started");

			string scoutResult = string.Empty;
			string retScoutResult = string.Empty;
			// The local script is checked before any remote work, and a missing one throws.
			if (!File.Exists(m_winScoutFileNameFull))
			{
				Logger.Logger.Error(string.Format("UnixScoutProxy::GetHostInfo Scout file ({0}) not found", m_winScoutFileNameFull));
				throw new FileNotFoundException("Scout file ("+m_winScoutFileNameFull+")not found", m_winScoutFileNameFull);
			}

			// The order matters: platformDetect fills the fields that formHostInfo reads.
			scoutResult = UnixScoutResultFormatter.FormatScoutResult(unixConnection.ExecutePerlScript(m_winScoutFileNameFull));
			platformDetect(scoutResult);
			retScoutResult = formHostInfo();
			
			Logger.Logger.Debug("UnixScoutProxy::GetHostInfo Scout returned: " + scoutResult);
			// Only a declaration with exactly this text is removed, leaving the scout-result
			// element.
			retScoutResult = retScoutResult.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>","");
			Logger.Logger.Debug("UnixScoutProxy::GetHostInfo successfully finished" );

			return retScoutResult;
		}

		/// <summary>
		/// This routine tests if a given platform can be installed on this host
		/// </summary>
		/// <param name="platformID">ID of a target platform</param>
		/// <returns>True, if installation is possible, false if not</returns>
		/// <exception cref="ArgumentNullException">Pass null value as a target platform ID</exception>
		public bool PlatformDetected(string platformID)
		{
			if (null == platformID)
			{
				throw new ArgumentNullException("platformID");
			}

			Logger.Logger.Debug("UnixScoutProxy::PlatformDetected started");

			// Every call reruns the full remote scout to refresh the detected list. Its XML is
			// discarded.
			GetHostInfo();
			bool retVal = false;
			
			if (m_platformDetected)
				foreach (HostPlatformDesc platformDesc in m_hostPlatformDesc)
				{				
					// This compare is case-sensitive, so the ID must match the ToXMLFormat text
					// exactly.
					if (String.Compare (platformDesc.ID, platformID) == 0)
					{
						Logger.Logger.Debug("UnixScoutProxy::PlatformDetected Platform finded");
						retVal = true;
						break;
					}
				}
			if (!retVal)
				Logger.Logger.Debug("UnixScoutProxy::PlatformDetected Platform not finded");

			return retVal;
		}

		/// <summary>
		/// Selects agent for the the specified platformID
		/// </summary>
		/// <param name="platformID">ID of a target platform</param>
		/// <returns>Returns referance to the <see cref="IAgent"/> object</returns>
		/// <exception cref="ArgumentException">Pass null value as a target platform ID</exception>
		/// <exception cref="MigratorException">Target platform cannot be installed since it is not supported 
		/// by either this product or the current host version of the OS</exception>
		public IAgent SelectAgent(string platformID)
		{
			if ((null == platformID) || (platformID == string.Empty))
			{
				throw new ArgumentException("platformID");
			}

			Logger.Logger.Debug("UnixScoutProxy::SelectAgent started");
			
			// Creating agent for platform if platform was getted yet
			if (null != m_agent)
			{
				Logger.Logger.Debug("UnixScoutProxy::SelectAgent Return previously initialized agent");
				return m_agent;
			}
			
			IUnixMigratorPlatform platform = MigratorPlatformsManager.GetPlatformByID(platformID)
				as IUnixMigratorPlatform;
			if (null == platform)
			{
				Logger.Logger.Debug("UnixScoutProxy::SelectAgent No platform finded or platform does not expose IUnixMigratorPlatform");
				return null;
			}
			m_agent = new UnixAgentProxy(m_connParams, platform).GetUnixAgent();
			if (null != m_agent)
			{
				Logger.Logger.Debug("UnixScoutProxy::SelectAgent New agent created");
			}
			else
			{
				Logger.Logger.Debug("UnixScoutProxy::SelectAgent New agent not created");
			}

			return m_agent;
		}


		/// <summary>
		/// Gets the remote file system of the host.
		/// </summary>
		public IRemoteFileSystem GetRemoteFileSystem()
		{
			Logger.Logger.Debug("UnixScoutProxy::GetRemoteFileSystem");
			// A new connection-backed object is created on every call.
			return (IRemoteFileSystem)new UnixRemoteFileSystem(m_connParams);
		}
		#endregion
			

		#region IScout Members
		/// <summary>
		/// Extracting the log file of the scout log object on the specified category
		/// (the category can be all of error, warning, etc.)
		/// </summary>
		/// <param name="category">Log information category</param>
		/// <returns>Array of <see cref="ForeignMigratorCore.Logger.LogData"/> containting log text paired
		/// with text description of the log entry category</returns>
		public LogData[] ExtractLogText(LogCategory category)
		{
			Logger.Logger.Debug(string.Format("UnixScoutProxy::ExtractLogText. Category ({0})", category));
			// This always returns an empty array, whatever the category.
			return new LogData[0];
		}
		/// <summary>
		/// Open session which identified by Guid sessionKey.
		/// Scout can be involved for just one session. Others sessions will be rejected.
		/// </summary>
		/// <param name="sessionKey">Guid key of session.</param> 
		public void OpenSession (Guid sessionKey)
		{
			Logger.Logger.Debug(string.Format("UnixScoutProxy::OpenSession sessionKey=({0})", sessionKey));

			// The first key wins. Reopening with the same key is accepted, and a different key
			// throws until EndSession.
			if (Guid.Empty == m_sesionKey)
			{
				m_sesionKey = sessionKey;
			}
			else 
				if (m_sesionKey != sessionKey)
			{
				throw new MigratorException (CSAgentLocalization.GetString("ERR_AGENT_ALREADY_USE"));
			}

		}
		/// <summary>
		/// Close session which identified by Guid sessionKey.
		/// </summary>
		/// <remarks>Scout can be involved for just one session. Others sessions will be rejected.</remarks>
		/// <param name="sessionKey">Guid key of session</param>
		public void EndSession (Guid sessionKey)
		{
			Logger.Logger.Debug(string.Format("UnixScoutProxy::EndSession sessionKey=({0})", sessionKey));

			// This clears the lock whichever key is passed, so any key ends the current session.
			m_sesionKey = Guid.Empty;
		}

		#endregion
	}
}
