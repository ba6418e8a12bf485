/*
 * Implements the IAgent contract for mail message migration. It reports fixed platform and format
 * identifiers and stores parameters in Initialize, which every later call needs. One
 * MailMigratorMng instance holds the account state shared by all methods. Accounts come into it
 * either from a backup of the mail accounts or from account text in the parameters.
 * GetIPAddressesXml builds a source-domain map, and PrepareDump selects domains and backs up their
 * messages into the dump.
 */
using System;
using System.Xml;
using System.IO;

using ForeignMigratorCore;
using MailMsgMigrMng;


namespace MailMsgMigratorAgent
{
	public class MailMsgMigratorAgentImpl : IAgent
	{
		public MailMsgMigratorAgentImpl() {}

		public string PlatformID
		{
			get {
				return "{10FB3A3D-BBCC-4270-9B67-28024D279180}";
			}
		}

		public System.Version AgentVersion
		{
			get {
				return this.GetType().Assembly.GetName().Version;
			}
		}

		public AgentStatus Status
		{
			get {
				return AgentStatus.Success;
			}
		}

		public bool Initialize(MigrationParameters param)
		{
			MailLogger.Debug("MailMsgMigratorAgentImpl::Initialize");
			m_MailMigratorParameters = MailMigratorParameters.GetMailMigratorParameters(param);
			return true;
		}
		
		public DumpDescription InitializeDump(DumpDescription dumpDesc)
		{
			dumpDesc.m_FormatID = "{0F34DC20-1EB5-454d-8A99-F70392C240D1}";
			dumpDesc.m_FormatVersion = new System.Version(1, 0);
			return dumpDesc;
		}

		/////////////////////////////////////////////////////////////////////
		private void backupAccounts(bool Always)
		{
			// Later calls reuse an earlier backup unless Always is true. GetQuickInfoXml forces a
			// fresh one, and Clear empties the manager first so it holds only newly read accounts.
			if (m_wasBackup && !Always) {return;}
			m_mailMng.Clear();
			m_mailMng.BackupMailAccounts();
			m_wasBackup = true;
		}
		/////////////////////////////////////////////////////////////////////
		
		public string GetQuickInfoXml()
		{
			MailLogger.Debug("MailMsgMigratorAgentImpl::GetQuickInfoXml");
			backupAccounts(true);
			string mailAccounts;
			if (MigratorPlatformsManager.LocalMode)
				mailAccounts = m_mailMng.GetMailAccounts();
			else
				mailAccounts = m_mailMng.GetDomainsInfoAsXml();
			// A null result from the manager becomes an empty string, so callers never receive
			// null.
			if (mailAccounts == null)
				mailAccounts = string.Empty;
			return mailAccounts;
		}

		public string GetIPAddressesXml(string selectedAccounts)
		{
			MailLogger.Debug("MailMsgMigratorAgentImpl::GetIPAddressesXml", selectedAccounts);
			// With no selection given, the manager's domain info is used instead and is also split
			// on commas.
			if (selectedAccounts == null || selectedAccounts == string.Empty) {
				backupAccounts(false);
				selectedAccounts = m_mailMng.GetDomainsInfo();
			}
			if (selectedAccounts != null && selectedAccounts != string.Empty) {
				// For example, "a,b" yields two candidates, and only those accepted by
				// CanProcessDomain get an ip entry with an empty destination.
				string[] sa = selectedAccounts.Split(new char[]{','});
				StringWriter sw = new StringWriter();
				XmlTextWriter w = new XmlTextWriter(sw);
				w.WriteStartDocument();
				w.WriteStartElement("map");
				w.WriteStartElement("shared");
				foreach(string domainGuid in sa)
					if (m_MailMigratorParameters.CanProcessDomain(domainGuid)) {
						w.WriteStartElement("ip");
						w.WriteStartElement("source");
						w.WriteString(domainGuid);
						w.WriteEndElement();
						w.WriteStartElement("destination");
						w.WriteEndElement();
						w.WriteEndElement();
					}
				w.WriteEndElement();
				// WriteEndDocument closes the still-open map element.
				w.WriteEndDocument();
				w.Flush();
				w.Close();
				return sw.ToString();
			}
			return string.Empty;
		}

		public DumpDescription PrepareDump(DumpDescription dumpDesc, string selectedAccounts)
		{
			MailLogger.Debug("MailMsgMigratorAgentImpl::PrepareDump", selectedAccounts);

			string mailAccounts = m_MailMigratorParameters.MailAccounts;
			// Accounts from the parameters are used only when present and when the load type is
			// not LoadFromMigrationPlatform.
			if (mailAccounts == null || m_MailMigratorParameters.MailMigratorAccountLoadType == MailMigratorAccountLoadType.LoadFromMigrationPlatform) {
				backupAccounts(false);
			} else {
				m_mailMng.Clear();
				MailLogger.Debug("MailMsgMigratorAgentImpl::PrepareDump SetMailAccounts", mailAccounts);
				m_mailMng.SetMailAccounts(mailAccounts);
			}

			if (selectedAccounts != null && selectedAccounts != string.Empty) {
				// Unlike GetIPAddressesXml, this split accepts semicolons as well as commas.
				m_mailMng.SelectDomains(selectedAccounts.Split(new char[]{',',';'}));
			}
			m_mailMng.BackupMessages(dumpDesc);
			return dumpDesc;
		}

		public DumpDescription BeforeRestoreToZalnotor(DumpDescription dumpDesc)
		{
			MailLogger.Debug("MailMsgMigratorAgentImpl::BeforeRestoreToZalnotor");
			return null;
		}

		private MailMigratorParameters m_MailMigratorParameters;
		private MailMigratorMng        m_mailMng = new MailMigratorMng();
		/// <summary>
		/// Nothing here resets this flag, not even when PrepareDump clears the manager and loads
		/// accounts from the parameters.
		/// </summary>
		private bool                   m_wasBackup = false;
	}
}
