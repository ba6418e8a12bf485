using System;

using System.IO;
using System.Xml;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

using MailMsgMigrMng;

namespace MailMigratorCommon
{
    [Serializable()]
	public abstract class CMailMessage
	{
		#region Constants

		public const string Node_Message = "Message";
		public const string Node_MessageFile = "MessageFile";
		#endregion

		private string m_uid;

		#region Static functions
		/// <summary>
		/// Проверка является ли данный узел узлом, описывающим сообщение.
		/// </summary>
		/// <param name="XmlReader">XML читатель</param>
		/// <returns>True если является</returns>
		public static bool IsMailMessageNode (XmlReader XmlReader)
		{
			if (XmlReader==null)
				throw new ArgumentNullException ("XmlReader");

			return ((XmlReader.NodeType==XmlNodeType.Element)&&((XmlReader.Name==Node_Message)||
				(XmlReader.Name==Node_MessageFile)));
		}// public static bool IsMailMessageNode (XmlReader XmlReader)

		/// <summary>
		/// Десериализация объекта из XML потока
		/// </summary>
		/// <param name="XmlReader">XML читатель</param>
		/// <param name="StartDirectory">Начальная директория архива с почтой</param>
		/// <returns>Восстановленное сообщение (если проблема, то null)</returns>
		public static CMailMessage ReadMailMessage (XmlTextReader XmlReader, string StartDirectory)
		{
			CMailMessage Message = null;
			if (IsMailMessageNode (XmlReader))
			{
                if (XmlReader.Name == Node_Message)
                {
                    string Data = XmlReader.ReadElementString ();
                    System.IO.MemoryStream mem = new System.IO.MemoryStream (Convert.FromBase64String (Data));
                    mem.Position = 0;
                    InflaterInputStream inflate = new InflaterInputStream (mem);
                    BinaryFormatter formatter = new BinaryFormatter ();
                    formatter.Binder = new MessageBinder ();
                    Message = (CMailMessage)formatter.Deserialize (inflate);
                }
                else if (XmlReader.Name==Node_MessageFile)
                {
                    string FileName = XmlReader.ReadElementString ();
                    if ((StartDirectory!=null)&&(StartDirectory!=String.Empty))
                        FileName = Path.Combine (StartDirectory, FileName);
                    using (System.IO.FileStream FStream = new FileStream (FileName, FileMode.Open))
                    {
                        BinaryFormatter Formatter = new BinaryFormatter ();
                        Formatter.Binder = new MessageBinder ();
                        InflaterInputStream InflaterStr = new InflaterInputStream (FStream);
                        System.IO.MemoryStream MStream = new MemoryStream();
                        byte[] Buffer = new byte[1024];
                        int BytesRead;
                        while ((BytesRead=InflaterStr.Read(Buffer, 0, Buffer.Length))>0)
                            MStream.Write (Buffer, 0, BytesRead);
                        MStream.Position = 0;
                        Message = (CMailMessage)Formatter.Deserialize (MStream);
                        InflaterStr.Close();
                    }
                }
			}
			
			return Message;
		}// public static CMailMessage ReadMailMessage (XmlTextReader XmlReader, string StartDirectory)

		/// <summary>
		/// Сериализация объекта в XML поток
		/// </summary>
		/// <param name="MailMessage">Сообщение, которое нужно
		/// занести в поток</param>
		/// <param name="XmlWriter">XML писатель</param>
		public static void WriteMailMessage (CMailMessage MailMessage, XmlWriter XmlWriter)
		{
			if (MailMessage==null)
				throw new ArgumentNullException ("MailMessage");
			if (XmlWriter==null)
				throw new ArgumentNullException ("XmlWriter");

			XmlWriter.WriteStartElement (Node_Message);

			System.IO.MemoryStream mem = new System.IO.MemoryStream();
			DeflaterOutputStream deflate = new DeflaterOutputStream (mem);
			BinaryFormatter formatter = new BinaryFormatter ();
			formatter.Serialize (deflate, MailMessage);
			deflate.Flush();
			mem.Capacity = (int)(mem.Length);

			byte[] Data = mem.GetBuffer();
			XmlWriter.WriteBase64 (Data, 0, Data.Length);
			
			XmlWriter.WriteEndElement();
		}// public static void WriteMailMessage (CMailMessage MailMessage, XmlWriter XmlWriter)

