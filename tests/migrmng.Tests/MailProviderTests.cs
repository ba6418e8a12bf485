using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using MailMsgMigrMng;
using TCPmailsrvprovider;
using Xunit;

namespace migrmng.Tests
{
	/// <summary>
	/// The TCP providers against the dovecot stand-in (stubs/mail/setup.part: 127.0.0.1:143/110).
	/// </summary>
	public class MailProviderTests
	{
		/// <summary>
		/// Keeps every dumped message in a list so the tests can inspect them. The account begin
		/// and end hooks do nothing.
		/// </summary>
		private class Collector : CDumper
		{
			public readonly List<CMailMessage> Messages = new List<CMailMessage>();
			public Collector() : base(null) { }
			protected override void doBeginDumpAccount(CMailAccount MailAccount) { }
			protected override void doEndDumpAccount() { }
			protected override void doDumpMessage(CMailMessage Message) { Messages.Add(Message); }
		}

		private static T provider<T>(T p) where T : TCPMailSrvProvider
		{
			p.ServerName = "127.0.0.1";
			return p;
		}

		private static List<CMailMessage> backup(MailSrvProvider p, string user, string password)
		{
			Collector c = new Collector();
			p.BackupMessages(new CMailAccount(user, password, null), c);
			return c.Messages;
		}

		private static CMailMessage bySubject(List<CMailMessage> messages, string subject)
		{
			// The trailing CRLF is part of the match, so a subject that only starts with the given
			// text does not match. Returns null when no message matches.
			return messages.Find(m => text(m).Contains("Subject: " + subject + "\r\n"));
		}

		private static string text(CMailMessage m)
		{
			return Encoding.UTF8.GetString(m.AsRfc822);
		}

		[Fact]
		public void Pop3BackupUndoesDotStuffing()
		{
			CMailMessage m = bySubject(backup(provider(new POP3MailSrvProvider()), "anna@mailone.test", "anna-pw"), "Dots and umlauts");
			Assert.NotNull(m);
			// On the wire POP3 doubles each leading dot, so "..two dots" arrives as "...two dots"
			// and a lone "." arrives as "..". Without undoing this, the message text would differ
			// or end early.
			Assert.Contains("\r\n.one dot\r\n..two dots\r\n.\r\nGr\u00fc\u00dfe aus K\u00f6ln\r\n", text(m));
		}

		[Fact]
		public void Imap4KeepsFoldersAndFlagsAndAppendsByteLiterals()
		{
			List<CMailMessage> anna = backup(provider(new IMAP4MailSrvBackupProvider()), "anna@mailone.test", "anna-pw");
			CIMAP4MailMessage seen = (CIMAP4MailMessage)bySubject(anna, "Seen and flagged");
			CIMAP4MailMessage answered = (CIMAP4MailMessage)bySubject(anna, "Answered in a folder");
			CIMAP4MailMessage umlauts = (CIMAP4MailMessage)bySubject(anna, "Dots and umlauts");
			// This is exact equality, so any extra flag the server reports fails the check.
			Assert.Equal(CIMAP4MailMessageFlags.Seen | CIMAP4MailMessageFlags.Flagged, seen.MailMessageFlags);
			Assert.Equal("Projects", answered.FolderName);
			Assert.Equal(CIMAP4MailMessageFlags.Answered | CIMAP4MailMessageFlags.Seen, answered.MailMessageFlags);

			// APPEND into a fresh folder of another mailbox: the literal counts bytes, not characters.
			string folder = "Restored" + Guid.NewGuid().ToString("N");
			// The new folder and new flags show that the restore uses the message's own values,
			// not the values it was backed up with.
			umlauts.FolderName = folder;
			umlauts.MailMessageFlags = CIMAP4MailMessageFlags.Flagged | CIMAP4MailMessageFlags.Draft;
			CMailAccount ben = new CMailAccount("ben@mailone.test", "ben-pw", null);
			try
			{
				provider(new IMAP4MailSrvBackupProvider()).RestoreMessage(ben, umlauts);
				string flags = Imap("ben@mailone.test", "ben-pw", "SELECT " + folder, "FETCH 1 (FLAGS)");
				Assert.Contains("FLAGS (\\Flagged \\Draft", flags);
				// Found by folder, because ben's mailbox may hold other messages with the same
				// subject.
				CIMAP4MailMessage back = (CIMAP4MailMessage)backup(provider(new IMAP4MailSrvBackupProvider()), "ben@mailone.test", "ben-pw").Find(m => ((CIMAP4MailMessage)m).FolderName == folder);
				// In UTF-8 each of ü, ß and ö takes two bytes. A literal sized in characters would
				// leave the restored text unequal.
				Assert.Equal(text(umlauts), text(back));
			}
			finally
			{
				// Runs even when an assertion fails, so the folder does not stay in ben's mailbox.
				Imap("ben@mailone.test", "ben-pw", "DELETE " + folder);
			}
		}

