/*
 * Backs up and restores mailboxes over IMAP4 using tagged commands on the inherited TCP
 * connection. Login resets the command counter and folder state, then either accepts a PREAUTH
 * greeting or sends LOGIN. Backup lists the folders once and walks them through m_currentFolder;
 * the base loop then counts each folder with SELECT and downloads each message with FETCH. Restore
 * reuses a live session when it can, finds or creates the target folder, and uploads the message
 * with APPEND. SendCommand must be followed by ReadAnswers or a FETCH read before the next
 * command, because both read responses against the current tag.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;
using System.Text;
using System.Net.Sockets;
using MailMsgMigrMng;
using Translator = MailMsgMigrMng.Translator;
using ForeignMigratorCore;

namespace TCPmailsrvprovider
{
	public class IMAP4MailSrvBackupProvider : TCPMailSrvBackupProvider
	{
		/// <summary>
		/// Untagged greeting prefixes that GetInstalled accepts; A_OK1 is the status word expected
		/// after the tag of a successful command.
		/// </summary>
		const string A_OK = "* OK";
		const string A_PREAUTH = "* PREAUTH";
		const string A_OK1 = "OK";
		private string[] m_folders;
		private int m_commandID;
		private int m_currentFolder;
		private string m_folderDelemiter;

		public IMAP4MailSrvBackupProvider() : base(  MailSrvProviderFlags.BackupMessages 
													   | MailSrvProviderFlags.RestoreMessages 
													   | MailSrvProviderFlags.CheckAccount, "localhost", 143)
		{
		}


		public override string IdString
		{
			get
			{
				return "IMAP4";
			}
		}

		public override bool Available
		{
			get
			{
				return true;
			}
		}
		
		public override int Priotity
		{
			get
			{
				return  16;
			}
		}
		
		/// <summary>
		/// For a greeting such as "* OK ready", the text after the prefix ("ready") becomes the
		/// version string; any other greeting means no IMAP server was found.
		/// </summary>
		protected override bool GetInstalled(string ServerAnswer)
		{
			if(ServerAnswer.StartsWith(A_OK) )
			{
				m_VersionString = ServerAnswer.Substring(A_OK.Length, ServerAnswer.Length - A_OK.Length).Trim();
				return true;
			}
			if(ServerAnswer.StartsWith(A_PREAUTH) )
			{
				m_VersionString = ServerAnswer.Substring(A_PREAUTH.Length, ServerAnswer.Length - A_PREAUTH.Length).Trim();
				return true;
			}
			return false;
		}
		
		protected bool IsPreauthStirng(string ServerAnswer)
		{
			return ServerAnswer.StartsWith(A_PREAUTH);
		}
		
		/// <summary>
		/// Escapes backslashes first and then double quotes, so their escapes are not escaped
		/// twice; for example a"b becomes "a\"b" and null becomes "".
		/// </summary>
		private static string QuoteString(string Value)
		{
			if(Value == null) Value = String.Empty;
			return "\"" + Value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}
		
		/// <summary>
		/// Resetting m_commandID to 1 means the first tag sent in the session is ABCD_2, because
		/// SendCommand increments before sending.
		/// </summary>
		protected override void DoLogin(CMailAccount MailAccount)
		{
			m_folders = null;
			m_currentFolder = 0;
			m_commandID = 1;
			base.DoLogin(MailAccount);
			// The server greeting is read here; a PREAUTH greeting means the session is already
			// authenticated, so LOGIN is skipped.
			string answer = ReadLine();
			if(!IsPreauthStirng(answer))
			{
				EmptyReciveBuffer();
				SendCommand(String.Format("LOGIN {0} {1}", QuoteString(MailAccount.UserName), QuoteString(MailAccount.UserPassword)));
				try
				{
					string[] Res = ReadAnswers("Login failed");
				}
				catch(Exception exc)
				{
					MailLogger.HandleException(exc, false,  true);
					// A failed login is retried once with the domain-qualified user name, but only
					// when it differs from the plain name, ignoring case; otherwise the first
					// failure is rethrown.
					if(String.Compare(MailAccount.UserName, MailAccount.UserNameWithDomain, true) != 0)
					{
						EmptyReciveBuffer();
						SendCommand(String.Format("LOGIN {0} {1}", QuoteString(MailAccount.UserNameWithDomain), QuoteString(MailAccount.UserPassword)));
						string[] Res = ReadAnswers("Login failed");
					}
					else
						throw(exc);
				}
			}
		}
		
		
		/// <summary>
		/// Returns the selectable folder names from LIST, storing the hierarchy delimiter from the
		/// first entry that quotes one. Inside each name the delimiter is replaced by a marker, and
		/// INBOX is used when no folder qualifies.
		/// </summary>
		protected string[]  LoadFolders()
		{
			ArrayList t = new ArrayList();
			SendCommand("LIST \"\" *");
			string[] FolderNames = ReadAnswers("Get folders list failed!");
			m_folderDelemiter = String.Empty;
			for(int i = 0; i < FolderNames.Length; i++)
			{
				if(FolderNames[i].StartsWith("* LIST") )
				{
					
					// Scans back from the end to find the start of the name. For `* LIST () "/"
					// "Sent Items"` the trailing quote sets Quted, so inner spaces are kept, and n
					// stops before the opening quote; the token then keeps its quotes. An unquoted
					// name ends at the last space.
					bool Quted = false;
					string TempName = FolderNames[i].Trim();
					int n = TempName.Length - 1;
					for(; n >= 0; n--)
					{
						if(TempName[n] == '\"')
						{
							if(n == TempName.Length - 1)
								Quted = true;
							else
							{
								n--;
								break;
							}
						}
						if(TempName[n] == ' ' && !Quted) break;
					}
					
					string Token = TempName.Substring(n + 1,  TempName.Length - n - 1);
					
					if(m_folderDelemiter == String.Empty)
					{

						string Delimiter = String.Empty;
						Quted = false;
						// Collects the characters between the nearest pair of quotes to the left
						// of the name, which gives "/" in the example above.
						for(int j = n; j >= 0; j--)
						{
							if(TempName[j] == '\"')
							{
								if(Quted) break;
								Quted = true;
								continue;
							}							
							if(Quted)
								Delimiter = TempName[j] + Delimiter;
						}
						if(Delimiter != String.Empty)
							m_folderDelemiter = Delimiter;
					}
					
					// The \noselect search covers only the text before the name, so a folder whose
					// own name contains that word is not dropped.
					if(TempName.ToLower().IndexOf("\\noselect", 0, n) <= 0)
					{
						if(m_folderDelemiter != String.Empty)
							Token = Token.Replace(m_folderDelemiter, "<?FolderDelimiter?>");
						t.Add(Token);
					}
				}
			}
			if(t.Count == 0) t.Add("INBOX");
			return t.ToArray(typeof(string)) as string[];
		}
		
		protected void  SendCommand(string Command)
		{
			m_commandID++;
			SendLine( CurrentCommand() + ' ' + Command );
		}
		
		protected string CurrentCommand()
		{
			return String.Format("ABCD_{0}", m_commandID);
		}
		/// <summary>
		/// Collects every line up to and including the one that starts with the current tag, then
		/// throws unless that line reports OK.
		/// </summary>
		protected string[] ReadAnswers(string InfoMsg)
		{
			ArrayList t = new ArrayList();
			string Command = CurrentCommand();
			string Command1 = Command + ' ' + A_OK1;
			string str;
			do
			{
				str = ReadLine();
				t.Add(str);
			}
			while(!str.StartsWith(Command) );
			
			CheckAnswer(str, true, InfoMsg);
			return t.ToArray(typeof(string)) as string[];
		}
		
		protected bool CheckAnswer(byte[] ServerAnswer, bool RaiseError, string InfoMsg)
		{
			return CheckAnswer(new string(Encoding.ASCII.GetChars(ServerAnswer )), RaiseError, InfoMsg );
		}
		
		/// <summary>
		/// Spaces are removed before the prefix test, so "ABCD_7 OK done" matches "ABCD_7OK".
		/// </summary>
		protected bool CheckAnswer(string ServerAnswer, bool RaiseError, string InfoMsg)
		{
			string ServerAnswer1 =  ServerAnswer.Replace(" ", String.Empty);
			string Command = CurrentCommand() + A_OK1;
			bool Res = ServerAnswer1.StartsWith(Command);
			if(!Res && RaiseError)
			{
				if(InfoMsg != null)
					ServerAnswer = string.Format("{0}. Server answer {1}", InfoMsg, ServerAnswer );
				throw new MailSrvProviderServerException(ServerAnswer);
			}
			return Res;
		}

		/// <summary>
		/// True when the raw line starts with the current tag and is longer than the tag itself;
		/// used to find the end of a FETCH literal.
		/// </summary>
		protected bool IsAnswer(byte[] data)
		{
			byte[] Cmd = Encoding.ASCII.GetBytes(CurrentCommand() );
			if(data.Length > Cmd.Length)
			{
				for(int i = 0; i < Cmd.Length; i++) 
					if(data[i] != Cmd[i]) return false;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Returns "INBOX" whenever the folder list is unset or the index is out of range,
		/// including the -1 that findFolder returns.
		/// </summary>
		protected string CurrentFolder(bool Native)
		{
			if(m_folders != null	
				&& m_currentFolder >= 0 && m_currentFolder < m_folders.Length
				)
			{
				string s = m_folders[m_currentFolder];
				if(Native)
					s = CIMAP4MailMessage.MakeFolderName(s, m_folderDelemiter);
				return s;
			}
			return "INBOX";
		}
		
		/// <summary>
		/// Counts the messages in the current folder by selecting it and parsing the untagged
		/// EXISTS line; for example "* 42 EXISTS" gives 42. An error while formatting the log
		/// message is only logged, so it cannot stop the SELECT.
		/// </summary>
		protected override int DoGetMessagesCount()
		{
			MailLogger.Debug("Select folder " + CurrentFolder(false) + " native " + CurrentFolder(true));
			SendCommand("SELECT " + CurrentFolder(true));
			try
			{
				MailLogger.Info(Translator.Format("SELECT_IMAP_FOLDER", 
					Encoding.UTF7.GetString(Encoding.ASCII.GetBytes(CIMAP4MailMessage.MakeFolderName(CurrentFolder(false), @"\") ) ), 
					LoginAccount.UserName, DisplayName));
			}
			catch(Exception exc)
			{
				MailLogger.Error("IMAP4MailClient::DoGetMessagesCount() UTF-7 encoding", exc);
			}
			string[] Res = ReadAnswers("Select folder failed.");
			for(int i = 0; i  < Res.Length; i++)
			{
				
				if(Res[i].IndexOf("EXISTS") > 0 && Res[i][0] == '*')
				{
					string SExists = Res[i].Replace('*', ' ');
					SExists = SExists.Replace("EXISTS", String.Empty).Trim();
					return int.Parse(SExists );
				}
			}
			
			throw new MailSrvProviderException("Can not determine message count");
		}
		
		/// <summary>
		/// Each folder is read in turn by setting m_currentFolder before calling the base loop. A
		/// folder error is registered and counted unless CanCotinueWork rejects it; one summary
		/// exception is thrown after all folders are done.
		/// </summary>
		protected override void  DoReadMessages(CDumper Dumper)
		{
			m_folders = LoadFolders();
			for(int i = 0; i < m_folders.Length; i++)
			{
				MailLogger.Debug("Found folder " + m_folders[i]);
			}
			int ErrorCount = 0;
			m_currentFolder = 0;
			while(m_currentFolder < m_folders.Length)
			{
				try
				{
					base.DoReadMessages(Dumper);
				}
				catch(Exception exc)
				{
					MailLogger.Error("IMAP4MailSrvBackupProvider::DoReadMessages", exc);
					if(CanCotinueWork(exc) == false)
						throw exc;
					MailLogger.RegisterError(exc);
					ErrorCount++;
				}
				m_currentFolder++;
			}
			
			if(ErrorCount > 0)
				throw new MailSrvProviderException(Translator.Format(
					"ERR_LOADING_MESSAGES", 					
					LoginAccount.UserName, this.DisplayName));

		}
		
		/// <summary>
		/// IMAP sequence numbers start at 1, so the zero-based index is shifted by one.
		/// </summary>
		protected override void  DoReadMessage(int MessageNumber, CDumper Dumper)
		{
			SendCommand("FETCH " + (MessageNumber+ 1).ToString() + " (UID FLAGS RFC822)" );
			string Cmd = CurrentCommand();
			string Cmd1 = Cmd + ' ' + A_OK1;
			
			int LineNumber = 0;
			bool Finded = false;
			MemoryStream MMessage = new MemoryStream();
			int MessageLen = -1;
			int Readed = 0;

			string UID = null;
			CIMAP4MailMessageFlags Flags = 0;
			
			while(true)
			{
				LineNumber++;
				byte[] Line = ReadByteLine(false);
				// The untagged first line carries the metadata. For `* 1 FETCH (UID 5 FLAGS
				// (\Seen) RFC822 {1234}` this yields UID "5", flags from the text between '(' and
				// ')', and a length of 1234 from the first run of digits after RFC822. A parse
				// failure only logs a warning and leaves the length at -1.
				if(LineNumber == 1 && Line.Length > 0 && Line[0] == '*')
				{	
					//Get message len
					try
					{
						string Req = new string(Encoding.ASCII.GetChars(Line) );
						int i = Req.IndexOf("UID", 0, Req.Length);
						if(i > 0)
						{
							UID = String.Empty;
							while(i < Req.Length && Req[i] != ' ') i++;
							while(i < Req.Length && Req[i] == ' ') i++;
							while(i < Req.Length && Req[i] != ' ') 
							{
								UID += Req[i];
								i++;
							}
							MailLogger.Debug("Message UID=" + UID );
						}
						i = Req.IndexOf("FLAGS", 0, Req.Length);
						if(i >= 0)
						{
							while(i < Req.Length && Req[i] != '(') i++;
							int i1 = i;
							while(i < Req.Length && Req[i] != ')') i++;
							if(Req[i] == ')' && i1 < i)
							{
								Flags = CIMAP4MailMessage.GetMailMessageFlagsFromString(Req.Substring(i1, i-i1));
							}
							MailLogger.Debug("Message Flags=" + Flags.ToString());
						}
						i = Req.IndexOf("RFC822", 0, Req.Length);
						if(i < 0) i = Req.IndexOf("BODY", 0, Req.Length);
						else
							i += 6;
						if(i > 0)
						{
							string s = String.Empty;
							bool Test = false;
							for(; i < Req.Length; i++)
							{
								if(Char.IsNumber(Req, i))
								{
									Test = true;
									s += Req[i];
								}
								else if(Test)
								{
									MessageLen = int.Parse(s);
									MailLogger.Debug("Message Len=" + MessageLen.ToString() );
									break;
								}
							}
						}
					}
					catch(Exception exc)
					{
						MailLogger.Warning("Get message length failed", exc.Message);
					}
					MailLogger.Debug("Start row skipped");
					continue;
				}

				// The end of the message is accepted only after a line ending in ')' plus two more
				// bytes, and only once the expected length has been read or was never known. If
				// the next line is not tagged, it belongs to the body and the search restarts.
				if(Finded)
				{
					if(MessageLen < 0 || Readed >= MessageLen)
					{
						if(IsAnswer(Line))
						{
							MailLogger.Debug("End row found. Check for Ok");
							CheckAnswer(Line, true, "Fetch message failed");
							MailLogger.Debug("Ok answered");
							// Removes the last three bytes, the ')' and the line ending that the
							// end-of-message test matched, so only the message itself is stored.
							MMessage.SetLength(MMessage.Length - 3);

							CIMAP4MailMessage MailMessage = new CIMAP4MailMessage(UID);
							MailMessage.FolderName = CurrentFolder(false);
							MailMessage.MailMessageFlags = Flags;
							MMessage.Position = 0;

							MailMessage.LoadBodyFromStream(MMessage);
							MailLogger.Debug("Dump message");
							Dumper.DumpMessage(MailMessage);
							MailLogger.Debug("Dump message Ok");

							return;
						}
						Finded = false;
					}
				}
				if(Line.Length >= 3 && Line[Line.Length - 3] == ')') Finded = true;
				
				MMessage.Write(Line, 0, Line.Length);
				Readed += Line.Length;
			}
		}

		/// <summary>
		/// Case-insensitive lookup that also matches stored names wrapped in matching single or
		/// double quotes; returns -1 when nothing matches.
		/// </summary>
		private int findFolder(string FolderName)
		{
			FolderName = ForeignMigratorCore.Parser.UnQuoteString(FolderName);
			
			if(m_folders != null && m_folders.Length > 0)
			{
				for(int i = 0; i < m_folders.Length; i++)
				{
					if(string.Compare(m_folders[i], FolderName, true) == 0)
						return i;
				
					if(m_folders[i].Length > 0)
						if(m_folders[i][0] == '\"' || m_folders[i][0] =='\'')
							if(m_folders[i][m_folders[i].Length - 1] == m_folders[i][0] && 
								FolderName.Length == m_folders[i].Length - 2 &&
								string.Compare(m_folders[i], 1, FolderName, 0,  m_folders[i].Length - 2, true) == 0
								)
								return i;
				}
			}
			return -1;
		}

		private CMailAccount m_lastMailAccount = null;

		/// <summary>
		/// A new login is done when the account differs from the last one or the link is down.
		/// Otherwise NOOP checks the session, and a failure there causes a fresh login.
		/// </summary>
		private void tryLogin(CMailAccount MailAccount)
		{
			if(m_lastMailAccount == null || 
				m_lastMailAccount != MailAccount || 
				!Connected)
			{
				Login(MailAccount);
				m_lastMailAccount = MailAccount;
				return;
			}
			try
			{
				SendCommand("NOOP");
				ReadAnswers("Noop failed!");
			}
			catch(Exception exc)
			{
				MailLogger.IgnoreError(exc);
				Login(MailAccount);
				m_lastMailAccount = MailAccount;
			}
		}
		protected override void DoRestoreMessage(CMailAccount MailAccount, CMailMessage MailMessage) 
		{
			bool AddFolder = false;
			tryLogin(MailAccount);
			try
			{
				if(m_folders == null)
					m_folders = LoadFolders();
				
				string FolderName = "INBOX";
				string Flags = string.Empty;
				if(MailMessage is CIMAP4MailMessage)
				{
					CIMAP4MailMessage IMAPMessage = (CIMAP4MailMessage)MailMessage;
					if(IMAPMessage.FolderName != string.Empty)
						FolderName = IMAPMessage.FolderName;
					Flags = IMAPMessage.MailMessageFlagsToString();
				}

				// A missing folder is created and added to the cached list so CurrentFolder can
				// resolve it. If CREATE fails, the index stays -1 and the message goes to INBOX.
				m_currentFolder = findFolder(FolderName);
				if(m_currentFolder < 0)
				{
					SendCommand("CREATE " +  CIMAP4MailMessage.MakeFolderName(FolderName, m_folderDelemiter));
					MailLogger.Debug("Try to create IMAP folder", CIMAP4MailMessage.MakeFolderName(FolderName, m_folderDelemiter));
					try
					{
						ReadAnswers("Create folder failed.");
						ArrayList t = new ArrayList();
						t.AddRange(m_folders);
						t.Add(FolderName);
						m_folders = t.ToArray(typeof(string)) as string[];
						m_currentFolder = findFolder(FolderName);
						AddFolder = true;
					}
					catch(Exception exc)
					{
						MailLogger.Error(string.Format("Cannot create IMAP folder '{0}' [{1}].", FolderName,  exc.Message));
						FolderName = "INBOX";
					}

				}

				if(Flags != string.Empty)
					Flags = "(" + Flags + ")" + ' ';
				// Announces a literal of the message size, for example `APPEND INBOX (\Seen)
				// {1024}`, before the raw bytes are sent.
				SendCommand(String.Format("APPEND {0} {1}{{{2}}}", CurrentFolder(true), Flags, MailMessage.AsRfc822.Length));
				
				// Waits for the server's reply to the APPEND line, in 10 ms steps, up to the
				// configured delay. When that delay is 0 and a provider with a certain id is
				// registered, 100 ms is used instead.
				int Delay = MailMigratorConfig.ImapSendDelay;
				if(Delay == 0 && MailSrvProvider.GetProvider("SmarterMail", true) != null)
					Delay = 100;
				
				while(!GetDataAvailable() && Delay > 0 )
				{
					Thread.Sleep(10);

					Delay -= 10;
					MailLogger.Debug("Imap send delay");
				}
				SendBytes(MailMessage.AsRfc822);
				SendLine(String.Empty);
				ReadAnswers("Append message.");
			}
			catch(Exception exc) 
			{
				// Clearing the remembered account forces the next restore to log in again instead
				// of reusing a session in an unknown state.
				m_lastMailAccount = null;
				throw exc;
			}
			finally
			{
				if(AddFolder)
				{
					// Dropping the cached list after a folder was created makes the next restore
					// reload it from the server.
					m_folders = null;
				}
			}
		}

	}
}
