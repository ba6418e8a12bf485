/*
 * Restores stored messages to an account by sending them through an SMTP server, and checks that
 * an account exists with VRFY. On connect it waits for the 220 greeting. An account check resets
 * any open session with RSET, says HELO and tries VRFY first with the domain-qualified user name,
 * then with the bare one. A restore runs the account check, then MAIL FROM, RCPT TO (with the same
 * two-name fallback), DATA and the message body ending in a lone dot. Every step reads one reply
 * line through the CheckAnswer overloads, which throw when the reply does not begin with an
 * expected code.
 */
using System;

using MailMsgMigrMng;

namespace TCPmailsrvprovider
{
	public class CSMTPMaiSrvProvider : TCPMailSrvProvider
	{
		/// <summary>
		/// Both account checking and message restoring are offered, against localhost on port 25 by
		/// default.
		/// </summary>
		public CSMTPMaiSrvProvider() : base(MailSrvProviderFlags.CheckAccount | MailSrvProviderFlags.RestoreMessages, "localhost", MigrTcpClient.STDPORT_SMTP)
		{
			
		}

		public override string IdString
		{
			get
			{
				return "SMTP";
			}
		}

		public override bool Available
		{
			get { return true; }
		}

		private const string A_220 = "220";
		private const string A_354 = "354";
		private const string A_250 = "250";
		private const string A_551 = "551";

		/// <summary>
		/// Takes the text after the 220 code as the version string, so "220 mail ready" gives "mail
		/// ready"; any other reply means no SMTP server was found.
		/// </summary>
		protected override bool GetInstalled(string ServerAnswer)
		{
			if (ServerAnswer.StartsWith(A_220))
			{
				this.m_VersionString = ServerAnswer.Substring(A_220.Length, ServerAnswer.Length - A_220.Length).Trim();
				return true;
			}
			return false;
		}

		protected override bool DoCheckAccount(CMailAccount MailAccount)
		{
			// An open session is reset with RSET so that a half-finished transaction does not
			// carry over into the new HELO; if the reset fails the link is dropped before
			// CheckConnected(true) is called.
			if (this.Connected)
			{
				try
				{
					MailLogger.Debug("Reset"); 
					this.EmptyReciveBuffer();
					this.SendLine("RSET");
					this.CheckAnswer();
				}
				catch(Exception exc)
				{
					MailLogger.Error("Can not reset", exc.Message);
					this.Disconnect();
				}
			}
			this.CheckConnected(true);
			string s = string.Format("HELO {0}", System.Environment.MachineName);
			MailLogger.Debug("Say hello", s);
			this.SendLine(s);
			this.CheckAnswer();
			this.EmptyReciveBuffer();
			MailLogger.Debug("Hello Ok");
			//verify account
			s = string.Format("VRFY {0}", MailAccount.UserNameWithDomain);			
			MailLogger.Debug("Vrfy with domain", s);
			this.SendLine(s);
			try
			{
				// A 551 reply is accepted as well as 250, so an address the server reports as not
				// local still counts as verified.
				this.CheckAnswer(new string[]{A_250, A_551});
			}
			catch(Exception exc)
			{
				MailLogger.Debug("Vrfy with domain failed", exc.Message);
				//re try with
				if (MailAccount.UserName != MailAccount.UserNameWithDomain)
				{
					s = string.Format("VRFY {0}", MailAccount.UserName);			
					MailLogger.Debug("Vrfy with UserName", s);
					this.SendLine(s);
					try
					{
						this.CheckAnswer(new string[]{A_250, A_551});
					}
					catch(Exception exc1)
					{
						MailLogger.Debug("Vrfy with UserName failed", exc1.Message);
						return false;
					}
				}
				else return false;
			}
			MailLogger.Debug("Vrfy ok");
			return true;
		}

