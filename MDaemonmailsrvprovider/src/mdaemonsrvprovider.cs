/*
 * Migrates accounts and stored messages out of an MDaemon mail server by driving its MDUserCOM COM
 * objects through late-bound reflection calls, and writes restored messages back into mailbox
 * folders as .msg files. The constructor resolves the COM types once into static fields, and
 * Installed reports whether all of them resolved. Account backup walks the user list, then derives
 * aliases and mailing lists from the accounts it just added. Message backup locates a user's mail
 * directory, reads each .msg file with IMAP flags taken from the folder's Imap.mrk, and recurses
 * into *.IMAP subfolders.
 */
using System;
using MailMsgMigrMng;
using System.IO;
using System.Collections;
using System.Reflection;

namespace MDaemonmailsrvprovider
{
	public class MDaemonsrvprovider : MailSrvProvider
	{
		/// <summary>
		/// Static, so the counter is shared by every instance and keeps rising across restore
		/// calls; it is the numeric part of names built by getMessageFileName.
		/// </summary>
		static int m_messageCount = 1;
		/// <summary>
		/// Only the length of this name is used: it caps how many bytes of an Imap.mrk record are
		/// read as a file name.
		/// </summary>
		const string m_maxFilename = "md5000000000000038.msg";

		/// <summary>
		/// Resolved once, on the first construction, and then shared; any of these stays null when
		/// its ProgID is not registered, which makes Installed false.
		/// </summary>
		private static Type m_users;
		private static Type m_userInfo;
		private static Type m_listInfo;
		private static Type m_listMemberInfo;

		public MDaemonsrvprovider() :
			base(MailSrvProviderFlags.BackupAccounts |
			MailSrvProviderFlags.BackupMessages |
			MailSrvProviderFlags.RestoreMessages |
			MailSrvProviderFlags.CheckAccount)
		{
			// The check runs only on m_users, so the four lookups run together on the first
			// construction and are not repeated afterwards.
			if (m_users == null)
			{

				m_users = Type.GetTypeFromProgID("MDUserCOM.MDUser");
				m_userInfo = Type.GetTypeFromProgID("MDUserCOM.MDUserInfo");
				m_listInfo = Type.GetTypeFromProgID("MDUserCOM.MDList");
				m_listMemberInfo = Type.GetTypeFromProgID("MDUserCOM.MDListMember");
			}
		}

		public override bool Installed
		{
			get
			{
				return 
					m_users != null &&
					m_userInfo != null &&
					m_listInfo != null &&
					m_listMemberInfo != null;
			}
		}
		public override string IdString { get { return "MDaemon"; } }
		public override string Version
		{
			get { return "x.x"; }
		}

		public override string DisplayName
		{
			get {
				return string.Format("{0} v.{1}", IdString, Version); 
			}
		}

		public override int Priotity
		{
			get
			{
				return 30;
			}
		}

		public override void CloseObjects()
		{
			
		}

		/// <summary>
		/// Each call makes a fresh MDUser COM object, and LoadUserDll must succeed before the
		/// object is used. A false result throws instead of returning a half-initialised object.
		/// </summary>
		private object getUsersObject()
		{
			object users = Activator.CreateInstance( m_users );

			bool bres = (bool)users.GetType().InvokeMember("LoadUserDll",
				BindingFlags.InvokeMethod | BindingFlags.Default,
				null, users, null);
			if (!bres)
			{
				throw new MailSrvProviderException("Load user dll failed!");
			}

			return users;
		}

