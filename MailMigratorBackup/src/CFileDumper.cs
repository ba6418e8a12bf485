/*
 * Dumps accounts into the main dump file and writes each message to its own file in a numbered
 * per-account folder. Begin and end calls bracket each account on the shared root writer, with
 * messages written in between, and Close finishes the main file.
 */
using System.Xml;
using System.IO;

using MailMsgMigrMng;
using ForeignMigratorCore;

using MailMigratorCommon;

namespace MailMigratorBackup
{
	public class CFileDumper: CDumper
	{
		private int m_msgCounter;
		private int m_accuntCounter;
		private XmlTextWriter m_rootWriter;

		public CFileDumper(DumpDescription DumpDescription)
			: base(DumpDescription)
		{
			m_accuntCounter = 0;
			m_rootWriter = CreateMainDumpFile();
		}

		public override void Close()
		{
			CloseMainDumpFile(m_rootWriter);
			m_rootWriter = null;
		}

		protected override void DoBeginDumpAccount (CMailAccount MailAccount)
		{
			// Message numbering restarts at 1 for each account, and the account counter is raised
			// before the folder is made, so the first account's first message goes to Account1 as
			// Msg1.msg.
			m_msgCounter = 1;
			m_accuntCounter++;
			Directory.CreateDirectory(GetAccountFolder());
			CMailAccount.WriteMailAccount(MailAccount, m_rootWriter, false);
		}

		protected override void DoEndDumpAccount ()
		{
			// This closes the innermost element still open on the shared root writer, so it must
			// be called once for each DoBeginDumpAccount.
			m_rootWriter.WriteEndElement();
		}

		private string GetAccountFolder()
		{
			return Path.Combine(DumpFolder, string.Format("Account{0}", m_accuntCounter));
		}

		private string GetMessageFileName ()
		{
			return Path.Combine(GetAccountFolder() , string.Format("Msg{0}.msg", m_msgCounter));
		}

		protected override void DoDumpMessage (CMailMessage Message)
		{
			CMailMessage.WriteMailMessageToFile(Message, m_rootWriter, GetMessageFileName (), DumpFolder);
			m_msgCounter++;
		}

	}
}
