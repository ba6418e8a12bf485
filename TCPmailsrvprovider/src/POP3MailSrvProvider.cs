/*
 * Backs up the messages of an account from a POP3 server. Login reads the greeting, then sends
 * USER and PASS, and every reply must start with +OK or a MailSrvProviderServerException carrying
 * that step's message is thrown. The message count comes from STAT, and each message is fetched by
 * its zero-based number: UIDL supplies the name it is stored under and RETR its text. The text is
 * collected line by line until the closing dot line, loaded into a CRfc822MailMessage and given to
 * the dumper.
 */
using System;

using MailMsgMigrMng;

namespace TCPmailsrvprovider
{
	public class POP3MailSrvProvider : TCPMailSrvBackupProvider
	{
		/// <summary>
		/// Offers backup and account checking against localhost on port 110 by default.
		/// </summary>
		public POP3MailSrvProvider() : base(MailSrvProviderFlags.BackupMessages | MailSrvProviderFlags.CheckAccount, "localhost", MigrTcpClient.STDPORT_POP3)
		{
		}

		public override string IdString
		{
			get
			{
				return "POP3";
			}
		}

		public override bool Available
		{
			get { return true; }
		}

		private const string A_OK = "+OK";

		/// <summary>
		/// For a greeting such as "+OK POP3 ready" the version string becomes "POP3 ready".
		/// </summary>
		protected override bool GetInstalled(string ServerAnswer)
		{
			if (ServerAnswer.StartsWith(A_OK))
			{
				this.m_VersionString = ServerAnswer.Substring(A_OK.Length, ServerAnswer.Length - A_OK.Length).Trim();
				return true;
			}
			return false;
		}

		protected override void DoLogin(CMailAccount MailAccount)
		{
			base.DoLogin (MailAccount);
			
			this.ReadAnswer(true, "Server helo failed");			
			this.EmptyReciveBuffer();
			this.SendLine(string.Format("USER {0}", MailAccount.UserName));
			this.ReadAnswer(true, "User name failed");
			this.SendLine(string.Format("PASS {0}", MailAccount.UserPassword));
			this.ReadAnswer(true, "Login failed");
		}

		protected override void DoLogout()
		{
			// QUIT is sent and pending input drained before the base logout runs.
			this.SendLine("QUIT");
			this.EmptyReciveBuffer();
			base.DoLogout ();
		}

		protected string  ReadAnswer(bool Check, string InfoMsg)
		{
			string s = this.ReadLine();
			if (Check)
			{
				this.CheckAnswer(s, true, InfoMsg);
			}
			return s;
		}

		/// <summary>
		/// Returns whether the reply starts with +OK; when RaiseError is set a failure throws
		/// instead, prefixed with InfoMsg when one is given.
		/// </summary>
		protected bool CheckAnswer(string ServerAnswer, bool RaiseError, string InfoMsg)
		{
			bool Ok = ServerAnswer.StartsWith(A_OK);
			if (!Ok)
			{
				if (RaiseError)
				{
					if (InfoMsg != null)
					{
						ServerAnswer = string.Format("{0}. Server answer {1}", InfoMsg, ServerAnswer);
					}
					throw new MailSrvProviderServerException(ServerAnswer);
				}
			}
			return Ok;
		}

		protected override int DoGetMessagesCount()
		{
			this.SendLine("STAT");
			string[] ws = this.ParseAnswer(this.ReadAnswer(true, "Get message count failed"));
			// A STAT reply like "+OK 3 1200" splits into three words, so the count is 3.
			return int.Parse(ws[1]);
		}

		protected override void DoReadMessage(int MessageNumber, CDumper Dumper)
		{
			// POP3 numbers messages from 1, so the zero-based MessageNumber is increased by one.
			this.SendLine(string.Format("UIDL {0}", MessageNumber+1));
			string[] ws = this.ParseAnswer(this.ReadAnswer(true, "UIDL message failed"));
			string msgname = null;
			// A UIDL reply such as "+OK 1 abc" carries the unique id as its third word; with two
			// words or fewer the second word is used.
			if (ws.Length <= 2)
			{
				msgname = ws[1];
			}
			else
			{
				msgname = ws[2];
			}


			this.SendLine(string.Format("RETR {0}", MessageNumber + 1));
			ws = this.ParseAnswer(this.ReadAnswer(true, "Read message failed"));
			int l = -1;
			// A RETR reply such as "+OK 1200 octets" gives the length; if it cannot be parsed l
			// stays -1 and the end line is looked for on every line.
			try
			{
				l = int.Parse(ws[1]);
			}
			catch(Exception exc)
			{
				MailLogger.Warning("Get message length failed", exc.Message);
			}
			int count = 0;
			System.IO.MemoryStream ms = new System.IO.MemoryStream();

			while(true)
			{
				byte[] buf = this.ReadByteLine(false);
				// The terminator is checked only once the counted bytes reach the announced
				// length; it is a dot followed by CRLF, three bytes, since ReadByteLine keeps the
				// line end.
				if (l<0 || count >= l)
				{
					if (buf.Length == 3 && buf[0]==0x2E)
					{
						MailLogger.Debug("End row found.");
						CRfc822MailMessage msg = new CRfc822MailMessage(msgname);
						ms.Position = 0;
						msg.LoadBodyFromStream(ms);
						MailLogger.Debug("Dump message");
						Dumper.DumpMessage(msg);
						MailLogger.Debug("Dump message Ok");				
						break;
					}					
				}
				// A line that begins with a dot came dot-stuffed (RFC 1939): the added dot is dropped.
				int skip = (buf.Length > 0 && buf[0] == 0x2E) ? 1 : 0;
				ms.Write(buf, skip, buf.Length - skip);
				count += buf.Length - skip;
			}	

			MailLogger.Debug( string.Format("Input message Len = {0}, internal count = {1}", l, count));
		}

		/// <summary>
		/// Splits on single spaces, so repeated spaces yield empty words.
		/// </summary>
		protected string[] ParseAnswer(string SeverAnswer)
		{
			return SeverAnswer.Split(' ');
		}
	}	
}