		protected override void DoBackupAccounts(CAccountMng AccountMng)
		{
			MailLogger.Debug("MDaemonsrvprovider::DoBackupAccounts");
			try
			{
				// Records where this run's accounts start, so processAliases matches wildcards
				// only against accounts added by the user loop below.
				int nStartPostion = AccountMng.Count;

				object users = getUsersObject();
				int mailBoxHandle = (int)users.GetType().InvokeMember("FindFirst",
					BindingFlags.InvokeMethod | BindingFlags.Default,
					null, users, null);

				object [] par = null;
				// FindFirst and FindNext return -1 once no mailbox is left, which ends the loop.
				while (mailBoxHandle != -1)
				{
					try
					{
						object userInfo = Activator.CreateInstance(m_userInfo);

						par = new object[1];
						par[0] = userInfo;
						// The info object is first initialised through InitUserInfo and then
						// filled for this handle by GetUserInfo; properties are read only after
						// both calls.
						users.GetType().InvokeMember("InitUserInfo",
							BindingFlags.InvokeMethod | BindingFlags.Default,
							null, users, par );

						par = new object[2];
						par[0] = mailBoxHandle;
						par[1] = userInfo;
						users.GetType().InvokeMember("GetUserInfo",
							BindingFlags.InvokeMethod | BindingFlags.Default,
							null, users, par);

						string strMail = m_userInfo.InvokeMember("Email",
							BindingFlags.GetProperty | BindingFlags.Default,
							null, userInfo, null) as string;

						string strDomain = m_userInfo.InvokeMember("Domain",
							BindingFlags.GetProperty | BindingFlags.Default,
							null, userInfo, null) as string;

						string strPwd = m_userInfo.InvokeMember("Password",
							BindingFlags.GetProperty | BindingFlags.Default,
							null, userInfo, null) as string;

						// A password that begins with a backslash is stored as an empty string,
						// because the real password is unknown for that account.
						if (strPwd.StartsWith("\\"))
						{
							MailLogger.Warning(string.Format("Account {0} used NT authentification. Password is unknown!", strMail));
							strPwd = String.Empty;
						}						

						CMailAccount Account = AccountMng.Add(strMail, strPwd, strDomain);
						LogAccountFound(Account);

						int quota = (int)m_userInfo.InvokeMember("MaxDiskSpace",
							BindingFlags.GetProperty | BindingFlags.Default,
							null, userInfo, null);
						// Integer division, so a MaxDiskSpace of 2500 becomes a quota of 2 and
						// anything below 1000 becomes 0.
						Account.MailQuota = quota/1000;

						string strForwarding = m_userInfo.InvokeMember("FwdAddress",
							BindingFlags.GetProperty | BindingFlags.Default,
							null, userInfo, null) as string;
						// The forward list is comma-separated and each piece is added as it
						// stands, without trimming. ForwardEnabled is set only when an address is
						// present.
						if (strForwarding != null && strForwarding != string.Empty)
						{
							Account.ForwardEnabled = 0 != (int)m_userInfo.InvokeMember("IsForwarding",
								BindingFlags.GetProperty | BindingFlags.Default,
								null, userInfo, null);
							
							foreach (string s in strForwarding.Split(','))
							{
								Account.AddForward(s);
							}
						}
					}
					catch(Exception exc)
					{
						// A failing user is logged and skipped. The loop still advances, because
						// FindNext is called outside this try block.
						MailLogger.Error("MDaemonsrvprovider::DoBackupAccounts", exc.Message);
					}
					par = new object[1];
					par[0] = mailBoxHandle;
					mailBoxHandle = (int)users.GetType().InvokeMember("FindNext",
						BindingFlags.InvokeMethod | BindingFlags.Default,
						null, users, par );
				}

				users.GetType().InvokeMember("FindClose",
					BindingFlags.InvokeMethod | BindingFlags.Default,
					null, users, null);

				// Aliases run before lists and after FindClose; the index range covers only the
				// accounts added above.
				processAliases(AccountMng, users, nStartPostion, AccountMng.Count);
				processLists(AccountMng, users);
			}
			catch (Exception exc)
			{
				// Any failure outside the per-user block, such as the COM object not loading, is
				// wrapped and rethrown.
				throw new MailSrvProviderException("MDaemonsrvprovider::DoBackupAccounts failed", exc);
			}
		}

