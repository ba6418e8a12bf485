using System;
using System.Xml;
using System.IO;
using System.Resources;
using ICSharpCode.SharpZipLib.Zip;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System.Runtime.Serialization.Formatters;
using System.Xml.Serialization;

namespace MailMsgMigrMng
{
	/// <summary>
	/// Summary description for CMailMessage.
	/// </summary>
	[Serializable]
	public abstract class CMailMessage
	{
		public const string Node_Message = "Message";
		public const string Node_MessageFile = "MessageFile";

		private string					m_uid;

		#region service functions
		static public bool	IsMailMessageNode( XmlReader XmlReader)
		{
			if( XmlReader == null)
				throw new System.ArgumentNullException( "XmlReader");

			return	XmlReader.NodeType == XmlNodeType.Element &&
					( XmlReader.Name == Node_Message || XmlReader.Name == Node_MessageFile);
		}

		static public CMailMessage ReadMailMessage( XmlTextReader XmlReader, string StartDirectory)
		{
			CMailMessage RetValue = null;
			if( IsMailMessageNode( XmlReader))
			{
				// Node-messages has different types (rfc822/imap4...)
				if( XmlReader.Name == Node_Message)
				{
					// 1) Read data from node
					string SerializedMessage = XmlReader.ReadElementString();

					// Convert base64 string to binary array
					MemoryStream objStream = new MemoryStream(System.Convert.FromBase64String( SerializedMessage));
					objStream.Position = 0;

					// Inflate serialized object
					InflaterInputStream inflaterSt = new InflaterInputStream( objStream);
					BinaryFormatter binFormatter = new BinaryFormatter();
					binFormatter.Binder = new MessageBinder();

					// Deserialize it
					RetValue = (CMailMessage)binFormatter.Deserialize( inflaterSt);
				}
				else if( XmlReader.Name == Node_MessageFile)
				{
					// Name of message file
					string	FileName = XmlReader.ReadElementString();

					// Change work directory if any
					if( StartDirectory != null && StartDirectory != string.Empty)
						FileName = System.IO.Path.Combine( StartDirectory, FileName);

					// Deserialize from file
					using( FileStream objStream = new FileStream( FileName, System.IO.FileMode.Open))
					{
						BinaryFormatter binFormatter = new BinaryFormatter();
						binFormatter.Binder = new MessageBinder();

						// Read all bytes
						InflaterInputStream inflaterSt = new InflaterInputStream( objStream);
						MemoryStream	dataStream = new MemoryStream();
						byte[] buffer = new byte[1024];
						int countReaded;
						while( (countReaded = inflaterSt.Read( buffer, 0, buffer.Length)) > 0)
							dataStream.Write( buffer, 0, countReaded);
						dataStream.Position = 0;

						// Deserialize it
						RetValue = (CMailMessage)binFormatter.Deserialize( dataStream);

						inflaterSt.Close();
					}
				}
			}
			return RetValue;
		}

		static public void WriteMailMessage( CMailMessage MailMessage, XmlWriter XmlWriter)
		{
			if( MailMessage == null)
				throw new System.ArgumentNullException( "MailMessage");
			if( XmlWriter == null)
				throw new System.ArgumentNullException( "XmlWriter");

			// 1) Write Node 
			XmlWriter.WriteStartElement( Node_Message);

			// 2) Serialize message into memory
			// Default writer. write something unknown
			MemoryStream objStream = new MemoryStream();
			DeflaterOutputStream defStream = new DeflaterOutputStream(objStream);
			BinaryFormatter binFormatter = new BinaryFormatter();
			binFormatter.Serialize( defStream, MailMessage);
			defStream.Flush();

			// 3) Convert serialized message to binary file
			objStream.Capacity = (int)objStream.Length;
			byte[] buffer = objStream.GetBuffer();

			// Write data to node.
			XmlWriter.WriteBase64( buffer, 0, buffer.Length);

			// 4) Write EndNode
			XmlWriter.WriteEndElement();
		}