		/// <summary>
		/// Сериализация объекта в XML поток
		/// </summary>
		/// <param name="MailMessage">Сообщение, которое нужно
		///  занести в поток</param>
		/// <param name="XmlWriter">XML писатель</param>
		/// <param name="FileName">Имя файла</param>
		/// <param name="StartDirectory">Начальная директория архива с почтой</param>
		public static void WriteMailMessageToFile (CMailMessage MailMessage, XmlWriter XmlWriter, string FileName, string StartDirectory)
		{
			if (MailMessage==null)
				throw new ArgumentNullException ("MailMessage");
			if (XmlWriter==null)
				throw new ArgumentNullException ("XmlWriter");

			using (System.IO.FileStream Str = new System.IO.FileStream (FileName, FileMode.Create))
			{
				Str.SetLength (0);
				BinaryFormatter Formatter = new BinaryFormatter();
				DeflaterOutputStream DeflaterStr = new DeflaterOutputStream (Str);
                // BT951
				Formatter.Serialize (DeflaterStr, MailMessage);
				DeflaterStr.Flush();
    			DeflaterStr.Close();
			}	
			if ((StartDirectory!=null)&&(FileName.ToUpper().IndexOf (StartDirectory.ToUpper())==0))
				FileName = FileName.Substring (StartDirectory.Length+1, FileName.Length-StartDirectory.Length-1);
			XmlWriter.WriteElementString (Node_MessageFile, FileName);
		}// public static void WriteMailMessageToFile (CMailMessage MailMessage, XmlWriter XmlWriter, string FileName, string StartDirectory)

		/// <summary>
		/// Lets a dump build messages and the parts they hold, and no other type that it names.
		/// </summary>
		private class MessageBinder : SerializationBinder
		{
			public override Type BindToType (string assemblyName, string typeName)
			{
				Type type = Type.GetType (typeName+", "+assemblyName);
				if ((type!=null)&&(typeof (CMailMessage).IsAssignableFrom (type)||(type==typeof (MemoryStream))))
					return type;
				throw new SerializationException (String.Format ("The message data names the type '{0}', which is not part of a message", typeName));
			}
		}// private class MessageBinder : SerializationBinder
		#endregion

		#region Constructors
		/// <summary>
		/// Создание нового объекта, содержащего сообщение
		/// </summary>
		/// <param name="MessageUID">UIDL сообщения</param>
		public CMailMessage (string MessageUID)
		{
			m_uid = MessageUID;
		}// public CMailMessage (string MessageUID)
		#endregion

		#region Properties
		/// <summary>
		/// Получить/установить сообщение в RFC822 формате
		/// </summary>
		public abstract byte[] AsRfc822 {get; set;}

		/// <summary>
		/// Узнать UID
		/// </summary>
		public string UID
		{
			get 
			{
				return m_uid;
			}
		}// public string UID

		/// <summary>
		/// Установлен ли уникальный идентификатор сообщения
		/// </summary>
		public bool HasUID
		{
			get 
			{
				return ((m_uid!=null)&&(m_uid!=String.Empty));
			}
		}// public bool HasUID
		#endregion

		#region Public functions
		/// <summary>
		/// Получить UIDL сообщения, который можно занести в файл
		/// </summary>
		/// <param name="DefaultChar">Символ, который используется для замены
		/// прохибитиом символов</param>
		/// <returns>Корректный для записи в файл UID сообщение</returns>
		public string GetValidFileNameUID (char DefaultChar)
		{
			if (HasUID)
			{
				string NewName = this.UID;
				char[] InvalidChars = System.IO.Path.GetInvalidFileNameChars();
				for (int i=0; i<InvalidChars.Length; i++)
				{
					if (NewName.IndexOf (InvalidChars[i])>=0)
						NewName = NewName.Replace(InvalidChars[i], DefaultChar);
				}// for (int i=0; i<InvalidChars.Length; i++)
				return NewName;
			}//if (HasUID)

			return String.Empty;
		}// public string GetValidFileNameUID (char DefaultChar)

		/// <summary>
		/// Получить UIDL сообщения, который можно занести в файл
		/// (символом замещения является 'a')
		/// </summary>
		/// <returns>Корректный для записи в файл UID сообщение</returns>
		public string GetValidFileNameUID()
		{
			return GetValidFileNameUID('a');
		}// public string GetValidFileNameUID()

