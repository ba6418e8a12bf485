/*
 * Streams the transformed dump structure XML from a reader to a writer, copying elements and their
 * attributes while replacing or adding client and domain settings from the templates picked in the
 * constructor. writeStartElement and writeEndElement dispatch on element names. A Client or Domain
 * start loads the matching template by login or dom_name and resets a bit-flag state, and each
 * section writer sets its flag. At Client, Domain and Hosting end tags the check methods append
 * every section whose flag is still clear, so template values appear whether or not the source
 * held that element. Merge writes to a side file, moves it over the extracted file and archives it
 * back into the dump; on an exception it logs, closes both streams and deletes the side file.
 */
#region Using directives
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Xml;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;
using ForeignMigratorCore.ZalnotorData;
#endregion

namespace TransformSup
{
	/// <summary>
	/// All traversal state (current templates, flags, IP list, reader and writer) lives in fields,
	/// so one instance handles one Merge at a time.
	/// </summary>
	public class ZalnotorTemplateHelper
	{
		#region Constant definitions
		/// <summary>
		/// Element names matched against the reader's Name with case-sensitive string equality in
		/// the switch statements.
		/// </summary>
		private const string m_clientTag         = "Client";
		private const string m_domainTag         = "Domain";
		private const string m_clientLimitTag    = "ClientLimit";
		private const string m_clientPermissionTag = "ClientPermission";
        private const string m_domainLimitTag = "DomainLimit";
        private const string m_hostingTag        = "Hosting";
		private const string m_performanceTag    = "Performance";
        private const string m_logRotationTag = "LogRotation";
        private const string m_domainServiceTag  = "DomainService";
        private const string m_domParamTag       = "DomParam";
        private const string m_forwardingTag     = "Forwarding";
        private const string m_ipAddressTag      = "IpAddress";

		/// <summary>
		/// Attribute written on each IpAddress element appended from the client template's pool.
		/// </summary>
		private const string m_ipAddressAttr     = "ip_address";

        /// <summary>
        /// Values of the DomParam param attribute that take template values; other DomParam entries
        /// are copied unchanged.
        /// </summary>
        private const string m_iisAppPoolConst   = "iis_app_pool";
        private const string m_statTTLConst      = "stat_ttl";
		#endregion

		#region Class fields
		/// <summary>
		/// Client templates keyed by account name, looked up by the Client element's login
		/// attribute.
		/// </summary>
		private Hashtable                   m_clients;
		/// <summary>
		/// Domain templates keyed by domain name, looked up by the Domain element's dom_name
		/// attribute.
		/// </summary>
		private Hashtable                   m_domains;
		/// <summary>
		/// Template of the Client currently open in the stream, or null when it has none; cleared
		/// at its end tag.
		/// </summary>
		private IClientTemplate             m_clientTemplate;
		/// <summary>
		/// Template of the Domain currently open in the stream, or null; cleared at its end tag.
		/// </summary>
		private IDomainTemplate             m_domainTemplate;
		private DumpDescription			    m_dumpDesc;
		/// <summary>
		/// Created in Merge; the private methods expect it to be positioned on the element being
		/// handled.
		/// </summary>
		private XmlTextReader               m_reader;
		private XmlTextWriter               m_writer;
		private IZalnotorObjectFactory         m_zalnotorObjectFactory;
		/// <summary>
		/// Set in writeDomain from the domain template; while it is null inside a templated domain,
		/// LogRotation elements are not written.
		/// </summary>
		private ILogRotation 				m_logRotation;
		/// <summary>
		/// Refilled at each Client start and written out before that Client's end tag.
		/// </summary>
		private StringCollection            m_clientTemplateIPs;

		/// <summary>
		/// Bits recording which template sections were already written inside the current Client,
		/// so checkClient adds only the missing ones.
		/// </summary>
		[Flags]
		private enum ClientState : byte
		{
			LimitsProcessed     = 0x01,
			PermissionProcessed = 0x02
		}

