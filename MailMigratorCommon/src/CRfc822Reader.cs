using System;

namespace MailMigratorCommon
{
	/// <summary>
	/// Reads From, Subject and body text out of a raw message held as CR LF delimited bytes. Reads
	/// nest: each BeginRead must be paired with one EndRead, and the byte buffer lives only while
	/// at least one read is open.
	/// </summary>
	public class CRfc822Reader
	{
		CMailMessage m_message;

		byte[] m_body;
		int	m_bodyPosition;
		int m_readCounter;

		public CRfc822Reader()
		{
			m_message = null;
			m_body = null;
			m_bodyPosition = -1;
			m_readCounter = 0;
		}

		protected virtual void MessageChanged()
		{
			m_body = null;
			m_bodyPosition = -1;
		}

		protected void CheckValidMessage () 
		{
			if(m_message == null) 
			{
				throw new ArgumentNullException("MailMessage");
			}
			if(m_message.AsRfc822 == null)
			{
				throw new ArgumentNullException("MailMessage has no body!");
			}
		}

		protected void CheckValidRead()
		{
			if(m_body == null || m_bodyPosition < 0 || m_readCounter <= 0)
			{
				throw new Exception("Call BeginRead first!");
			}
		}

		public CMailMessage MailMessage
		{
			get { return m_message; }
			set 
			{
				m_message = value;
				MessageChanged();
			}
		}

		public string From
		{
			get
			{
				return GetFrom ();
			}
		}

		public string Subject
		{
			get
			{
				return GetSubject ();
			}
		}

		public string Body
		{
			get { return GetBody(); }
		}

		/// <summary>
		/// Opens a session to read the passed mail message.
		/// </summary>
		/// <returns>A restore context</returns>
		public int BeginRead ()
		{
			CheckValidMessage();

			// Only the outermost BeginRead fetches the bytes; nested reads share the buffer
			// already held.
			if(m_readCounter == 0)
			{
				m_body = m_message.AsRfc822;
			}

			// Returns the caller's position so EndRead can restore it, which lets GetFrom or
			// GetBody run in the middle of another read without moving its cursor. The first call
			// returns -1.
			int retValue = m_bodyPosition;
			m_bodyPosition = 0;
			m_readCounter ++;
			return retValue;
		}
		
		/// <summary>
		/// Closed a session.
		/// </summary>
		/// <param name="SaveContext">Context to saved</param>
		public void EndRead(int SaveContext)
		{
			if(m_readCounter <= 0)
			{
				throw new Exception("BeginRead EndRead must be equal!");
			}
			// Restores the position saved by the matching BeginRead. Once the outermost read ends,
			// the buffer is dropped and Eof or ReadLine throw until the next BeginRead.
			m_bodyPosition = SaveContext;
			m_readCounter --;
			if(m_readCounter == 0)
				m_body = null;
		}

		public bool Eof()
		{
			CheckValidRead();
			return m_bodyPosition >= m_body.Length;
		}

		public bool Bof()
		{
			CheckValidRead();
			return m_bodyPosition <= 0;
		}

		protected void SkipEmptyString () 
		{
			// Peeks first so that a non-empty line is left unread for the caller. At end of data
			// ReadLine returns an empty string too, hence the Eof test.
			while (!Eof() && ReadLine(true) == String.Empty) 
			{
				this.ReadLine(false);
			}
		}

		protected virtual string GetFrom ()
		{
			string retValue = String.Empty;
			int context = BeginRead ();
			try { 
    			SkipEmptyString ();
				// Headers end at the first empty line, so From is never taken from the body. Only
				// a header starting exactly "From:" matches, and the value keeps its leading
				// space.
				while (! this.Eof ()) {
					string line = this.ReadLine (false).Trim();
					if (line.StartsWith ("From:")) {
						retValue = line.Substring (5);
						break;
					} else if (line == String.Empty) {
						break;
					}
				}
			}
			finally 
			{
				EndRead (context);
			}
			return retValue;
		}

