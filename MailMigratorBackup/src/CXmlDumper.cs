/*
 * Writes each account and its messages straight into the single main dump file opened in the
 * constructor, with no separate message files. DoEndDumpAccount closes the innermost open element,
 * so messages written between begin and end fall inside the account.
 */
using System.Xml;

using MailMsgMigrMng;
using ForeignMigratorCore;

using MailMigratorCommon;

namespace MailMigratorBackup
{
	public class CXmlDumper: CDumper
	{
		private XmlTextWriter m_writer;

		public CXmlDumper(DumpDescription DumpDescription)
			: base(DumpDescription)
		{
			m_writer = CreateMainDumpFile();
		}

		public override void Close()
		{
			CloseMainDumpFile(m_writer);
			m_writer = null;
		}

		protected override void DoBeginDumpAccount (CMailAccount MailAccount)
		{
			CMailAccount.WriteMailAccount(MailAccount, m_writer, false);
		}

		protected override void DoEndDumpAccount ()
		{
			m_writer.WriteEndElement();
		}

		protected override void DoDumpMessage (CMailMessage Message)
		{
			CMailMessage.WriteMailMessage(Message, m_writer);
		}
	}
}