		/// <summary>
		/// Same for Domain; ForwardingProcessed marks a Forwarding child and keeps checkDomain from
		/// adding a Hosting section.
		/// </summary>
		[Flags]
		private enum DomainState : short
		{
			LimitsProcessed         = 0x0001,
			HostingProcessing       = 0x0002,
            ForwardingProcessed     = 0x0004,
            LogRotationProcessed    = 0x0010,
            PerformanceProcessed    = 0x0020,
            MaillistServiceProcessed = 0x0040,
            MailServiceProcessed     = 0x0080,
            StatTTLProcessed         = 0x0100,
            IISAppPoolProcessed      = 0x0200,
        };

		/// <summary>
		/// Both are reset to zero at each Client or Domain start tag.
		/// </summary>
		private ClientState m_clientState;
		private DomainState m_domainState;

		private readonly DateTime m_dateBeginning;
		#endregion

		#region Constructors
		/// <summary>
		/// Reads the templates chosen for the selected accounts (account/@template, a client
		/// template) and domains (domain/@template, a domain template) from the accounts info.
		/// Domain templates are those of the client the dump is restored into, or the
		/// administrator's when no such client is given.
		/// </summary>
		public ZalnotorTemplateHelper(DumpDescription dumpDesc)
		{
			if(null == dumpDesc)
				throw new ArgumentNullException("dumpDesc");

			m_dumpDesc              = dumpDesc;
			m_zalnotorObjectFactory = MigratorZalnotorDataManager.GetZalnotorObjectFactory();
			m_clients               = new Hashtable();
			m_domains               = new Hashtable();
			m_clientTemplateIPs     = new StringCollection();
			// Expiration limits are stored in seconds from the Unix epoch.
			m_dateBeginning         = new DateTime(1970, 1, 1);

			// Without accounts info both tables stay empty and Merge returns at once.
			if(null == m_dumpDesc.m_AccountsInfo)
				return;

			XmlDocument accountsInfo = new XmlDocument();
			accountsInfo.LoadXml(m_dumpDesc.m_AccountsInfo);
			string owner = m_dumpDesc.m_ClientAccountToRestore;
			// A later entry with the same name replaces an earlier one in the table.
			foreach(XmlElement account in accountsInfo.SelectNodes("accountslist/account"))
			{
				if(account.HasAttribute("template"))
					m_clients[account.GetAttribute("name")] = m_zalnotorObjectFactory.CreateClientTemplate(account.GetAttribute("template"));

				foreach(XmlElement domain in account.SelectNodes("domain[@template]"))
				{
					string template = domain.GetAttribute("template");
					if(null == owner || string.Empty == owner)
						m_domains[domain.GetAttribute("name")] = m_zalnotorObjectFactory.CreateDomainTemplate(template);
					else
						m_domains[domain.GetAttribute("name")] = m_zalnotorObjectFactory.CreateDomainTemplate(owner, template);
				}
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Rewrites the extracted structure file in place; does nothing when no template was
		/// selected.
		/// </summary>
		public void Merge()
		{
			if(0 == m_clients.Count && 0 == m_domains.Count)
				return;

			string outFileName = null;
			try
			{
				Logger.Debug("Start template processing");
				
				string inFileName  = TransformUtils.ExtractTransformedStructure(m_dumpDesc);

				string tempDir     = Path.GetDirectoryName(inFileName);
				// The side file sits in the input's directory, so the later File.Move renames
				// within that directory.
				outFileName        = Path.Combine(tempDir, "{9763E402-6849-4071-8E36-5F7277266F88}");

				m_reader = new XmlTextReader(inFileName);
				m_writer = new XmlTextWriter(outFileName, Encoding.UTF8);

				// Only element start and end nodes are forwarded; text, comments and other node
				// types are not written.
				while(m_reader.Read())
				{
					switch(m_reader.NodeType)
					{
						case XmlNodeType.Element:
							writeStartElement();
							// An empty element produces no EndElement node, so its end, and any
							// check it triggers, runs here right after the start.
							if(m_reader.IsEmptyElement)
								writeEndElement();
							break;
						case XmlNodeType.EndElement:
							writeEndElement();
							break;
					}
				}

				// Both streams must be closed before the input can be deleted and the output
				// renamed over it.
				m_reader.Close();
				m_writer.Close();

				FileUtils.DeleteFile(inFileName);
				File.Move(outFileName, inFileName);

				TransformUtils.ArchiveTransformedStructure(inFileName, m_dumpDesc);
                Logger.Debug("Finish template processing");
			}
			catch(Exception e)
			{
				// The exception is logged and not rethrown, so callers of Merge see no failure.
				Logger.IgnoreError(e);

				if(null != m_reader)
					m_reader.Close();

				if(null != m_writer)
				{
					m_writer.Flush();
					m_writer.Close();
				}

				if(null != outFileName)
				{
					// A failed delete is only logged so the outer handler still completes.
					try
					{
						FileUtils.DeleteFile(outFileName);
					}
					catch(Exception e1)
					{
						Logger.IgnoreError(e1);
					}
				}
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Writes the start tag of the current element unless a rule drops it, then hands it to a
		/// section handler that writes its attributes; elements not named in the switch get their
		/// attributes copied unchanged.
		/// </summary>
		private void writeStartElement()
		{
			string nodeName = m_reader.Name;

			//Если в шаблоне домена физический хостинг отключен, 
			//то узел хостинга пропускаем целиком.
            if (m_domainTemplate != null && nodeName == m_hostingTag && !m_domainTemplate.IsPhysicalHostingEnabled)
            {
               // Skipping the whole Hosting subtree leaves the reader on the following node, so a
               // sibling element is handled here in its place; an end tag is closed here, and
               // anything else ends processing without writing a start.
               m_reader.ReadOuterXml();
               nodeName = m_reader.Name;

               if (m_reader.NodeType != XmlNodeType.Element)
               {
                   if (m_reader.NodeType == XmlNodeType.EndElement)
                       writeEndElement();
                   return;
               }
            }
						
			// DomParam elements are written whole by writeDomParam; a LogRotation start is dropped
			// only inside a templated domain whose template has no log rotation. writeEndElement
			// applies the same test so starts and ends stay paired.
			if(nodeName != m_domParamTag && (nodeName != m_logRotationTag || m_logRotation != null || m_domainTemplate == null))
				m_writer.WriteStartElement(nodeName);
			
            // Each handler writes the attributes itself, so returning keeps the default copy below
            // from running too.
            switch (nodeName)
            {
                case m_clientTag:
                    writeClient();
                    return;
                case m_domainTag:
                    writeDomain();
                    return;
                case m_clientLimitTag:
                    writeClientLimits();
                    return;
                case m_domainLimitTag:
                    writeDomainLimits();
                    return;
                case m_clientPermissionTag:
                    writeClientPermissions();
                    return;
                case m_hostingTag:
                    writeDomainHosting();
                    return;
                case m_performanceTag:
                    writeDomainPerformance();
                    return;
                case m_logRotationTag:
                    writeLogRotation();
                    return;
                case m_domainServiceTag:
                    writeDomainService();
                    return;
                case m_domParamTag:
                    writeDomParam();
                    return;
                case m_forwardingTag:
                    // Forwarding keeps its start tag but is written without attributes.
                    m_domainState |= DomainState.ForwardingProcessed;
                    return;
            }

			m_writer.WriteAttributes(m_reader, true);
		}

		/// <summary>
		/// Runs the matching check method before closing the tag, so missing template sections
		/// become the last children of the closing element.
		/// </summary>
		private void writeEndElement()
		{
			string nodeName = m_reader.Name;

			switch(nodeName)
			{
				case m_clientTag:
					checkClient();
					// Cleared after checkClient, so elements after this Client do not use its
					// template.
					m_clientTemplate = null;
					break;
				case m_domainTag:
					checkDomain();
					m_domainTemplate = null;
					break;
				case m_hostingTag:
					checkHosting();
					break;
			}

			if(nodeName != m_domParamTag && (nodeName != m_logRotationTag || m_logRotation != null || m_domainTemplate == null))
				m_writer.WriteEndElement();
		}

		/// <summary>
		/// Appends ClientLimit and ClientPermission from the template when the source Client held
		/// none, then the pool addresses.
		/// </summary>
		private void checkClient()
		{
			if(null == m_clientTemplate)
				return;

			if(ClientState.LimitsProcessed != (m_clientState & ClientState.LimitsProcessed))
			{
				m_writer.WriteStartElement(m_clientLimitTag);
				writeClientLimits();
				m_writer.WriteEndElement();
			}

			if(ClientState.PermissionProcessed != (m_clientState & ClientState.PermissionProcessed))
			{
				m_writer.WriteStartElement(m_clientPermissionTag);
				writeClientPermissions();
				m_writer.WriteEndElement();
			}

			appendClientTemplateIps();
		}

		/// <summary>
		/// Each pool address becomes an IpAddress element, even if the source Client already listed
		/// the same address.
		/// </summary>
		private void appendClientTemplateIps()
		{
			foreach(string ip in m_clientTemplateIPs)
			{
				m_writer.WriteStartElement(m_ipAddressTag);
				m_writer.WriteAttributeString(m_ipAddressAttr, ip);
				m_writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Fills LogRotation and Performance into a Hosting element from the template when the
		/// source lacked them.
		/// </summary>
		private void checkHosting()
		{
			if(null == m_domainTemplate || !m_domainTemplate.IsPhysicalHostingEnabled)
				return;

			// Equality, not a bit test: returns only when Forwarding is the sole flag set. State
			// 0x0004 returns here; 0x0005 (limits plus forwarding) goes on.
			if(m_domainState == DomainState.ForwardingProcessed)
                return;

			if((short)DomainState.LogRotationProcessed != ((short)m_domainState & (short)DomainState.LogRotationProcessed))
			{
                // Without a template log rotation this return also skips the Performance check
                // below.
                if (m_logRotation == null)
                    return;

				m_writer.WriteStartElement(m_logRotationTag);
				writeLogRotation();
				m_writer.WriteEndElement();
			}

			if((short)DomainState.PerformanceProcessed != ((short)m_domainState & (short)DomainState.PerformanceProcessed))
			{
				m_writer.WriteStartElement(m_performanceTag);
				writeDomainPerformance();
				m_writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Called at the Domain end tag; adds each template section not seen among the Domain's
		/// children, in the order limits, mail, mail list, stat_ttl, IIS pool, Hosting.
		/// </summary>
		private void checkDomain()
		{
			if(null == m_domainTemplate)
				return;

			if((short)DomainState.LimitsProcessed != ((short)m_domainState & (short)DomainState.LimitsProcessed))
			{
				m_writer.WriteStartElement(m_domainLimitTag);
				writeDomainLimits();
				m_writer.WriteEndElement();
			}

            if ((short)DomainState.MailServiceProcessed != ((short)m_domainState & (short)DomainState.MailServiceProcessed))
			{
				m_writer.WriteStartElement(m_domainServiceTag);
				writeMailDomainService();
				m_writer.WriteEndElement();
			}

			if((short)DomainState.MaillistServiceProcessed != ((short)m_domainState & (short)DomainState.MaillistServiceProcessed))
			{
				m_writer.WriteStartElement(m_domainServiceTag);
				writeMailListDomainService();
				m_writer.WriteEndElement();
			}

            if ((short)DomainState.StatTTLProcessed != ((short)m_domainState & (short)DomainState.StatTTLProcessed))
            {
                m_writer.WriteStartElement(m_domParamTag);
                writeStatTTL();
                m_writer.WriteEndElement();
            }

            if (m_domainTemplate.IsPhysicalHostingEnabled && (short)DomainState.IISAppPoolProcessed != ((short)m_domainState & (short)DomainState.IISAppPoolProcessed))
            {
                m_writer.WriteStartElement(m_domParamTag);
                writeIISAppPool();
                m_writer.WriteEndElement();
            }

            // Hosting is added only with physical hosting on and neither Hosting nor Forwarding
            // seen; checkHosting inside it then fills LogRotation and Performance.
            if (m_domainTemplate.IsPhysicalHostingEnabled && (short)DomainState.HostingProcessing != ((short)m_domainState & (short)DomainState.HostingProcessing))
            {
                if ((short)DomainState.ForwardingProcessed != ((short)m_domainState & (short)DomainState.ForwardingProcessed))
                {
                    m_writer.WriteStartElement(m_hostingTag);
                    writeDomainHosting();
                    checkHosting();
                    m_writer.WriteEndElement();
                }
            }
        }

		/// <summary>
		/// Picks the domain's template and log rotation, then rewrites dns_type and htype from the
		/// template while copying the other attributes.
		/// </summary>
		private void writeDomain()
		{
			m_domainState = (DomainState)0;
			string domName = getAttribute("dom_name");
			// A Domain without dom_name leaves m_logRotation as the previous Domain set it.
			if(null != domName)
            {
                m_domainTemplate = (IDomainTemplate)m_domains[domName];
                if(null == m_domainTemplate)
                {
                    m_logRotation = null;
                }
                else
                {
                	m_logRotation = m_domainTemplate.LogRotation;
                }
            }

			if(null == m_domainTemplate)
			{
				m_writer.WriteAttributes(m_reader, true);
				return;
			}

			// Walks the attributes in source order; dns_type and htype get template values only if
			// the source element has those attributes.
			m_reader.MoveToFirstAttribute();
			do
			{
				switch(m_reader.Name)
				{
					case "dns_type":
						m_writer.WriteAttributeString("dns_type", m_domainTemplate.DnsType);
						break;
					case "htype":
						if(m_domainTemplate.IsPhysicalHostingEnabled)
							m_writer.WriteAttributeString("htype", "vrt_hst");
						else
							m_writer.WriteAttributeString("htype", "none");
						break;
					default:
						m_writer.WriteAttributeString(m_reader.Name, m_reader.Value);
						break;
				}
			} while(m_reader.MoveToNextAttribute());
			// Returns the reader to the element so the main loop's IsEmptyElement check and next
			// Read work from it.
			m_reader.MoveToElement();
		}
		
		/// <summary>
		/// Loads the client template by login, resets client flags and stores the pool's addresses;
		/// the Client's own attributes are copied unchanged.
		/// </summary>
		private void writeClient()
		{
			m_clientState         = (ClientState)0;
			string login          = getAttribute("login");
			m_clientTemplate      = (IClientTemplate)m_clients[login];
			m_clientTemplateIPs.Clear();
			if(null != m_clientTemplate)
			{
				IIpAddressPool pool = m_clientTemplate.IpAddressPool;
				if(null != pool)
					m_clientTemplateIPs.AddRange(pool.Addresses);
			}
			m_writer.WriteAttributes(m_reader, true);
		}

		/// <summary>
		/// Writes the whole DomParam element itself: stat_ttl and iis_app_pool take template values
		/// and others are copied. The reader's DomParam end tag is never written by
		/// writeEndElement.
		/// </summary>
		private void writeDomParam()
		{
			if (m_domainTemplate == null)
			{
				copyNode();
				return;
			}

			string paramName = getAttribute("param");

			if (m_statTTLConst == paramName)
			{
				m_writer.WriteStartElement(m_reader.Name);
				writeStatTTL();
				m_writer.WriteEndElement();
				return;
			}

			if (m_iisAppPoolConst == paramName)
            {
                // With physical hosting off the iis_app_pool element is dropped entirely.
                if (m_domainTemplate.IsPhysicalHostingEnabled)
                {
                    m_writer.WriteStartElement(m_reader.Name);
                    writeIISAppPool();
                    m_writer.WriteEndElement();
                }

                return;
            }

			copyNode();
		}

		/// <summary>
		/// Writes a complete element from the reader's attributes with its own end tag.
		/// </summary>
		private void copyNode()
		{
			m_writer.WriteStartElement(m_reader.Name);
			m_writer.WriteAttributes(m_reader, true);
			m_writer.WriteEndElement();
		}

         private void writeIISAppPool()
         {
             m_domainState |= DomainState.IISAppPoolProcessed;
             m_writer.WriteAttributeString("param", m_iisAppPoolConst);
             // The value text is lowercased, so a boolean True is written as true.
             m_writer.WriteAttributeString("val", m_domainTemplate.UseDedicatedPool.ToString().ToLower());
         }

        private void writeStatTTL()
        {
            m_domainState |= DomainState.StatTTLProcessed;
            m_writer.WriteAttributeString("param", m_statTTLConst);
            // Same lowercasing as writeIISAppPool, applied to the template's stat TTL value.
            m_writer.WriteAttributeString("val", m_domainTemplate.StatTTL.ToString().ToLower());
        }
        /// <summary>
        /// Only mail and maillist services take template values; each writer's flag stops
        /// checkDomain from adding a second element of that type.
        /// </summary>
        private void writeDomainService()
		{
			if(null == m_domainTemplate)
			{
				m_writer.WriteAttributes(m_reader, true);
				return;
			}

			string type = getAttribute("type");
			switch(type)
			{
				case "mail":
					writeMailDomainService();
					break;
				case "maillist":
					writeMailListDomainService();
					break;
				default:
					m_writer.WriteAttributes(m_reader, true);
					break;
			}
		}



        private void writeMailListDomainService()
        {
        	m_domainState |= DomainState.MaillistServiceProcessed;
            m_writer.WriteAttributeString("type", "maillist");
            // 16 is written when the template disables mail lists, 0 when it enables them; the
            // source state is not copied.
            int state = 16; 
            if (m_domainTemplate.MailListEnabled)
            {
                state = 0;
            }
            m_writer.WriteAttributeString("state", state.ToString());
        }

        /// <summary>
        /// Mail service is written with state 0 and the template's parameters; the source element's
        /// own attributes are not copied.
        /// </summary>
        private void writeMailDomainService()
        {
            m_domainState |= DomainState.MailServiceProcessed;
            m_writer.WriteAttributeString("type", "mail");
            m_writer.WriteAttributeString("state", "0");
        	StringDictionary dic = m_domainTemplate.MailServiceParams;
        	foreach(DictionaryEntry de in dic)
        		m_writer.WriteAttributeString((string) de.Key, (string) de.Value);
        }

		private void writeLogRotation()
		{
            // The flag is set before any early return, so checkHosting treats the section as done
            // even when nothing was written.
            m_domainState |= DomainState.LogRotationProcessed;

			if(null == m_domainTemplate)
			{
				m_writer.WriteAttributes(m_reader, true);
				return;
			}

			// When writeStartElement dropped the start tag for lack of log rotation, this returns
			// without writing attributes.
			if(null == m_logRotation)
				return;

			StringDictionary logRotationParams = m_logRotation.GetData();

			foreach(DictionaryEntry de in logRotationParams)
            	m_writer.WriteAttributeString((string) de.Key, (string) de.Value);
		}

		/// <summary>
		/// Replaces the element's attributes with the template's performance entries; source values
		/// are dropped.
		/// </summary>
		private void writeDomainPerformance()
		{
			m_domainState |= DomainState.PerformanceProcessed;

			if(null == m_domainTemplate)
			{
				m_writer.WriteAttributes(m_reader, true);
				return;
			}

			StringDictionary performanceLimits = m_domainTemplate.Performance;

			foreach(DictionaryEntry de in performanceLimits)
				m_writer.WriteAttributeString((string) de.Key, (string) de.Value);
		}

		/// <summary>
		/// Replaces the Hosting attributes with the template's hosting entries; source values are
		/// dropped.
		/// </summary>
		private void writeDomainHosting()
		{
			m_domainState |= DomainState.HostingProcessing;

			if(null == m_domainTemplate)
			{
				m_writer.WriteAttributes(m_reader, true);
				return;
			}

			StringDictionary hostingPermissions = m_domainTemplate.Hosting;

			foreach(DictionaryEntry de in hostingPermissions)
				m_writer.WriteAttributeString((string) de.Key, (string) de.Value);
		}

		/// <summary>
		/// Each entry goes through writeSingleLimit so expiration is converted.
		/// </summary>
		private void writeDomainLimits()
		{
			m_domainState |= DomainState.LimitsProcessed;

			if(null == m_domainTemplate)
			{
				m_writer.WriteAttributes(m_reader, true);
				return;
			}

		    StringDictionary domainLimits = m_domainTemplate.Limits;

			foreach(DictionaryEntry de in domainLimits)
				writeSingleLimit(de);
		}

		/// <summary>
		/// A template expiration is seconds counted from today's local midnight and is written as
		/// seconds since the 1970 base. If today's midnight lies 1,700,000,000 seconds after the
		/// base, 86400 is written as 1700086400; -1 is written unchanged.
		/// </summary>
		private void writeSingleLimit(DictionaryEntry de)
		{
			string key    = (string)de.Key;
			if("expiration" == key)
			{
				// A non-numeric value throws here, which ends Merge through its catch block.
				int expDate   = Int32.Parse((string)de.Value);
                if(-1 == expDate)
                {
                    m_writer.WriteAttributeString(key, expDate.ToString());
                    return;
                }
				DateTime dt   = DateTime.Now.Date;
				TimeSpan span = dt.AddSeconds(expDate) - m_dateBeginning;
				m_writer.WriteAttributeString(key, span.TotalSeconds.ToString());
			}
			else
				m_writer.WriteAttributeString(key, (string)de.Value);
			
		}

		/// <summary>
		/// Replaces the ClientPermission attributes with the template's permissions.
		/// </summary>
		private void writeClientPermissions()
		{
			m_clientState |= ClientState.PermissionProcessed;

			if(null == m_clientTemplate)
			{
				m_writer.WriteAttributes(m_reader, true);
				return;
			}

			StringDictionary permissions = m_clientTemplate.GetPermissions();

			foreach(DictionaryEntry de in permissions)
				m_writer.WriteAttributeString((string) de.Key, (string) de.Value);
		}

		/// <summary>
		/// Replaces the ClientLimit attributes with the template's limits, converting expiration.
		/// </summary>
		private void writeClientLimits()
		{
			m_clientState |= ClientState.LimitsProcessed;

			if(null == m_clientTemplate)
			{
				m_writer.WriteAttributes(m_reader, true);
				return;
			}

			StringDictionary limits = m_clientTemplate.GetLimits();

			foreach(DictionaryEntry de in limits)
				writeSingleLimit(de);
		}

		/// <summary>
		/// Returns the named attribute of the current element, or null when absent, and leaves the
		/// reader back on the element so later attribute copies start from it. Throws when the
		/// reader is not on an element.
		/// </summary>
		private string getAttribute(string attributeName)
		{
			if (null == attributeName)
				throw new ArgumentNullException("attributeName");

			if (string.Empty == attributeName)
				throw new ArgumentException("attributeName");

			if (m_reader.NodeType != XmlNodeType.Element)
				throw new InvalidOperationException("m_reader.NodeType");

			string result = null;
			
			if (m_reader.MoveToAttribute(attributeName)) 
				result = m_reader.Value;
			
			m_reader.MoveToElement();
			
			return result;
		}
		#endregion
	}
}
