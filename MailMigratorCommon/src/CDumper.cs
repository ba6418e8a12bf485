/*
 * Defines the base for writers that dump mail accounts and their messages, leaving the actual
 * output to subclasses through the protected Do* hooks. The public BeginDumpAccount, DumpMessage
 * and EndDumpAccount methods use one shared flag to enforce the order: Begin, any number of
 * messages, then End. Helper methods build the main XML dump file inside a MailMigrator folder
 * chosen from the dump description. CanProcessAccount filters accounts by domain through the
 * migrator parameters.
 */
using System;
using System.IO;
using System.Xml;

using MailMsgMigrMng;
using ForeignMigratorCore;

namespace MailMigratorCommon
{
	public abstract class CDumper
	{
		public const string DumperFileName = "MailMigrator.xml";
		public const string MailMigratorFolder = "MailMigrator";

		public const string Node_Root = "root";

		/// <summary>
		/// True between a successful BeginDumpAccount and the next EndDumpAccount. It is set only
		/// after DoBeginDumpAccount returns, so a hook that throws leaves no account open.
		/// </summary>
		bool m_dumpAccountStarted;
		DumpDescription m_dumpDescription;

		public CDumper (DumpDescription DumpDescription) 
		{
			m_dumpDescription = DumpDescription;
			m_dumpAccountStarted = false;
		}

		protected abstract void DoBeginDumpAccount (CMailAccount MailAccount);
		protected abstract void DoEndDumpAccount ();
		public abstract void Close();
		protected abstract void DoDumpMessage (CMailMessage Message);

		public void BeginDumpAccount (CMailAccount MailAccount)
		{
			if(m_dumpAccountStarted)
			{
				throw new NotSupportedException ("BeginDumpAccount aready called");
			}

			DoBeginDumpAccount(MailAccount);

			m_dumpAccountStarted = true;
		}

		public void EndDumpAccount ()
		{
			if(!m_dumpAccountStarted)
			{
				throw new NotSupportedException ("Call BeginDumpAccount first");
			}
			// The finally clears the flag even when DoEndDumpAccount throws, so the next
			// BeginDumpAccount is not rejected.
			try
			{
				DoEndDumpAccount ();
			}finally 
			{
				m_dumpAccountStarted = false;
			}

		}

		public void DumpMessage (CMailMessage Message)
		{
			if(!m_dumpAccountStarted)
			{
				throw new NotSupportedException ("Call BeginDumpAccount first!");
			}

			DoDumpMessage (Message);
		}

		public DumpDescription DumpDescription
		{
			get {return this.m_dumpDescription;}
		}

		/// <summary>
		/// With no dump description the folder sits under the application base directory; otherwise
		/// it sits under the description's remote native dump directory.
		/// </summary>
		public string DumpFolder
		{
			get
			{
				if(this.m_dumpDescription == null)
				{
					return Path.Combine (AppDomain.CurrentDomain.BaseDirectory,
						MailMigratorFolder);
				}
				else
				{
					return Path.Combine (this.m_dumpDescription.m_RemoteNativeDumpDirectory,
						CDumper.MailMigratorFolder);
				}
			}
			
		}

		protected string GetMainDumpFile()
		{
			return Path.Combine (DumpFolder, CDumper.DumperFileName);
		}

		/// <summary>
		/// Deletes any existing file first, then returns a writer already inside the root element.
		/// Pair it with CloseMainDumpFile, which closes that element and the document.
		/// </summary>
		protected XmlTextWriter CreateMainDumpFile ()
		{
			MailLogger.Debug("Create dump file {0}.", GetMainDumpFile ());
			Directory.CreateDirectory(DumpFolder);
			if(File.Exists (GetMainDumpFile ()))
			{
				File.Delete (GetMainDumpFile ());
			}

			XmlTextWriter retValue = new XmlTextWriter (GetMainDumpFile (), null);

			retValue.WriteStartDocument ();
			retValue.WriteStartElement (Node_Root);
			return retValue;
		}

		protected void CloseMainDumpFile (XmlTextWriter XmlWriter)
		{
			MailLogger.Debug("Close dump file " + GetMainDumpFile ());
			XmlWriter.WriteEndElement ();
			XmlWriter.WriteEndDocument ();
			XmlWriter.Flush ();
			XmlWriter.Close ();

			RegisterDumpFile (GetMainDumpFile ());
		}

		protected void RegisterDumpFile (string FileName)
		{
		}

		public bool CanProcessAccount (CMailAccount MailAccount)
		{
			bool retValue = true;

			if(this.m_dumpDescription != null)
			{
				if(MailAccount.DomainName.ToLower() == "demodomain.example") 
				{
					//disable for dev machine.
					return false;
				}
				MailMigratorParameters migratorParameters
					= MailMigratorParameters.GetMailMigratorParameters (this.m_dumpDescription);

				retValue = migratorParameters.CanProcessDomain (MailAccount.DomainName);
			}

			return retValue;
		}

	}
}