		/// <summary>
		/// Turns server aliases into accounts. An alias that points to an existing account becomes
		/// a mail alias of that account; any other alias becomes a group account that forwards to
		/// its target. Errors are logged and not rethrown, so one bad item ends processing of the
		/// remaining aliases.
		/// </summary>
		private void processAliases(CAccountMng AccountMng, object users, int startidx, int endIdx)
		{
			MailLogger.Debug("MDaemonsrvprovider::processAliases");
			try
			{
				Type aliasInfo = Type.GetTypeFromProgID("MDUserCOM.MDAlias");
				if (aliasInfo == null)
				{
					throw new Exception("Can not create type MDUserCOM.MDAlias");
				}

				object aliases = Activator.CreateInstance( aliasInfo );

				aliasInfo = Type.GetTypeFromProgID("MDUserCOM.MDAliasItem");
				if (aliasInfo == null)
				{
					throw new Exception("Can not create type MDUserCOM.MDAliasItem");
				}

				object aliasItem = Activator.CreateInstance( aliasInfo );

				// GetFirstAlias and GetNextAlias refill the same aliasItem each time and return
				// false when no alias is left.
				bool bres = (bool)aliases.GetType().InvokeMember("GetFirstAlias",
					BindingFlags.InvokeMethod | BindingFlags.Default,
					null, aliases, new object[1] { aliasItem });

				while (bres)
				{
					string alias = aliasItem.GetType().InvokeMember("Alias",
						BindingFlags.GetProperty | BindingFlags.Default,
						null, aliasItem, null) as string;

					string email = aliasItem.GetType().InvokeMember("Email",
						BindingFlags.GetProperty | BindingFlags.Default,
						null, aliasItem, null) as string;

					// An alias is kept only if it has no '?' or '*' and both the alias and the
					// target contain '@' after the first character. An alias that starts with '@'
					// gives IndexOf 0 and is skipped.
					if (alias.IndexOf('?') < 0 &&
						alias.IndexOf('*') < 0 &&
						alias.IndexOf('@') > 0 &&
						email.IndexOf('@') > 0)
					{
						CMailAccount Account = AccountMng.Find(alias, null);
						// A real (non-group) account of the same name wins, and the alias is
						// skipped; an existing group only gains forwards.
						if (Account == null || Account.IsGroup)
						{
							// A '*' in the target makes it a glob over the user names added in
							// this run. For example, a target of "a*" forwards the alias to every
							// such user whose name starts with "a", ignoring case.
							if (email.IndexOf('*') >= 0)
							{
								MailLogger.Debug(string.Format("Address '{0}' with willcards. Find members", email));
								for (int i = startidx; i < endIdx; ++i)
								{
									// The alias's own account is never added as a forward to
									// itself.
									if (AccountMng[i] != Account)
									{
										// The target email is matched as a glob against the whole
										// user name: '*' stands for any text.
										if (System.Text.RegularExpressions.Regex.IsMatch(AccountMng[i].UserName, "\\A" + System.Text.RegularExpressions.Regex.Escape(email).Replace("\\*", ".*") + "\\z",
											System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline |
											System.Text.RegularExpressions.RegexOptions.IgnoreCase))
										{
											// The group is created only when the first match is
											// found, so a wildcard that matches nobody creates no
											// account.
											if (Account == null)
											{
												Account = AccountMng.Add(alias, string.Empty, null);
												Account.IsGroup = true;
												Account.ForwardEnabled = true;
											}
											Account.AddForward(AccountMng[i].UserName);
										}
									}
								}
							}
							else
							{
								if (Account == null)
								{
									// The target is a known account, so the alias is attached to
									// it as an extra address rather than made a separate group.
									Account = AccountMng.Find(email, null);
									if (Account != null)
									{
										Account.AddMailAlias(alias);
									}
									else
									{
										Account = AccountMng.Add(alias, string.Empty, null);
										Account.IsGroup = true;
										Account.ForwardEnabled = true;
										Account.AddForward(email);
									}
								}
								else
								{
									Account.AddForward(email);
								}
							}
						}
						else
						{
							MailLogger.Debug(string.Format("Alias '{0}' is present account so skipped!", alias));
						}
					}
					else
					{
						MailLogger.Debug(string.Format("Alias '{0}'='{1}' will be skipped because contains wildcards or has errors", alias, email));
					}

					bres = (bool)aliases.GetType().InvokeMember("GetNextAlias",
						BindingFlags.InvokeMethod | BindingFlags.Default,
						null, aliases, new object[1] { aliasItem });

				}
			}
			catch (Exception exc)
			{
				MailLogger.HandleException(exc, false, true); 
			}
		}

