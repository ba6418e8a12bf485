/*
 * Defines the mail migrator's dump location and root element, and a per-account file dumper.
 * CanProcessAccount filters accounts by domain through the dump's migration parameters. CDumper
 * turns its public begin, message and end calls into abstract hooks. CFileDumper writes each
 * account element, places its messages as numbered files in a unique folder, and closes the
 * element when the account ends, so the calls must come in the order begin, messages, end.
 */
using System.IO;
using System.ServiceProcess;
using ForeignMigratorCore;

namespace MailMsgMigrMng
{
	/// <summary>Mail dumper</summary>
	public class MailDumper : Dumper
	{
		/// <summary>Dumper</summary>
		public MailDumper(DumpDescription DumpDescription)
			: base(DumpDescription)
		{
		}

		protected override string DumperFileName
		{
			get
			{
				return "MailMigrator.xml";
			}
		}

		protected override string DumperFolder
		{
			get
			{
				return "MailMigrator";
			}
		}

		protected override string DumperRootElement
		{
			get
			{
				return "Accounts";
			}
		}

		protected override string UniqueFolderPrefix
		{
			get
			{
				return "Account";
			}
		}

		public bool CanProcessAccount(CMailAccount MailAccount)
		{
			// Without a dump description every account is accepted; with one, a single fixed demo
			// domain is rejected regardless of case, and the migration parameters decide the rest.
			if (DumpDescription != null)
			{
				// check demo domain flag
				if (string.Compare(MailAccount.DomainName, "merakdemo.com", true) == 0)
				{
					return false;
				}
				MailMigratorParameters Parameters = MailMigratorParameters.GetMailMigratorParameters(DumpDescription);
				return Parameters.CanProcessDomain(MailAccount.DomainName);
			}
			return true;
		}
	}

	/// <summary>Mail Migration Abstract dumper</summary>
	public abstract class CDumper : MailDumper
	{
		/// <summary>method to be overriden</summary>
		abstract protected void doBeginDumpAccount(CMailAccount MailAccount);
		/// <summary>method to be overriden</summary>
		abstract protected void doEndDumpAccount();
		/// <summary>method to be overriden</summary>
		abstract protected void doDumpMessage(CMailMessage Message);

		/// <summary>Dumper</summary>
		public CDumper(DumpDescription DumpDescription)
			: base(DumpDescription)
		{
		}

		public void BeginDumpAccount(CMailAccount MailAccount)
		{
			doBeginDumpAccount(MailAccount);
		}

		public void EndDumpAccount()
		{
			doEndDumpAccount();
		}

		public void DumpMessage(CMailMessage Message)
		{
			doDumpMessage(Message);
		}

		protected void registerDumpFile(string FileName)
		{
		}
	}

	/// <summary>File Dumper for CDumpReader class</summary>
	public class CFileDumper : CDumper
	{
		/// <summary>
		/// Number for the next message file; it restarts at 1 for each account.
		/// </summary>
		private int m_msgCounter;
		private string m_accountDumpFolder;

		public CFileDumper(DumpDescription DumpDescription)
			: base(DumpDescription)
		{
			// ctor
		}

		protected override void doBeginDumpAccount(CMailAccount MailAccount)
		{
			m_msgCounter = 1;
			// Each account gets its own folder, so file names that restart at Msg1.msg do not
			// collide between accounts.
			m_accountDumpFolder = createUniqueFolderInDump();
			// The Account element is left open here and closed by doEndDumpAccount, so every begin
			// needs a matching end.
			CMailAccount.WriteMailAccount(MailAccount, DumpWriter, false);
		}

		protected override void doEndDumpAccount()
		{
			// end Account element
			DumpWriter.WriteEndElement();
		}

		private string GetMessageFileName()
		{
			return Path.Combine(m_accountDumpFolder, string.Format("Msg{0}.msg", m_msgCounter));
		}

		// Save message to file
		protected override void doDumpMessage(CMailMessage Message)
		{
			CMailMessage.WriteMailMessageToFile(Message, DumpWriter, GetMessageFileName(), DumpFolder);
			// Incremented after the write, so the first message is Msg1.msg, the second Msg2.msg,
			// and so on.
			m_msgCounter++;
		}
	}
}