		public static void WriteMailMessageToFile( CMailMessage MailMessage, XmlWriter XmlWriter, string FileName, string StartDirectory)
		{
			if( MailMessage == null)
				throw new System.ArgumentNullException( "MailMessage");
			if( XmlWriter == null)
				throw new System.ArgumentNullException( "XmlWriter");

			using( FileStream fileStream = new FileStream( FileName, System.IO.FileMode.Create))
			{
				fileStream.SetLength( 0);

				BinaryFormatter binFormatter = new BinaryFormatter();
				DeflaterOutputStream defStream = new DeflaterOutputStream(fileStream);
				binFormatter.Serialize( defStream, MailMessage);
				defStream.Flush();
				defStream.Close();
			}

			// Change FileName to relative
			if( StartDirectory != null && FileName.ToUpper().IndexOf(StartDirectory.ToUpper()) == 0)
				FileName = FileName.Substring( StartDirectory.Length + 1, FileName.Length - StartDirectory.Length - 1);

			// Write file node with messages
			XmlWriter.WriteElementString( Node_MessageFile, FileName);
		}
		#endregion

		public CMailMessage( string MessageUID)
		{
			m_uid = MessageUID;
		}

		#region accessors
		public string	UID
		{
			get
			{
				return m_uid;
			}
		}

		public bool	HasUID
		{
			get
			{
				return m_uid != null && m_uid != string.Empty;
			}
		}

		public string	GetValidFileNameUID( char DefaultChar)
		{
			if( HasUID)
			{
				string				validPathName = m_uid;
				for( int i = 0; i < Path.InvalidPathChars.Length; ++i)
				{
					if( validPathName.IndexOf( Path.InvalidPathChars[i]) >= 0)
						validPathName = validPathName.Replace( Path.InvalidPathChars[i], DefaultChar);
				}
				char[] fileNameChars = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, Path.VolumeSeparatorChar, '*', '?' };
				foreach( char fileNameChar in fileNameChars)
					validPathName = validPathName.Replace( fileNameChar, DefaultChar);
				return validPathName;
			}
			return string.Empty;
		}

		public string	GetValidFileNameUID()
		{
			// Default char is 'a'
			return GetValidFileNameUID( 'a');
		}

		public uint	GetUIntFromUID()
		{
			if( HasUID)
			{
				// return numeric value
				for( int i = 0; i < m_uid.Length; ++i)
				{
					if( !char.IsDigit( m_uid[i]))
					{
						int idHashCode = m_uid.GetHashCode();
						if( idHashCode < 0)
							return Convert.ToUInt32( -idHashCode);
						else
							return Convert.ToUInt32( idHashCode);
					}
				}
				// If all chars are numeric
				return Convert.ToUInt32( m_uid);
			}
			return 0;
		}

		public abstract byte[] AsRfc822
		{
			set;
			get;
		}
		#endregion

		#region utility methods
		public virtual bool CompareMessages( CMailMessage Message)
		{
			if( Message == null)
				throw new System.ArgumentNullException( CMailMessage.Node_Message);

			// Compare Rfc822 message
			return CompareMessages( Message.AsRfc822);
		}

