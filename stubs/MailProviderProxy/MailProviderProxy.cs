// Stand-in for the target panel's MailProviderProxy library: getMailProvider gives the panel's
// mail provider. The panel stand-in keeps mail in files under its root folder:
// <PRODUCT_ROOT_D>/mail/<domain>/<mailbox>/ per mailbox and <PRODUCT_ROOT_D>/mail/<domain>/lists/<list>
// (one member address a line) per mail list.
using System;
using System.IO;
using ForeignMigratorCore;
using PSA.mailmng;

namespace MailProviderProxy
{
	public class MailProviderProxy
	{
		private MailProviderProxy()
		{
		}

		public static IMailProvider getMailProvider()
		{
			return new FileMailProvider(Path.Combine(MigratorConfig.ZalnotorInstallDir, "mail"));
		}
	}

	internal class FileMailProvider : IMailProvider
	{
		private readonly string m_mailDir;

		public FileMailProvider(string mailDir)
		{
			m_mailDir = mailDir;
		}

		/// <summary>
		/// Creates the mailbox folder and extracts the mailbox's attachments archive into it.
		/// </summary>
		public void restoreMailBox(IRestoreNode node, string domainName, string mailName, bool restoreSettings, bool restoreContent)
		{
			string mailboxDir = Path.Combine(Path.Combine(m_mailDir, domainName), mailName);
			Directory.CreateDirectory(mailboxDir);
			node.extractDir("attachments " + mailName, Path.Combine(mailboxDir, "attachments"));
		}

		/// <summary>
		/// Writes the list's members (the email of its listmember children).
		/// </summary>
		public void restoreMailList(IRestoreNode node, string domainName, string listName)
		{
			string listsDir = Path.Combine(Path.Combine(m_mailDir, domainName), "lists");
			Directory.CreateDirectory(listsDir);
			using (StreamWriter writer = new StreamWriter(Path.Combine(listsDir, listName)))
			{
				for (IRestoreNode member = node.getFirstChild("listmember"); member != null; member = node.getNextChild())
					writer.WriteLine(member.getAttribute("email"));
			}
		}

		public bool hasFeature(MailProviderFeature feature)
		{
			return feature == MailProviderFeature.ListSuspending;
		}
	}
}