		/// <summary>
		/// Adds each server mailing list as an account, with its password, moderator address and
		/// member addresses. Errors are logged and stop the remaining lists.
		/// </summary>
		private void processLists(CAccountMng AccountMng, object users)
		{
			MailLogger.Debug("MDaemonsrvprovider::processLists");
			try
			{
				object [] pars = new object[1];
				// Marks the single argument as by-reference, so GetMailingLists can write an array
				// of list names into pars[0].
				ParameterModifier	mod = new ParameterModifier(1);
				mod[0] = true;
				ParameterModifier[] mods = new ParameterModifier[1] { mod };

				users.GetType().InvokeMember("GetMailingLists",
					BindingFlags.InvokeMethod | BindingFlags.Default,
					null, users, pars, mods, null, null);

				// If the call leaves no array in pars[0], no lists are added.
				Array arrList = pars[0] as Array;
				if (arrList != null)
				{
					foreach (string mailList in arrList)
					{
						MailLogger.Debug(mailList);

						object listInfo = Activator.CreateInstance(m_listInfo);
						users.GetType().InvokeMember("InitListInfo",
							BindingFlags.InvokeMethod | BindingFlags.Default,
							null, users, 
							new object[2] { listInfo, mailList });

						string listName = m_listInfo.InvokeMember("ListName",
							BindingFlags.GetProperty | BindingFlags.Default,
							null, listInfo, null) as string;
						string password = m_listInfo.InvokeMember("ListPassword",
							BindingFlags.GetProperty | BindingFlags.Default,
							null, listInfo, null) as string;
						string adminMail = m_listInfo.InvokeMember("ModeratorEmail",
							BindingFlags.GetProperty | BindingFlags.Default,
							null, listInfo, null) as string;
						if (adminMail != null && adminMail != string.Empty)
						{
							// The moderator text is cut before the first '(' that is not at index
							// 0. For "x (name)" this leaves "x " with its trailing space.
							int nIdx = adminMail.IndexOf('(');
							if (nIdx > 0)
							{
								adminMail = adminMail.Substring(0, nIdx);
							}
						}

						CMailAccount account = AccountMng.Add(listName, password, null);
						LogMailListFound(account);
						account.SetMailListAdminMail(adminMail);
						account.MailListEnabled = true;

						object mailListMemberInfo = Activator.CreateInstance(m_listMemberInfo);
						// GetFirstMember and GetNextMember refill the same member object and
						// return false once all members have been read.
						bool bres = (bool)m_listInfo.InvokeMember("GetFirstMember",
							BindingFlags.InvokeMethod | BindingFlags.Default,
							null, listInfo, new object[1] { mailListMemberInfo });
						while (bres)
						{
							string listEmail = m_listMemberInfo.InvokeMember("EMail",
								BindingFlags.GetProperty | BindingFlags.Default,
								null, mailListMemberInfo, null) as string;

							account.AddMailListAddress(listEmail);

							bres = (bool)m_listInfo.InvokeMember("GetNextMember",
								BindingFlags.InvokeMethod | BindingFlags.Default,
								null, listInfo, new object[1] { mailListMemberInfo });
						}
					}
				}
			}
			catch (Exception exc)
			{
				MailLogger.HandleException(exc, false, true); 
			}
		}

