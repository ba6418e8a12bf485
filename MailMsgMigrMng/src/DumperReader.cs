/*
 * Reads an account list and then its accounts and messages from a dump, using the DumpReader
 * supplied by the MailDumper base class. NextAccount and NextMessage move forward over the same
 * reader node by node.
 */
using System.Resources;
using ICSharpCode.SharpZipLib.Zip;
using System.Runtime.Serialization.Formatters.Binary;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System.Runtime.Serialization.Formatters;
using System.Xml.Serialization;

namespace MailMsgMigrMng
{
	/// <summary>
	/// Чтапец из структуры дампа на файловой системе
	/// </summary>
	public class DumperReader : MailDumper
	{
		public	DumperReader( ForeignMigratorCore.DumpDescription DumpDescription) : base( DumpDescription)
		{
		}

		public CAccountMng	GetAccountList()
		{
			CAccountMng	mgr = new CAccountMng();

			// Set pointer to AccoumtList part
			BeginRestore();
			try
			{
				// Read from file
				mgr.LoadFrom( DumpReader);
			}
			finally
			{
				// Runs even if LoadFrom throws, so the restore is always closed.
				EndRestore();
			}

			return mgr;
		}

		public CMailAccount	NextAccount()
		{
			do
			{
				// The current node is checked before reading, so an account node left by
				// NextMessage is not skipped.
				if( CMailAccount.IsMailAccountNode( DumpReader))
					return CMailAccount.ReadMailAccount( DumpReader);
			}
			while( DumpReader.Read());
			return null;
		}

		/// <summary>
		/// Returns null at the next account node, which ends the current account's messages, or at
		/// the end of the stream. The account node stays current for NextAccount.
		/// </summary>
		public CMailMessage	NextMessage()
		{
			do
			{
				if( CMailMessage.IsMailMessageNode( DumpReader))
					return CMailMessage.ReadMailMessage( DumpReader, RestoreFolder);

				if( CMailAccount.IsMailAccountNode( DumpReader))
					return null;
			}
			while( DumpReader.Read());
			return null;
		}
	}
}