		[Fact]
		public void ProviderChoiceRanksImapFirstAndComProvidersAreUnavailable()
		{
			MailSrvProvider.LoadMailProviders(Path.Combine(Migrmng.Pmm, "Platforms", "MailMsgMigrator"), true);
			List<string> available = new List<string>();
			for (int i = 0; i < MailSrvProvider.ProvidersCount; i++)
			{
				MailSrvProvider p = MailSrvProvider.GetProvider(i, true);
				if (p != null)
					available.Add(p.IdString);
			}
			// The index order is the ranking. Providers that are unavailable come back null and
			// are left out.
			Assert.Equal("IMAP4", available[0]);
			Assert.Contains("POP3", available);
			Assert.Null(MailSrvProvider.GetProvider("hMail3", true));
			Assert.Null(MailSrvProvider.GetProvider("MailEnable", true));
			Assert.Null(MailSrvProvider.GetProvider("MDaemon", true));
			Assert.Null(MailSrvProvider.GetProvider("QuasazoMailServer", true));

			// An account goes to the first provider whose check passes; a wrong password fails the
			// check, and a backup with it ends in the provider's account error.
			MailSrvProvider imap = provider(new IMAP4MailSrvBackupProvider());
			Assert.True(imap.CheckAccount(new CMailAccount("carl@mailtwo.test", "carl-pw", null)));
			Assert.False(imap.CheckAccount(new CMailAccount("carl@mailtwo.test", "wrong", null)));
			Assert.IsType<MailSrvProviderAccounException>(Record.Exception(() => backup(imap, "carl@mailtwo.test", "wrong")));
		}

		/// <summary>
		/// Raw IMAP commands after LOGIN; returns the server's answers (the tests read flags and clean
		/// up with it).
		/// </summary>
		internal static string Imap(string user, string password, params string[] commands)
		{
			using (TcpClient client = new TcpClient("127.0.0.1", 143))
			using (StreamReader reader = new StreamReader(client.GetStream()))
			using (StreamWriter writer = new StreamWriter(client.GetStream()))
			{
				// The first line is the server greeting.
				StringBuilder answers = new StringBuilder(reader.ReadLine());
				writer.Write("a LOGIN \"" + user + "\" \"" + password + "\"\r\n");
				for (int i = 0; i < commands.Length; i++)
					writer.Write("c" + i + " " + commands[i] + "\r\n");
				writer.Write("z LOGOUT\r\n");
				// Every command is written before any reply is read. Nothing leaves the buffer
				// until this Flush.
				writer.Flush();
				string line;
				// Stops at the tagged LOGOUT reply, so the untagged BYE before it is kept. A null
				// line means the server closed the connection first.
				while ((line = reader.ReadLine()) != null && !line.StartsWith("z "))
					answers.Append('\n').Append(line);
				return answers.ToString();
			}
		}
	}
}