		/// <summary>
		/// Returns true when the server resolves the account's full address to a mailbox handle;
		/// the handle is released with GetFree before returning.
		/// </summary>
		protected override bool DoCheckAccount(CMailAccount MailAccount)
		{
			object users = getUsersObject();

			int mailBoxHandle = (int)users.GetType().InvokeMember("GetByEmail",
				BindingFlags.InvokeMethod | BindingFlags.Default,
				null, users, new object [] { MailAccount.UserNameWithDomain } );

			if (mailBoxHandle != -1)
			{
				users.GetType().InvokeMember("GetFree",
					BindingFlags.InvokeMethod | BindingFlags.Default,
					null, users, new object [] { mailBoxHandle });
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Uses the same lookup and fill sequence as account backup, reads MailDir, and releases
		/// the handle. Returns null when the address is not found.
		/// </summary>
		private string getMailAccountDir(CMailAccount MailAccount)
		{
			object users = getUsersObject();

			int mailBoxHandle = (int)users.GetType().InvokeMember("GetByEmail",
				BindingFlags.InvokeMethod | BindingFlags.Default,
				null, users, new object [] { MailAccount.UserNameWithDomain } );
			if (mailBoxHandle != -1)
			{
				object userInfo = Activator.CreateInstance(m_userInfo);

				object [] par = new object[1];
				par[0] = userInfo;
				users.GetType().InvokeMember("InitUserInfo",
					BindingFlags.InvokeMethod | BindingFlags.Default,
					null, users, par );

				par = new object[2];
				par[0] = mailBoxHandle;
				par[1] = userInfo;
				users.GetType().InvokeMember("GetUserInfo",
					BindingFlags.InvokeMethod | BindingFlags.Default,
					null, users, par);

				string mailDir = m_userInfo.InvokeMember("MailDir",
					BindingFlags.GetProperty | BindingFlags.Default,
					null, userInfo, null) as string;

				users.GetType().InvokeMember("GetFree",
					BindingFlags.InvokeMethod | BindingFlags.Default,
					null, users, new object [] { mailBoxHandle });

				return mailDir;
			}
			return null;
		}

		protected override void DoBackupMessages(CMailAccount MailAccount, CDumper Dumper)
		{
			string mailDir = getMailAccountDir(MailAccount);
			// A missing or empty directory throws an account-level exception, and no messages are
			// read.
			if (mailDir != null && mailDir != string.Empty && Directory.Exists(mailDir))
			{
				int nErrors = 0;
				int nMessages = 0;
				try
				{
					// The counters are passed by reference through the whole folder recursion, so
					// they hold totals for the account.
					loadMessages(MailAccount, null, Dumper, mailDir, ref nMessages, ref nErrors);
				}
				catch(Exception exc)
				{
					MailLogger.HandleException(exc, false, true);
				}

				LogMessageCount(nMessages, MailAccount);

				// Per-message failures do not stop the traversal; they are counted, and one
				// exception is raised after all messages have been read and the count has been
				// logged.
				if (nErrors > 0)
				{
					throw new MailSrvProviderException(Translator.Format("ERR_ACOUNT_HAS_ERROR", MailAccount));
				}
			}
			else
			{
				throw new MailSrvProviderAccounException(string.Format("Mailbox {0} path not found!",
					MailAccount.DisplayName));
			}
		}

		/// <summary>
		/// Maps each lower-cased message file name to a flag byte taken from Imap.mrk. A missing
		/// file gives an empty table, and read errors are logged and leave whatever was collected
		/// so far.
		/// </summary>
		Hashtable loadImapFlags(string path)
		{
			Hashtable table = new Hashtable();
			path = Path.Combine(path, "Imap.mrk");
			if (File.Exists(path))
			{
				try
				{
					using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
					{
						byte [] buf = new byte[36];
						// A file no larger than one 36-byte record is ignored entirely, including
						// a file of exactly 36 bytes.
						if (fs.Length > buf.Length)
						{
							// The count of whole records sets the start so that the leftover
							// leading bytes are skipped. A 100-byte file gives 2 records, starts
							// at 28, and reads records at 28 and 64.
							long pos = fs.Length/buf.Length;
							fs.Position = fs.Length - pos*buf.Length;
							while (fs.Read(buf, 0, buf.Length) == buf.Length)
							{
								string fname = string.Empty;
								// The name runs up to the first zero byte, capped at the length of
								// m_maxFilename.
								for (int i = 0; i < m_maxFilename.Length && buf[i] != 0; ++i)
								{
									fname += Convert.ToChar(buf[i]);
								}
								fname = fname.ToLower();
								// When a name repeats, the first record in the file keeps its
								// flags.
								if (!table.ContainsKey(fname))
								{
									// Offset 23 of each record holds the flag byte that
									// getImapFlagsFromByte decodes.
									table.Add(fname, buf[23]);
								}
							}
						}
					}
				}
				catch(Exception exc)
				{
					MailLogger.HandleException(exc, false, true);
				}
			}
			return table;
		}

		/// <summary>
		/// Only four bits are read and all others are ignored. For example, 0x30 gives Answered and
		/// Seen, and 0x02 gives Deleted.
		/// </summary>
		CIMAP4MailMessageFlags getImapFlagsFromByte(byte flag)
		{
			CIMAP4MailMessageFlags f = (CIMAP4MailMessageFlags)0;

			if ((flag & 0x02) != 0)
				f |= CIMAP4MailMessageFlags.Deleted;

			if ((flag & 0x08) != 0)
				f |= CIMAP4MailMessageFlags.Flagged;

			if ((flag & 0x10) != 0)
				f |= CIMAP4MailMessageFlags.Answered;

			if ((flag & 0x20) != 0)
				f |= CIMAP4MailMessageFlags.Seen;

			return f;
		}

		/// <summary>
		/// Reads every .msg file in path into the dumper and then recurses into each *.IMAP
		/// subdirectory. imapPath is null only at the mailbox root, where messages go to INBOX.
		/// </summary>
		void loadMessages(CMailAccount MailAccount, string imapPath, CDumper Dumper, string path, ref int msgCount, ref int errCount)
		{
			MailLogger.Debug("Read folder "+path);
			Hashtable imapTable = loadImapFlags(path);
			foreach (string file in Directory.GetFiles(path, "*.msg"))
			{
				try
				{
					// The count rises before the read, so a failed message still gets a number,
					// and that number is the one reported as failed.
					++msgCount;
					CheckBreak();

					using (FileStream fs = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Read))
					{
						// The message is named by its file name without extension, and the flag
						// lookup uses the lower-cased file name so it matches the keys from
						// loadImapFlags.
						CIMAP4MailMessage msg = new CIMAP4MailMessage(Path.GetFileNameWithoutExtension(file));
						if (imapPath == null)
						{
							msg.SetFolderName("INBOX");
						}
						else
						{
							msg.SetFolderName(imapPath);
						}
						if (imapTable.ContainsKey(Path.GetFileName(file).ToLower()))
						{
							msg.MailMessageFlags = getImapFlagsFromByte((byte)imapTable[Path.GetFileName(file).ToLower()]);
						}
						fs.Position = 0;
						msg.LoadBodyFromStream(fs);

						Dumper.DumpMessage(msg);
						LogMessageReaded(msgCount, MailAccount);
					}
				}
				catch(Exception exc)
				{
					LogReadMessageFailed(msgCount, MailAccount);
					MailLogger.Error("MDaemonsrvprovider::loadMessages",exc.Message);
					++errCount;
				}
			}
			string [] dirs = Directory.GetDirectories(path, "*.IMAP");
			foreach (string dir in dirs)
			{
				// A direct child of the root, or any folder named "inbox" at any depth, restarts
				// the path under INBOX instead of nesting below the current imapPath. The folder
				// name is the directory's without its ".IMAP".
				if (imapPath == null || string.Compare(Path.GetFileNameWithoutExtension(dir), "inbox", true) == 0)
				{
					loadMessages(MailAccount, Path.Combine("INBOX", Path.GetFileNameWithoutExtension(dir)), Dumper, dir, ref msgCount, ref errCount);
				}
				else
				{
					loadMessages(MailAccount, Path.Combine(imapPath, Path.GetFileNameWithoutExtension(dir)), Dumper, dir, ref msgCount, ref errCount);
				}
			}			
		}

		/// <summary>
		/// A message with a UID that matches an existing UID-named file is logged as a duplicate
		/// and skipped. Otherwise the message is always written under a new counter-based name.
		/// Nothing happens when the account has no mail directory.
		/// </summary>
		protected override void DoRestoreMessage(CMailAccount MailAccount, CMailMessage MailMessage)
		{
			string mailDir = getMailAccountDir(MailAccount);
			if (mailDir != null && mailDir != string.Empty)
			{
				if (!Directory.Exists(mailDir))
				{
					Directory.CreateDirectory(mailDir);
				}

				string fullname = null;
				if (MailMessage.HasUID)
				{
					fullname = Path.Combine(mailDir, MailMessage.GetValidFileNameUID())+".msg";
					if (MailMessage.CompareMessages(fullname))
					{
						MailMessage.LogDuplicateMessage(MailAccount);
						return;
					}
				}
				fullname = Path.Combine(mailDir, getMessageFileName());
				// The static counter only moves forward when a name is taken, so a later call
				// first finds the file written earlier and then advances past it.
				while (File.Exists(fullname))
				{
					m_messageCount++;
					fullname = Path.Combine(mailDir, getMessageFileName());
				}
				
				// CreateNew throws instead of overwriting if the file appears between the
				// existence check and this call.
				using (FileStream fs = new FileStream(fullname, FileMode.CreateNew))
				{
					byte [] buffer = MailMessage.AsRfc822;
					fs.Write(buffer, 0, buffer.Length);
				}
			}
		}

		/// <summary>
		/// Left-pads with '0' up to len; a longer string is returned unchanged. For example, "7"
		/// with len 10 gives "0000000007".
		/// </summary>
		private string getString(string s, int len)
		{
			while (s.Length < len)
				s = '0'+s;
			return s;
		}

		private string getMessageFileName()
		{
			// With the counter at 1, this gives "imp0000000001.msg".
			return "imp"+getString(m_messageCount.ToString(), 10)+".msg";
		}

		protected override void doStopMailServer()
		{
			stopMailServerService("MDaemon");
		}
	}
}
