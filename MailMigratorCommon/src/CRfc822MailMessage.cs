/*
 * Keeps a mail message's raw RFC 822 bytes in an in-memory stream, filled from a stream, a file or
 * a byte array. The IMAP4 subclass adds a folder path whose levels are separated by a placeholder,
 * which GetFolderName swaps for a real delimiter.
 */
using System;
using System.IO;

namespace MailMigratorCommon
{
	// Feature #96386: Added support of serializable objects
	#region CRfc822MailMessage
	[Serializable]
	public class CRfc822MailMessage : CMailMessage
	{
		/// <summary>
		/// Created in the constructor and owned by the message, so it is never null afterwards.
		/// </summary>
		private MemoryStream m_bodyStream = null;
		
		public CRfc822MailMessage(string MessageUID ): base(MessageUID)
		{
			m_bodyStream = new MemoryStream();
		}
		
		public virtual void Clear()
		{
			m_bodyStream.SetLength(0);
		}
		
		public virtual void LoadBodyFromStream(Stream Source)
		{
			if(Source==null)
			{
				throw new ArgumentNullException("Source");
			}
			Clear();
			byte[] tempBuffer = new byte[4096];
			// Sizing the buffer to the bytes left in a seekable Source lets AsRfc822 return an
			// array of exactly the body length. Clear runs first because Capacity cannot drop
			// below Length.
			m_bodyStream.Capacity = (int)(Source.Length - Source.Position);
			int d;
			do
			{
				d = Source.Read(tempBuffer, 0, tempBuffer.Length);
				if(d>0)
				{
					m_bodyStream.Write(tempBuffer, 0, d);
				}
			}
			while(d>0);
		}
		
		public void LoadBodyFromFile(string filename)
		{
			if(filename==null)
			{
				throw new ArgumentNullException("filename");
			}
			using(FileStream inputStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				inputStream.Position = 0;
				LoadBodyFromStream(inputStream);	
			}
		}
		
		public override byte[] AsRfc822
		{
			get
			{
				// Returns the stream's own array, not a copy, so changes to it alter the stored
				// body.
				return m_bodyStream.GetBuffer();
			}
			set
			{
				Clear();
				MemoryStream inputStream = new MemoryStream(value);
				inputStream.Position = 0;
				LoadBodyFromStream(inputStream);
			}
		}
	}
	#endregion

	// Feature #96386: Added support of serializable objects
	#region CIMAP4MailMessage
	[Serializable]
	public class CIMAP4MailMessage : CRfc822MailMessage
	{
		public const string StdFoderDelimiter = "<?FolderDelimiter?>";
		
		private string m_folderName;

		public CIMAP4MailMessage(string MessageUID):base(MessageUID)
		{
		}
		
		public string FolderName
		{
			get
			{
				// Null is reported as empty, so GetFolderName never passes null to MakeFolderName.
				if(m_folderName==null)
				{
					return String.Empty;
				}
				return m_folderName;
			}
			set
			{
				m_folderName = value;
			}
		}
		
		public string GetFolderName(string Delimiter)
		{
			return MakeFolderName(FolderName, Delimiter);
		}

		public static string MakeFolderName(string FolderName, string Delimiter)
		{
			if(Delimiter==null||Delimiter==String.Empty)
			{
				return FolderName;
			}
			// Example: "Inbox<?FolderDelimiter?>Work" with "/" gives "Inbox/Work". A null
			// FolderName works only with a null or empty Delimiter.
			return FolderName.Replace(StdFoderDelimiter, Delimiter);
		}
	}
	#endregion
}
