/*
 * Collects the objects a restore inserts (clients, server objects, domains, mailboxes, mail lists,
 * databases) and turns them into utility scripts and custom actions on the shared
 * InplaceMigrationEnv when the database transaction is committed. CommitTransaction checks
 * integrity, generates scripts, runs custom action phases, moves files from the mapping, commits
 * the database and then runs non-transactional actions. When a phase throws, its catch block runs
 * undo phases on the environment and rethrows. After commit, the pending domains join the
 * committed list and mailbox attachment directories are gathered. RollbackTransaction empties the
 * pending queues and rolls back the database.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using ForeignMigratorCore.Logger;
using psabackup;
using psamaild = PSA.mailmng;
using psaobsolete;
using psacommon;

using ForeignMigratorCore;

namespace Restore76Exp
{
	public class TransactionHelper
	{
		private InplaceMigrationEnv m_env;
		/// <summary>
		/// Keys are source paths and values are destination paths; processFiles consumes the map
		/// and clears it.
		/// </summary>
		private StringDictionary m_fileMapping;

		public TransactionHelper(InplaceMigrationEnv env, StringDictionary fileMapping)
		{
			m_env = env;
			m_fileMapping = fileMapping;
		}

		#region Queues of inserted objects
		/// <summary>
		/// Pending client descriptors; generateClientsUtilityScript moves each one to
		/// m_commitedClients.
		/// </summary>
		private ArrayList m_insertedClients = new ArrayList();
		private ArrayList m_commitedClients = new ArrayList();
		private ArrayList m_insertedServerObjects = new ArrayList();
		private ArrayList m_commitedServerObjects = new ArrayList();
		private StringCollection m_insertedDomains = new StringCollection();
		private StringCollection m_commitedDomains = new StringCollection();
		/// <summary>
		/// Domain name to an ArrayList of mailbox ObjectDesc, filled by AddDomainMailbox and
		/// emptied by getAttachmentsDir.
		/// </summary>
		private Hashtable m_domainsMailboxes = new Hashtable();
		/// <summary>
		/// Domain name to a StringDictionary of mailbox name to attachments directory; it grows
		/// across commits and neither commit nor rollback clears it.
		/// </summary>
		private Hashtable m_domainAttachmentsDir = new Hashtable();
		private ArrayList m_mailListObjects = new ArrayList();
		protected ArrayList m_databaseObjects = new ArrayList();
		#endregion

		#region Properties
		public bool TransactionOpened
		{
			get
			{
				// Any nonzero transaction level counts as open.
				return (m_env.db.transLevel != 0);
			}
		}
		public Hashtable DomainAttachmentsDir
		{
			get
			{
				return m_domainAttachmentsDir;
			}
		}
		public StringCollection CommitedDomains
		{
			get
			{
				return m_commitedDomains;
			}
		}
		#endregion

		#region Public Methods
		public void BeginTransaction()
		{
			try
			{
				FileLog.AddRawLog("InplaceRestoreEngine::BeginTransaction begin");
				m_env.db.beginTrans();
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, true, true);
			}

		}
		public void CommitTransaction()
		{
			try
			{
				// Must run before generateClientsUtilityScript, because that method empties
				// m_insertedClients, which checkIntegrity reads.
				checkIntegrity();
				generateServerObjectsUtilityScript();
				generateClientsUtilityScript();
				generateMailListInfo();
				generateDatabaseInfo();
				// With Jet the database is committed here, before any actions run; other providers
				// commit later, after files are moved and the PreCommit actions succeed.
				if (m_env.db.providerName() == PSAMySQLDatabase.JetProvider)
				{
					// In case of MYSQL provider script will be executed outside the transaction.
					// In JET case is important for the proper creating of unique IDs.
					m_env.TaskProgress.disableCancel();
					m_env.db.commitTrans();
				}

				// executing commit scripts
				try
				{
					m_env.executeActions(CustomActionPhase.PreDomainCommit, CustomActionPhase.PostDomainCommit);
				}
				catch
				{
					m_env.TaskProgress.disableCancel();
					// Undo is bounded by the environment's last executed action id minus one.
					m_env.doUndoPhase(CustomActionPhase.PostDomainActions, m_env.lastExecutedActionId - 1);
					throw;
				}

				try
				{
					m_env.executeActions(CustomActionPhase.PreTransactionActions, CustomActionPhase.PreTransactionActions | CustomActionPhase.PostDomainActions);
				}
				catch
				{
					m_env.TaskProgress.disableCancel();
					m_env.doUndoPhase(CustomActionPhase.PostDomainActions);
					throw;
				}
				try
				{
					// Files are moved before the non-Jet commit; processFiles handles errors entry
					// by entry, so one failed move does not stop this block.
					processFiles();
					try
					{
						m_env.executeActions(CustomActionPhase.PreCommit, CustomActionPhase.PreCommit | CustomActionPhase.PreLastMinuteCommit);
					}
					catch
					{
						m_env.TaskProgress.disableCancel();
						m_env.doUndoPhase(CustomActionPhase.PreLastMinuteCommit, m_env.lastExecutedActionId);
						throw;
					}

					// commiting transaction
					// in MYSQL will be committed here!!!
					m_env.TaskProgress.disableCancel();
					if (m_env.db.providerName() != PSAMySQLDatabase.JetProvider)
					{
						m_env.db.commitTrans();
					}
					FileLog.AddRawLog("InplaceRestoreEngine::CommitTransaction changes commited to database");
				}
				catch
				{
					// Undoes the post-domain, post-transaction and last-minute phases in that
					// order before rethrowing.
					m_env.TaskProgress.disableCancel();
					m_env.doUndoPhase(CustomActionPhase.PostDomainActions);
					m_env.doUndoPhase(CustomActionPhase.PostTransactionActions);
					m_env.doUndoPhase(CustomActionPhase.PreLastMinuteUndo);
					// undo actions
					throw;
				}
				// These phases run after the commit and outside the inner undo handler, so a
				// failure here skips the undo phases and goes to the outer catch.
				m_env.executeActions(CustomActionPhase.PreLastMinuteCommitNotTransactional);
				m_env.executeActions(CustomActionPhase.PostLastMinuteCommitNotTransactional);
				m_env.clearActions();
				FileLog.AddRawLog("InplaceRestoreEngine::CommitTransaction end");
			}
			catch(ClientLimitExceededException)
			{
				// Rethrow the exception
				throw;
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, true, true);
			}
			// If Msc.HandleException returns, this still runs after a handled failure, and the
			// pending domains are recorded as committed either way.
			foreach (string domainName in m_insertedDomains)
			{
				// Prevents duplicates when the same domain is inserted in several transactions.
				if (!m_commitedDomains.Contains(domainName))
				{
					m_commitedDomains.Add(domainName);
				}
			}
			m_insertedDomains.Clear();

			getAttachmentsDir();
		}
		public void RollbackTransaction()
		{
			try
			{
				FileLog.AddRawLog("InplaceRestoreEngine::RollbackTransaction");
				// Only the pending queues are emptied; committed lists, m_domainAttachmentsDir and
				// m_fileMapping are left unchanged.
				m_insertedClients.Clear();
				m_insertedServerObjects.Clear();
				m_insertedDomains.Clear();
				m_domainsMailboxes.Clear();
				m_mailListObjects.Clear();
				m_databaseObjects.Clear();
				m_env.db.rollbackTrans();
				m_env.clearActions();
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, true, true);
			}
		}
		#endregion
		#region Object collection methods
		public void AddInsertedServerObject(ObjectDesc desc)
		{
			if (desc == null)
			{
				throw new ArgumentNullException("desc");
			}
			m_insertedServerObjects.Add(desc);
		}
		public void AddInsertedClientObject(ObjectDesc desc)
		{
			if (desc == null)
			{
				throw new ArgumentNullException("desc");
			}
			m_insertedClients.Add(desc);
		}

		/// <summary>
		/// Rejects both null and an empty domain name.
		/// </summary>
		public void AddInsertedDomain(string domainName)
		{
			if (domainName == null)
			{
				throw new ArgumentNullException("domainName");
			}
			if (domainName == string.Empty)
			{
				throw new ArgumentException("domainName");
			}
			m_insertedDomains.Add(domainName);
		}
		public void AddDomainMailbox(string domainName, ObjectDesc desc)
		{
			if (domainName == null)
			{
				throw new ArgumentNullException("domainName");
			}
			if (domainName == string.Empty)
			{
				throw new ArgumentException("domainName");
			}
			if (desc == null)
			{
				throw new ArgumentNullException("desc");
			}
			// The per-domain list is created the first time a mailbox is added for that domain.
			if (!m_domainsMailboxes.ContainsKey(domainName))
			{
				m_domainsMailboxes.Add(domainName, new ArrayList());
			}
			((ArrayList)m_domainsMailboxes[domainName]).Add(desc);
		}
		#endregion
		#region Private Methods
		/// <summary>
		/// Restores each recorded mailbox through the mail provider and stores the node's
		/// AttachmentsDir under its domain and mailbox name, then empties the mailbox map.
		/// </summary>
		private void getAttachmentsDir()
		{
			psamaild.IMailProvider provider = MailMigrProvider.getProvider();
			foreach (string domainName in m_domainsMailboxes.Keys)
			{
				StringDictionary mailBoxes = new StringDictionary();
				ArrayList mailboxDescListForDomain = (ArrayList)m_domainsMailboxes[domainName];
				foreach (ObjectDesc desc in mailboxDescListForDomain)
				{
					MailRestoreMigrNode node = new MailRestoreMigrNode(desc.m_xml);
					string mailboxName = ((mail)desc.m_obj).m_mail_name;
					provider.restoreMailBox(node, domainName, mailboxName, true, false);
					mailBoxes.Add(mailboxName, node.AttachmentsDir);
				}
				m_domainAttachmentsDir.Add(domainName, mailBoxes);
			}
			m_domainsMailboxes.Clear();
		}
		private void generateClientsUtilityScript()
		{
			using(m_env.TaskProgress.startTask("Generate utility script..."))
			{
				// Always takes the head of the queue; Remove then drops that first occurrence, so
				// the loop ends once every client is moved.
				while (m_insertedClients.Count != 0)
				{
					ObjectDesc clientObjDesc = (ObjectDesc)m_insertedClients[0];
					client cli = (client)clientObjDesc.m_obj;

					cli.createUtilsScript(m_env, clientObjDesc);
					foreach (ObjectDesc childObjDesc in clientObjDesc.m_childs)
					{
						// Only domain children get a script; other child objects are skipped.
						if (childObjDesc.m_obj is domain)
						{
							((domain)childObjDesc.m_obj).createUtilsScript(m_env, childObjDesc, cli);
						}
					}
					m_insertedClients.Remove(clientObjDesc);
					m_commitedClients.Add(clientObjDesc);
				}
			}
			FileLog.AddRawLog("InplaceRestoreEngine::CommitTransaction utility script generated");
		}
		private void generateServerObjectsUtilityScript()
		{
			using(m_env.TaskProgress.startTask("Generate server info utility script..."))
			{
				while (m_insertedServerObjects.Count != 0)
				{
					ObjectDesc objDesc = (ObjectDesc)m_insertedServerObjects[0];
					// Objects that are not misc get no script but are still moved to the committed
					// list.
					if (objDesc.m_obj is misc)
					{
						misc server = (misc)objDesc.m_obj;
						server.createUtilsScript(m_env, objDesc);
					}
					m_insertedServerObjects.Remove(objDesc);
					m_commitedServerObjects.Add(objDesc);
				}
			}
		}

		public void AddMailListInfo(MailListInfo maillistinfo)
		{
			if (maillistinfo == null)
			{
				throw new ArgumentNullException("maillistinfo");
			}
			m_mailListObjects.Add(maillistinfo);
		}

		private void generateMailListInfo()
		{
			for (int j = 0; j < m_mailListObjects.Count; ++j)
			{
				MailListInfo mailListInfo = (MailListInfo)m_mailListObjects[j];
				maillist mlist = mailListInfo.maillist.m_obj as maillist;
				// Each mail list gets a create action and a matching undo action that removes it.
				m_env.AddExecUtilAction(
					"Create maillist " + mlist.m_name + "@" + mailListInfo.domain,
					"listmng",
					"create " + psacommon.ExecUtils.escapeCmdArgument(mlist.m_name) + " " + psacommon.ExecUtils.escapeCmdArgument(mailListInfo.domain) + " " + psacommon.ExecUtils.escapeCmdArgument(mailListInfo.adminmail) + " quiet");
				m_env.AddExecUndoUtilAction(
					"Remove maillist " + mlist.m_name + "@" + mailListInfo.domain,
					"listmng",
					"remove " + psacommon.ExecUtils.escapeCmdArgument(mlist.m_name) + " " + psacommon.ExecUtils.escapeCmdArgument(mailListInfo.domain));
				PSA.mailmng.IMailProvider mailProvider = MailMigrProvider.getProvider();
				// Status "0" yields "on" and any other value yields "off"; for example m_status
				// "1" gives "turn <name> <domain> off".
				if (mailProvider.hasFeature(PSA.mailmng.MailProviderFeature.ListSuspending))
				{
					m_env.AddExecUtilAction(
						"Turn " + (mlist.m_status == "0" ? "on" : "off") + " maillist " + mlist.m_name + "@" + mailListInfo.domain,
						"listmng",
						"turn " + psacommon.ExecUtils.escapeCmdArgument(mlist.m_name) + " " + psacommon.ExecUtils.escapeCmdArgument(mailListInfo.domain) + " " + (mlist.m_status == "0" ? "on" : "off"));
				}
			}
			// Cleared so a later commit does not queue the same lists again.
			m_mailListObjects.Clear();
		}

		public void AddDatabaseInfo(ObjectDesc desc)
		{
			if (desc == null)
			{
				throw new ArgumentNullException("desc");
			}
			m_databaseObjects.Add(desc);
		}

		private void generateDatabaseInfo()
		{
			if (m_databaseObjects.Count > 0)
			{
				for (int j = 0; j < m_databaseObjects.Count; ++j)
				{
					ObjectDesc desc = (ObjectDesc)m_databaseObjects[j];
					// Entries that are not dsn objects are dropped without a script when the list
					// is cleared.
					dsn _dsn = desc.m_obj as dsn;
					if (_dsn != null)
					{
						_dsn.createUtilsScript(m_env, desc);
					}
				}
			}
			m_databaseObjects.Clear();
		}
		private void checkIntegrity()
		{
			FileLog.AddRawLog("InplaceRestoreEngine::CommitTransaction begin");
			// In in-place mode no integrity check is made at all.
			if (m_env.InPlaceMode)
			{
				FileLog.AddRawLog("InplaceRestoreEngine::CommitTransaction checkIntegrity skipped. Inplace mode");
				return;
			}
			using(m_env.TaskProgress.startTask("Check integrity..."))
			{
				ArrayList insertedClients = new ArrayList(m_insertedClients.Count);
				foreach(ObjectDesc desc in m_insertedClients)
				{
					insertedClients.Add(((client)desc.m_obj).m_login);
				}
				// Passes client logins and copies of the pending domain names.
				m_env.checkIntegrity(insertedClients, new ArrayList(m_insertedDomains));
			}
			FileLog.AddRawLog("InplaceRestoreEngine::CommitTransaction checkIntegrity passed");

		}

		private void processFiles()
		{
			m_env.addLog(string.Format("Process files... ({0} records in map)", m_fileMapping.Count));

			foreach(DictionaryEntry entry in m_fileMapping)
			{
				try
				{
					// Files are checked before directories; a key that is neither is skipped
					// silently.
					if (File.Exists((string)entry.Key))
					{
						moveFile((string)entry.Key, (string)entry.Value);
					}
					else if (Directory.Exists((string)entry.Key))
					{
						moveDirectory((string)entry.Key, (string)entry.Value);
					}
				}
				catch (Exception e)
				{
					// A failure on one entry is handled and the loop goes on to the next entry.
					Msc.HandleException(e, false, true);
				}
			}
			// Cleared so a second commit does not process the same paths again.
			m_fileMapping.Clear();
		}

		private void moveFile(string source, string destination)
		{
			try
			{
				// File.Copy not working correctly on SOLARIS if destination file already exist;
				// trying to avoid problems by deleting file with Move.
				if (!File.Exists(destination))
				{
					try
					{
						File.Move(source, destination);
						return;
					}
					catch
					{
						// continue
					}
				}
				File.Copy(source, destination, true);
			}
			catch (Exception e)
			{
				// Errors are only logged and never reach processFiles.
				FileLog.AddLog(string.Format("File copy from '{0}' to '{1}' skipped. Reason: {2}", source, destination, e.Message));
			}
		}

		private void moveDirectory(string source, string destination)
		{
			try
			{

				// Tries a single directory move first; on failure or an existing destination, the
				// contents are merged file by file.
				if (!Directory.Exists(destination))
				{
					try
					{
						Directory.Move(source, destination);
						return;
					}
					catch
					{
						// continue
					}
				}

				// Checked again because a failed move leaves the destination absent.
				if (!Directory.Exists(destination))
				{
					Directory.CreateDirectory(destination);
				}

				// Files are moved one by one into the destination, so source directories remain
				// and may end up empty.
				string[] files = Directory.GetFiles(source);
				foreach (string file in files)
				{
					moveFile(file, Path.Combine(destination, Path.GetFileName(file)));
				}

				string[] dirs = Directory.GetDirectories(source);
				foreach (string dir in dirs)
				{
					// Recurses into each subdirectory, keeping its name under the destination.
					moveDirectory(dir, Path.Combine(destination, Path.GetFileName(dir)));
				}
			}
			catch (Exception e)
			{
				// Errors are logged and not rethrown, so a failure in a subdirectory does not stop
				// the parent's loop.
				FileLog.AddLog(string.Format("Directory copy from '{0}' to '{1}' skipped. Reason: {2}", source, destination, e.Message));
			}
		}
		#endregion
	}
}