		protected virtual string GetBody ()
		{
			string retValue = String.Empty;
			int context = BeginRead ();
			try {
				SkipEmptyString ();
				while(!Eof ()) 
				{ 
					string line = ReadLine (false);
					// Everything after the first empty line is the body; each line is put back
					// with CR LF and the result is trimmed, so leading and trailing blank lines
					// are lost.
					if (line == String.Empty) 
					{
						line = new String ((System.Text.Encoding.ASCII).GetChars(clrf));
						while(!Eof()) 
						{
							retValue += ReadLine (false) + line;
						}
					}
				}
			}
			finally 
			{
				EndRead (context);
			}
			return retValue.Trim ();
		}

		protected virtual string GetSubject ()
		{
			string retValue = String.Empty;
			int context = BeginRead ();
			try 
			{
				SkipEmptyString ();
				while (! Eof ()) 
				{
					string line = ReadLine (false).Trim();
					if (line.StartsWith ("Subject:")) 
					{
						// Skips the 8 characters of "Subject:"; the value keeps its leading space.
						retValue = line.Substring (8);
						break;
					} 
					else if (line == String.Empty) 
					{
						break;
					}
				}
			} 
			finally 
			{
				EndRead (context);
			}
			return retValue;
		}


		/// <param name="CheckEndPoint">This parameter included for SMTP purposes. 
		/// When this parameter is true it checks to see if the first byte in a read 
		/// is a . and adds a period to the string if it is there</param>
		/// <param name="SkipCLRF">If SkipCLRF parameter is true we do not includes end properties </param>
		/// <param name="Peek">If Peek is true we do not move our position pointer</param>
		/// <returns>Read a sequnce of bytes, on end returns null</returns>
		public byte [] ReadByteLine (bool CheckEndPoint,bool SkipCLRF,bool Peek)
		{
			CheckValidRead();
			if(!Eof())
			{
				int Position=m_bodyPosition;
				int NLocation=Position;
				// Stops one byte short of the end because each step also looks at the next byte. A
				// lone CR or LF is not a line break.
				for(;NLocation<(m_body.Length - 1);NLocation++) 
				{
					if(m_body[NLocation] == clrf[0] && m_body[NLocation + 1] == clrf[1]) 
					{
						break;
					}
				}
				// With no CR LF left, the rest of the buffer is one line. The position then goes
				// two past the end, which Eof still treats as end of data.
				if(NLocation >= m_body.Length - 1) 
				{
					NLocation = m_body.Length;
				}
				if(!Peek) 
				{
					m_bodyPosition=NLocation + 2;
				}
				int ReceiveLength=NLocation - Position;
				// When CheckEndPoint is set and the line starts with '.', one more '.' is put in
				// front, e.g. ".x" comes back as "..x".
				if(CheckEndPoint && m_body[Position] == '.') 
				{
					ReceiveLength++;
				}
				if(!SkipCLRF) 
				{
					ReceiveLength+=2;
				}
				byte []ReturnBuffer=new byte[ReceiveLength];
				if(CheckEndPoint && m_body[Position] == '.') 
				{
					Array.Copy (m_body, Position, ReturnBuffer, 1, (NLocation - Position));
					ReturnBuffer[0]=(byte)'.';
				}
				else
				{
					Array.Copy (m_body, Position, ReturnBuffer, 0, (NLocation - Position));
				}
				if(!SkipCLRF) 
				{
					Array.Copy (clrf, 0, ReturnBuffer, (ReturnBuffer.Length - clrf.Length), clrf.Length);
				}
				return ReturnBuffer;
			}
			return null;

		}

		/// <returns>Reads a line delimited with CR LF, on end of file return
		/// string.Empty</returns>
		public string ReadLine(bool Peek)
		{
			byte [] tmp = ReadByteLine(false,true,Peek);
			if(tmp == null)
			{
				return String.Empty;
			}
			return new String 
				((System.Text.Encoding.ASCII).GetChars (tmp));
		}

		/// <summary>
		/// The CR LF pair (13, 10) that ends every line.
		/// </summary>
		private static byte[] clrf = (new byte [] {0xD, 0xA});
	}
}
