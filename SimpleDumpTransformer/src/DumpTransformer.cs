/*
 * Converts a native dump's quick info into an XML accounts list, converts that list back into a
 * comma-separated domain string, and moves the native dump's subdirectories into the transformed
 * dump directory. GetAccountsInfo writes an accountslist root and picks one private writer by
 * source platform ID. Each writer adds account elements whose domain children are marked selected.
 * AccountsInfoToNativeFormat reads such a document back and keeps the selected domains that the
 * platform's migrator parameters accept. Both methods pass any exception to Msc.HandleException
 * and return null rather than throwing.
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;
using MailMsgMigrMng;
using FTPMigrMng;
namespace SimpleDumpTransformer
{
	/// <summary>
	/// Class which handles dump structure during dump transformation process.
	/// </summary>
	public class DumpTransformer : ForeignMigratorCore.IDumpTransformer
	{
		/// <summary>
		/// The array is returned by reference from GetSupportedZalnotorVersions, so a caller that
		/// writes into it changes what later calls return.
		/// </summary>
		private readonly System.Version[] m_supportedZalnotorVersion = new System.Version[]
		{new Version(7, 5), new Version(7, 6), new Version(8, 0), new Version(8, 1), new Version(8, 1, 1), new Version(8, 2)};
		private readonly System.Version[] m_supportedVersion = new System.Version[]{new Version(1,0)};
		private const string m_supportedFormat = "{0F34DC20-1EB5-454d-8A99-F70392C240D1}";
		/// <summary>Transform transformer description</summary>
		/// <remarks>Exported</remarks>
		public virtual string TransformerDescription{get{return "Transformer for Mail, Database, DNS platforms";}}
		/// <summary>Get return zalnotor Version</summary>
		/// <remarks>Exported</remarks>
		public virtual System.Version[] GetSupportedZalnotorVersions(){	return m_supportedZalnotorVersion;}
		/// <summary>Gets supported dump formats</summary>
		/// <remarks>Exported</remarks>
		/// <returns>Supported format IDs</returns>
		public virtual string[] GetSupportedFormats()
		{
			return new String[]{m_supportedFormat};
		}
		/// <summary>Gets output version</summary>
		/// <remarks>Exported</remarks>
		/// <param name="formatID">format ID which in use </param>
		/// <returns>Output version</returns>
		public virtual System.Version[] GetSupportedVersion(string formatID)
		{
			// This is an exact, case-sensitive string comparison, so the same GUID in other letter
			// case or without braces gets null.
			if(m_supportedFormat == formatID )
				return m_supportedVersion;
			return null;
		}
		/// <summary>Produce accounts info from clients</summary>
		/// <remarks> Get Domain accounts info from native dump. Exported.</remarks>
		/// <param name="desc">object which describe dump</param>
		/// <returns>accounts string</returns>
		public virtual string GetAccountsInfo(ForeignMigratorCore.DumpDescription desc)
		{
            Logger.Debug("SimpleDumpTransformer::GetAccountsInfo");
			string accountslist=null;
			try
			{
				if ( desc == null ) throw new ArgumentNullException("desc");
				if ( desc.m_NativeQuickInfo == null )
					throw new ArgumentNullException("desc.m_NativeQuickInfo");
				
				Logger.Debug("quickinfo", desc.m_NativeQuickInfo);

				// The document is built in memory: the StringWriter collects the text, and
				// ToString after Close gives the finished XML. For the platform routed to
				// writeDatabaseAccountInfo, the result is an accountslist holding one account
				// named DatabaseOwner with selected "True".
				StringWriter writer = new StringWriter();
				XmlTextWriter  xmlwriter = new XmlTextWriter(writer);
			    
				xmlwriter.WriteStartDocument();
				xmlwriter.WriteStartElement("accountslist");

				// Each known platform ID goes to exactly one writer. An unknown ID throws inside
				// the try block, so the caller sees null, not the exception.
				switch(desc.m_SourcePlatformID) 
				{
					case "{10FB3A3D-BBCC-4270-9B67-28024D279180}":
						writeMailAccountInfo(xmlwriter, desc);
						break;
					case "{945DB96E-1E5D-4495-B717-23225A31483F}":
						writeDatabaseAccountInfo(xmlwriter, desc);
						break;
					case "{6DAC333E-0198-48ad-B3AB-D7B0E2F05F8C}":
						writeDnsAccountInfo(xmlwriter, desc);
						break;
					case "{DD37DDBC-F30D-4114-88E8-CEB4E5C35CDA}":
						writeFtpAccountInfo(xmlwriter, desc);
						break;
					default:
						throw new NotSupportedException(String.Format("Platform '{0}' not supported!", desc.m_SourcePlatformID));
				}

				// The writers must leave their elements balanced, or this end tag would close the
				// wrong element.
				xmlwriter.WriteEndElement();   //accountslist
				xmlwriter.WriteEndDocument();

				// Flushing before Close and ToString ensures all buffered output reaches the
				// StringWriter.
				xmlwriter.Flush();
				xmlwriter.Close();
				accountslist = writer.ToString();
			}
			catch(Exception exc)
			{
				Msc.HandleException(exc, false, true);		//log exception. Don't rethrow
				return null;
			}

			return accountslist;
		}

		/// <summary>Produce accounts info in native format</summary>
		/// <remarks>Get Domain accounts info from transformer. Exported.</remarks>
		/// <param name="desc">object which describe dump</param>
		/// <returns>accounts string in native format</returns>
		public virtual string AccountsInfoToNativeFormat(DumpDescription desc)
		{
            Logger.Debug("SimpleDumpTransformer::AccountsInfoToNativeFormat");
			string quickInfo=null;
			try
			{
				if ( desc == null ) throw new ArgumentNullException("desc");
				if ( desc.m_AccountsInfo == null )
					throw new ArgumentNullException("desc.m_AccountsInfo");

				// Starting from the empty string separates two outcomes: no accepted domains gives
				// "", while a failure gives null.
				quickInfo=String.Empty;

				FileLog.AddLog("Transform account info. Input:" + desc.m_AccountsInfo);

				XmlDomAssistant AccountsInfoRoot = new XmlDomAssistant(desc.m_AccountsInfo, false);
				// The XPath is /accountslist/account/domain[@selected="True" or @selected="true"].
				// Only those two spellings match; bool.ToString writes "True". Any other value,
				// such as "1", leaves the domain out.
				XmlNodeList selectableDomainList = AccountsInfoRoot.SelectNodes(
					String.Format(@"/{0}/{1}/{2}[@{3}=""True"" or @{3}=""true""]", "accountslist", "account", "domain", "selected"));
				if (selectableDomainList != null && selectableDomainList.Count > 0)
				{
					foreach (XmlNode domainNode in selectableDomainList)
					{
						// A platform ID not tested below, such as the one routed to
						// writeDatabaseAccountInfo, keeps every selected domain.
						bool canProcessDomain = true;

						// For the mail ID, the mail parameters decide per domain name. For the FTP
						// ID, a domain is kept only when a target domain is found for it. For the
						// DNS ID, the DNS parameters must report it as selected.
						if (desc.m_SourcePlatformID == "{10FB3A3D-BBCC-4270-9B67-28024D279180}")
							canProcessDomain = ForeignMigratorCore.MailMigratorParameters.GetMailMigratorParameters(desc).CanProcessDomain(domainNode.Attributes["name"].Value);
						else if( desc.m_SourcePlatformID == "{DD37DDBC-F30D-4114-88E8-CEB4E5C35CDA}" )
							canProcessDomain = null != ForeignMigratorCore.FtpMigratorParameters.GetFtpMigratorParameters( desc ).GetTargetDomain( domainNode.Attributes["name"].Value );
						else if (desc.m_SourcePlatformID == "{6DAC333E-0198-48ad-B3AB-D7B0E2F05F8C}")
						{
							DnsMigratorParameters dnsParameters = DnsMigratorParameters.GetDnsMigratorParameters(desc);
							canProcessDomain = dnsParameters.IsDomainSelected(domainNode.Attributes["name"].Value);
						}

						if ( canProcessDomain )
						{
							// The comma goes before every name except the first. If a.com and
							// b.com are both accepted, the result is "a.com,b.com".
							if (quickInfo != String.Empty)
								quickInfo += ',';
							quickInfo += domainNode.Attributes["name"].Value;
						}
					}
				}

				FileLog.AddLog("SimpleDumpTransformer account info. Output:" + quickInfo);
			}
			catch(Exception exc)
			{
				Msc.HandleException(exc, false, true);		//log exception. Don't rethrow
				return null;
			}

			return quickInfo;
		}

		/// <summary>Transform dump</summary>
		/// <remarks>Exported</remarks>
		/// <param name="desc">object which describe dump</param>
		public virtual void TransformDump(DumpDescription desc)
		{
            // There is no try/catch here, so exceptions from logging or the file operations reach
            // the caller.
            Logger.Debug(String.Format("DumpTransformer::TransformDump Native='{0}', transformed='{1}'", desc.m_LocalNativeDumpDirectory, desc.m_LocalTransformedDumpDirectory));
			//dump local dump
			String[] subDirectories = FileUtils.GetDirectories(desc.m_LocalNativeDumpDirectory);
			// Only subdirectories are moved, each keeping its own name under the transformed
			// directory. Top-level files are not touched by this loop.
			foreach(String dirPath in subDirectories)
			{
				FileUtils.MoveDirectory(dirPath, Path.Combine(desc.m_LocalTransformedDumpDirectory,Path.GetFileName(dirPath)), false);
			}
		}

		/// <summary>Transform hosting subdirectory of dump</summary>
		/// <remarks>Exported</remarks>
		/// <param name="desc">object which describe dump</param>
		public virtual void TransformHosting(DumpDescription desc)
		{
            // This only logs; the hosting subdirectory is left as it is.
            Logger.Debug("DumpTransformer::TransformHosting");
		}

		private void writeMailAccountInfo(XmlTextWriter xmlwriter, DumpDescription desc)
		{
			string quickInfo = desc.m_NativeQuickInfo;

			// The check is false only for the empty string, so in local mode a null quick info
			// also goes to the manager. There it is turned into domains XML before parsing.
			if (MigratorPlatformsManager.LocalMode && !String.Empty.Equals(quickInfo))
			{
				MailMsgMigrMng.MailMigratorMng manager = new MailMsgMigrMng.MailMigratorMng();
				manager.SetMailAccounts(quickInfo);
				quickInfo = manager.GetDomainsInfoAsXml();
			}

			// Outside local mode, the quick info must already be the domains XML that
			// AddClientToDomainsInfo accepts.
			if (quickInfo != null && quickInfo != String.Empty)
			{
				XmlDomAssistant mailroot = new XmlDomAssistant(MailMigratorMng.AddClientToDomainsInfo(quickInfo, desc.m_ClientAccountToRestore), false);
				XmlNode clientsList = mailroot.SelectNode("/Accounts");
				// Without an /Accounts root nothing is written, and the caller gets an empty
				// accountslist. A missing client or name attribute throws instead, which makes
				// GetAccountsInfo return null.
				if (clientsList != null)
				{
					xmlwriter.WriteStartElement("account");
					xmlwriter.WriteAttributeString("name", clientsList.Attributes["client"].Value);
					xmlwriter.WriteAttributeString("selected", true.ToString());
					       
					XmlNodeList domainList = mailroot.SelectNodes("/Accounts/domain");
					if (domainList != null && domainList.Count > 0)
					{
						foreach(XmlNode domainNode in domainList)
						{									       
							xmlwriter.WriteStartElement("domain");
							xmlwriter.WriteAttributeString("name", domainNode.Attributes["name"].Value);
							xmlwriter.WriteAttributeString("selected", true.ToString());
							xmlwriter.WriteEndElement();
						}
					}

					xmlwriter.WriteEndElement();
				}
			}
		}

		private void writeDatabaseAccountInfo(XmlTextWriter xmlwriter, DumpDescription desc)
		{
			// This always writes one fixed account with no domain children, whatever the dump
			// contains.
			xmlwriter.WriteStartElement("account");
			xmlwriter.WriteAttributeString("name", "DatabaseOwner");
			xmlwriter.WriteAttributeString("selected", true.ToString());
			xmlwriter.WriteEndElement();
		}

		private void writeDnsAccountInfo(XmlTextWriter xmlwriter, DumpDescription desc)
		{
			string clientAccount = desc.m_ClientAccountToRestore;
			
			// With no client account to restore, the DNS domains are listed under this fixed name.
			if(null == clientAccount || String.Empty == clientAccount)
				clientAccount = "DNSOwnerClient";

			writeDomainsFromString(xmlwriter, clientAccount, desc.m_NativeQuickInfo);
		}

		private void writeFtpAccountInfo(XmlTextWriter xmlwriter, DumpDescription desc)
		{
			string quickInfo = desc.m_NativeQuickInfo;

			// An empty or null FTP quick info adds no account at all.
			if( null != quickInfo && String.Empty != quickInfo )
			{
				string clientAccount = desc.m_ClientAccountToRestore;
			
				// This fallback account name is also passed to AddClientToDomainsInfo, so it ends
				// up in the client attribute read below.
				if(null == clientAccount || String.Empty == clientAccount)
					clientAccount = "FTPAdmin";

				XmlDomAssistant xda = new XmlDomAssistant(FTPMigrMng.FtpMigrMng.AddClientToDomainsInfo(quickInfo, clientAccount), false);
				XmlNode clientsList = xda.SelectNode("/Accounts");
				if (clientsList != null)
				{
					xmlwriter.WriteStartElement("account");
					xmlwriter.WriteAttributeString("name", clientsList.Attributes["client"].Value);
					xmlwriter.WriteAttributeString("selected", true.ToString());
					       
					XmlNodeList domainList = xda.SelectNodes("/Accounts/domain");
					if (domainList != null && domainList.Count > 0)
					{
						foreach(XmlNode domainNode in domainList)
						{									       
							xmlwriter.WriteStartElement("domain");
							xmlwriter.WriteAttributeString("name", domainNode.Attributes["name"].Value);
							xmlwriter.WriteAttributeString("selected", true.ToString());
							xmlwriter.WriteEndElement();
						}
					}

					xmlwriter.WriteEndElement();
				}
			}
		}

		private void writeDomainsFromString(XmlTextWriter xmlwriter, string client, string accounts)
		{
			xmlwriter.WriteStartElement("account");
			xmlwriter.WriteAttributeString("name", client);
			xmlwriter.WriteAttributeString("selected", true.ToString());

			// A null accounts value still yields the account element, just with no domains.
			if( null != accounts )
			{
				// Split keeps empty entries and does not trim. "a.com,b.com" gives two domain
				// elements, "a.com,,b.com" gives three with one empty name, and "" gives one
				// domain named "".
				string[] domainNames = accounts.Split(',');
				foreach(string domName in domainNames)
				{
					xmlwriter.WriteStartElement("domain");
					xmlwriter.WriteAttributeString("name", domName);
					xmlwriter.WriteAttributeString("selected", true.ToString());
					xmlwriter.WriteEndElement();
				}
			}

			xmlwriter.WriteEndElement();
		}
	}
}