		public virtual bool CompareMessages( byte[] Rfc822Body)
		{
			// Param testing
			if( Rfc822Body == null)
				throw new System.ArgumentNullException( "Rfc822Body");

			// Privat message
			byte[] thisRfc = AsRfc822;

			// Compare length
			if( thisRfc.Length != Rfc822Body.Length)
				return false;

			// Compare bytes
			for( int i = 0; i < thisRfc.Length; ++i)
			{
				if( thisRfc[i] != Rfc822Body[i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// Внимание - если сообщение лежит в файле, то оно в нём может быть в любом месте
		/// отступ от начала файла не обязательно равен 0
		/// E будет 0 тогда и только тогда, когда это не файл сообщения, а оно само
		/// при открытии однофайловых дампов - файл признаётся именно сообщением
		/// а при варианте много сообщений в файле их не воссоздают
		/// </summary>
		public virtual bool CompareMessagesToEnd( byte[] Rfc822Body)
		{
			byte[] thisRfc = AsRfc822;

			// Compare length
			int start = Rfc822Body.Length - thisRfc.Length;
			if( start < 0)
				return false;

			// Compare bytes
			for( int i = 0; i < thisRfc.Length; ++i)
			{
				if( thisRfc[i] != Rfc822Body[start + i])
					return false;
			}
			return true;
		}

		public virtual bool CompareMessages( string FileName)
		{
			try
			{
				if( System.IO.File.Exists( FileName) == false)
					return false;

				using( FileStream fileSt = new FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
				{
					byte[] buff = new byte[fileSt.Length];
					fileSt.Read( buff, 0, buff.Length);
					fileSt.Close();
					// A ниже функция на то и CompareMessagesToEnd, как это не банально
					return CompareMessagesToEnd( buff);
				}
			}
			catch( Exception exception)
			{
				MailLogger.Debug( "CMailMessage::CompareMessages", exception.Message);
			}
			return false;
		}

		public void LogDuplicateMessage( CMailAccount MailAccount)
		{
			LogDuplicateMessage( MailAccount, this);
		}

		public static void LogDuplicateMessage( CMailAccount MailAccount, CMailMessage MailMessage)
		{
			MailLogger.Warning( string.Format( "Message with ID='{0}' for account {1} already exists and equal!", 
									MailMessage.UID, MailAccount.DisplayName));
		}

		public static void SerializeToNewFile(CMailMessage Message, string fileName)
		{
			if( Message == null)
				throw new System.ArgumentNullException( CMailMessage.Node_Message);
			
			using( FileStream fileSt = new FileStream(fileName, FileMode.CreateNew))
			{
				BinaryFormatter binFormatter = new BinaryFormatter();
				binFormatter.Serialize( fileSt, Message);
			}
		}

		public static CMailMessage DeserializeFromFile(string fileName)
		{
			using( FileStream fileSt = new FileStream(fileName, System.IO.FileMode.Open))
			{
				BinaryFormatter binFormatter = new BinaryFormatter();
				binFormatter.Binder = new MessageBinder();
				CMailMessage retMessage = (CMailMessage)binFormatter.Deserialize( fileSt);
				return retMessage;
			}
		}

		/// <summary>
		/// Lets a dump build messages and the parts they hold, and no other type that it names.
		/// </summary>
		private class MessageBinder : SerializationBinder
		{
			public override Type BindToType( string assemblyName, string typeName)
			{
				Type type = Type.GetType( typeName + ", " + assemblyName);
				if( type != null && ( typeof( CMailMessage).IsAssignableFrom( type) || type == typeof( CIMAP4MailMessageFlags) || type == typeof( MemoryStream)))
					return type;
				throw new SerializationException( string.Format( "The message data names the type '{0}', which is not part of a message", typeName));
			}
		}
		#endregion
	}

	/// <summary>
	/// Класс сообщения со строковым телом RFC822
	/// </summary>
	[Serializable]
	public class CRfc822MailMessage : CMailMessage
	{
		private MemoryStream	m_bodyStream = null;

		public CRfc822MailMessage( string MessageUID) : base( MessageUID)
		{
			// Create memory stream for body
			m_bodyStream = new MemoryStream();
		}

		public virtual void	Clear()
		{
			m_bodyStream.SetLength(0);
		}

		public virtual void	LoadBodyFromStream( System.IO.Stream Source)
		{
			if( Source == null)
				throw new System.ArgumentNullException( "Source");

			Clear();
			byte[] buff	= new byte[4096];
			m_bodyStream.Capacity = (int)(Source.Length - Source.Position);
			int countReaded;
			do
			{
				countReaded = Source.Read( buff, 0, buff.Length);
				if( countReaded > 0)
					m_bodyStream.Write( buff, 0, countReaded);
			}
			while( countReaded > 0);
			return;
		}

		public void	LoadBodyFromFile( string filename)
		{
			if( filename == null)
				throw new System.ArgumentNullException( "filename");

			using( FileStream fileSt = new FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
			{
				// Have to content
				fileSt.Position = 0;
				LoadBodyFromStream( fileSt);
			}
			return;
		}

		#region accessors
		public override byte[] AsRfc822
		{
			set
			{
				Clear();
				MemoryStream stream = new MemoryStream(value);
				stream.Position = 0;
				LoadBodyFromStream( stream);
			}
			get
			{
				return m_bodyStream.GetBuffer();
			}
		}
		#endregion
	}

	/// <summary>
	/// Класс сообщения для IMAP4
	/// </summary>
	[Serializable]
	public class CIMAP4MailMessage : CRfc822MailMessage
	{
		public const string		StdFoderDelimiter = "<?FolderDelimiter?>";

		private string					m_folderName;
		private CIMAP4MailMessageFlags	m_msgFlags = CIMAP4MailMessageFlags.None;

		public CIMAP4MailMessage( string MessageUID) : base( MessageUID)
		{
		}

		#region accessors
		public string FolderName
		{
			get
			{
				// Never needed null
				if( m_folderName == null)
					return string.Empty;
				else
					return m_folderName;
			}
			set
			{
				// Save
				m_folderName = value;
			}
		}

		public void			SetFolderName( string FolderName, string Delimiter)
		{
			// Replace delimiter char
			if( FolderName != null && FolderName != string.Empty && Delimiter != null && Delimiter != string.Empty)
				FolderName = FolderName.Replace( Delimiter, StdFoderDelimiter);

			this.FolderName = FolderName;
		}

		public void			SetFolderName( string FolderName)
		{
			SetFolderName( FolderName, "\\");
		}

		public string	GetFolderName( string Delimiter)
		{
			return MakeFolderName( FolderName, Delimiter);
		}

		static public string	MakeFolderName( string FolderName, string Delimiter)
		{
			// "Bug" - if user tryes to call this func with empty delimiter it doesn't work
			if( Delimiter == null || Delimiter == string.Empty)
				return FolderName;
			else
				return FolderName.Replace( StdFoderDelimiter, Delimiter);
		}

		public CIMAP4MailMessageFlags	MailMessageFlags
		{
			get
			{
				return m_msgFlags;
			}
			set
			{
				m_msgFlags = value;
			}
		}

		public string MailMessageFlagsToString()
		{
			string retFlags = string.Empty;
			Array msgFlags = System.Enum.GetValues( typeof( CIMAP4MailMessageFlags));
			for( int i = 0; i < msgFlags.Length; ++i)
			{
				if( (m_msgFlags & ((CIMAP4MailMessageFlags)msgFlags.GetValue(i))) == ((CIMAP4MailMessageFlags)msgFlags.GetValue(i))
					&& (CIMAP4MailMessageFlags)msgFlags.GetValue(i) != CIMAP4MailMessageFlags.None)
					retFlags += " \\" + System.Enum.GetName( typeof( CIMAP4MailMessageFlags), msgFlags.GetValue(i));
			}
			return retFlags.Trim();
		}

		public void MailMessageFlagsFromString( string Flags)
		{
			m_msgFlags = GetMailMessageFlagsFromString( Flags);
		}

		public static CIMAP4MailMessageFlags GetMailMessageFlagsFromString( string Flags)
		{
			if( Flags == null)
				throw new System.ArgumentNullException( "Flags");

			CIMAP4MailMessageFlags	retFlags = CIMAP4MailMessageFlags.None;

			string[] allFlags = System.Enum.GetNames( typeof( CIMAP4MailMessageFlags));

			Flags = Flags.ToLower();
			foreach( string aFlag in allFlags)
			{
				if( Flags.IndexOf("\\"+aFlag.ToLower()) >= 0)
					retFlags |= (CIMAP4MailMessageFlags)System.Enum.Parse( typeof( CIMAP4MailMessageFlags), aFlag, true);
			}

			return retFlags;
		}

		#endregion
	}
}