		/// <summary>
		/// Получить UID в целочисленном выражении, для записи
		/// в таблицу индентификаторов сообщений
		/// </summary>
		/// <returns>Целочисленное значение UID</returns>
		public uint GetUIntFromUID()
		{
			if (HasUID)
			{
				for (int i=0; i<m_uid.Length; i++)
				{
					if (!Char.IsDigit(m_uid[i]))
					{
                        int iUid = m_uid.GetHashCode();
                        // 32-bit integer could be negative... 
                        if (iUid < 0)
                        {
                            return Convert.ToUInt32(-iUid);
                        }
                        return Convert.ToUInt32(iUid);
					}
				}// for (int i=0; i<m_uid.Length; i++)
                return Convert.ToUInt32(m_uid);
			}//if (HasUID)

			return 0;
		}// public uint GetUIntFromUID()

         /// <summary>
         /// Сравнение почтового сообщения
         /// </summary>
         /// <param name="Message">Почтовое сообщение для сравнения</param>
         /// <returns>true - если сообщения идентичны</returns>
        public virtual bool CompareMessages (CMailMessage Message)
        {
            return CompareMessages (Message.AsRfc822);
        }// public virtual bool CompareMessages (CMailMessage Message)

		/// <summary>
		/// Сравнение почтового сообщения
		/// </summary>
		/// <param name="Rfc822Body">Почтовое сообщение для сравнения (как массив байт)</param>
		/// <returns>true - если сообщения идентичны</returns>
		public virtual bool CompareMessages (byte[] Rfc822Body)
		{
			byte[] OwnBytes = AsRfc822;

			if (OwnBytes.Length!=Rfc822Body.Length)
				return false;
			for (int i=0; i<OwnBytes.Length; i++)
			{
				if (OwnBytes[i]!=Rfc822Body[i])
					return false;
			}//for (int i=0; i<OwnBytes.Length; i++)

			return true;
		}// public bool CompareMessages (byte[] Rfc822Body)

		/// <summary>
		/// Сравнение почтового сообщения
		/// </summary>
		/// <param name="Rfc822Body">Почтовое сообщение для сравнения (как массив байт)</param>
		/// <returns>true - если сообщения совпадают в конце</returns>
		public virtual bool CompareMessagesToEnd (byte[] Rfc822Body)
		{
			byte[] OwnBytes = AsRfc822;

			int StartPos = Rfc822Body.Length - OwnBytes.Length;
			if (StartPos<0)
				return false;

			for (int i=0; i<OwnBytes.Length; i++)
			{
				if (OwnBytes[i]!=Rfc822Body[StartPos+i])
					return false;
			}//for (int i=0; i<OwnBytes.Length; i++)

			return true;
		}// public bool CompareMessagesToEnd (byte[] Rfc822Body)

		/// <summary>
		/// Сравнение почтового сообщения
		/// </summary>
		/// <param name="FileName">Имя файла с сообщением (Rfc822)</param>
		/// <returns>true - если сообщения идентичны</returns>
		public virtual bool CompareMessages (string FileName)
		{
			try
			{
				if (!File.Exists(FileName))
					return false;

				using (System.IO.FileStream Stream = new FileStream (FileName, FileMode.Open, FileAccess.Read))
				{
					byte[] ReadBuffer = new byte[Stream.Length];
					Stream.Read (ReadBuffer, 0, ReadBuffer.Length);
					Stream.Close();

					return this.CompareMessagesToEnd (ReadBuffer);
				}//	using (System.IO.FileStream Stream = new FileStream (FileName, FileMode.Open, FileAccess.Read))
			}
			catch (System.Exception E)
			{
				MailMsgMigrMng.MailLogger.Debug ("CMailMessage::CompareMessages", E.Message);
			}

			return false;
		}// public bool CompareMessages (string FileName)

		/// <summary>
		/// Запись сообщения в лог о том, что это сообщение является дубликатом
		/// </summary>
		/// <param name="MailAccount">Мейл аккаунт, для которого сообщение предназначается</param>
		public void LogDuplicateMessage (CMailAccount MailAccount)
		{
			LogDuplicateMessage (MailAccount, this);
		}// public void LogDuplicateMessage (CMailAccount MailAccount)

		/// <summary>
		/// Запись сообщения в лог о том, что это сообщение является дубликатом
		/// </summary>
		/// <param name="MailAccount">Мейл аккаунт, для которого сообщение предназначается</param>
		/// <param name="MailMessage">Почтовое сообщение</param>
		public static void LogDuplicateMessage (CMailAccount MailAccount, CMailMessage MailMessage)
		{
			MailMsgMigrMng.MailLogger.Warning (String.Format ("Message with ID='{0}' for account {1} already exists and equal!", MailMessage.UID, MailAccount.DisplayName));
		}// public void LogDuplicateMessage (CMailAccount MailAccount, CMailMessage MailMessage)
		#endregion

	}//public class CMailMessage
}// namespace MailMigratorCommon
