// Stand-in for the target panel's PSA.mailmng library: the interfaces through which the restore
// hands mailboxes and mail lists to the panel's mail provider.
using System;

namespace PSA.mailmng
{
	public enum MailProviderFeature
	{
		ListSuspending
	}

	/// <summary>
	/// One node of the object being restored (a mailbox, a mail list) with its attributes,
	/// children and archives.
	/// </summary>
	public interface IRestoreNode
	{
		void extractDir(string arcName, string toDir);
		void extractFile(string arcName, string toFile);
		IRestoreNode getFirstChild(string name);
		IRestoreNode getNextChild();
		string getAttribute(string name);
	}

	public interface IMailProvider
	{
		void restoreMailBox(IRestoreNode node, string domainName, string mailName, bool restoreSettings, bool restoreContent);
		void restoreMailList(IRestoreNode node, string domainName, string listName);
		bool hasFeature(MailProviderFeature feature);
	}
}