		protected override void DoRestoreMessage(CMailAccount MailAccount, CMailMessage MailMessage)
		{
			// The account check also leaves the session past HELO, so MAIL FROM can follow
			// directly.
			if (!this.CheckAccount(MailAccount))
			{
				throw new MailSrvProviderAccounException("CheckAccount failed");
			}

			CRfc822Reader rfcr = new CRfc822Reader();
			rfcr.MailMessage = MailMessage;
			
			MailLogger.Debug( "Try get From");
			string sender = rfcr.From;
			int p = sender.IndexOf('<');
			int p1 = sender.IndexOf('>');
			if (p >=0 && p1 <0 || p1> 0 && p <0 || p >= 0 && p>=p1)
			{
				sender = string.Empty;
			}
			if (p >= 0 && p1 > 0)
			{
				sender = sender.Substring(p+1, p1 - p -  1);
			}
			// An empty sender falls back to the account user name; either way the result is
			// wrapped in angle brackets.
			if (sender==string.Empty) sender = MailAccount.UserName;

			sender = sender = '<' + sender + '>';
			
			string s = string.Format("MAIL FROM:{0}", sender);
			MailLogger.Debug("Send From", s);

			this.SendLine(s);
			this.CheckAnswer();
			MailLogger.Debug("From Ok");
			s = string.Format("RCPT TO:<{0}>", MailAccount.UserNameWithDomain);
			MailLogger.Debug("Rcpt with domain", s);
			this.SendLine(s);
			try
			{
				this.CheckAnswer();				
			}
			catch(Exception exc)
			{
				MailLogger.Error("RCPT with domain failed", exc.Message);
				// Same fallback as for VRFY; if both forms fail, the last server error is rethrown
				// inside an account exception.
				if (MailAccount.UserName != MailAccount.UserNameWithDomain)
				{
					s = string.Format("RCPT TO:<{0}>", MailAccount.UserName);
					MailLogger.Debug( "Rcpt with UserName", s);
					this.SendLine(s);
					try
					{
						this.CheckAnswer();				
					}
					catch(Exception exc1)
					{
						MailLogger.Error("RCPT with UserName failed", exc1.Message);
						//renew error
						throw new MailSrvProviderAccounException("RCPT failed", exc1);
					}
				}
				else
				{
					//renew error
					throw new MailSrvProviderAccounException("RCPT failed", exc);
				}
			}
			MailLogger.Debug("Rcpt Ok");
			MailLogger.Debug("Data ");
			this.SendLine("DATA");
			// After DATA the server must answer 354 before the body may be sent.
			this.CheckAnswer(A_354);
			MailLogger.Debug("Data Ok");
			MailLogger.Debug("Send body");
			// Body lines are streamed straight to the socket; EndRead runs in finally so the
			// reader is released even if a send fails.
			int h = rfcr.BeginRead();
			try
			{
				byte[] ba;
				while ((ba = rfcr.ReadByteLine(true, false, false))!=null)
				{
					this.SendBytes(ba);
				}
			}
			finally
			{
				rfcr.EndRead(h);
			}
			
			// A line holding only a dot ends the data, and the server must confirm the message
			// with 250.
			this.SendLine(".");
			this.CheckAnswer();
			MailLogger.Debug("Send body Ok");
		}

		protected override void DoConnect()
		{
			base.DoConnect ();
			// The greeting must be 220; anything left after it is discarded so later replies line
			// up with their commands.
			this.CheckAnswer(A_220);			
			this.EmptyReciveBuffer();
		}

		protected override void DoDisconnect()
		{
			MailLogger.Debug("Quit "); 
			// QUIT is sent and pending input drained before handing over to the base disconnect.
			this.SendLine("QUIT");
			this.EmptyReciveBuffer();		
			base.DoDisconnect ();
		}

		public void CheckAnswer()
		{
			CheckAnswer(A_250);
		}

		/// <summary>
		/// Reads exactly one reply line and compares only its leading characters with the expected
		/// code.
		/// </summary>
		public void CheckAnswer(string waitanswer)
		{
			string answer = this.ReadLine();
			if (!answer.StartsWith(waitanswer))
			{
				throw new MailSrvProviderServerException("Error! Server answer " + answer);
			}
		}

		/// <summary>
		/// Succeeds on the first code the reply starts with; an empty array always throws.
		/// </summary>
		public void CheckAnswer(string[] waitanswer)
		{
			string answer = this.ReadLine();
			for(int i=0; i<waitanswer.Length; i++)
			{
				if (answer.StartsWith(waitanswer[i]))
				{
					return;
				}
			}
			throw new MailSrvProviderServerException("Error! Server answer " + answer);
		}
	}
}
