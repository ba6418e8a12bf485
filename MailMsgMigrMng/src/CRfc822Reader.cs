using System;

namespace MailMsgMigrMng
{
	/// <summary>
	/// Reads header fields and body of an RFC 822 message.
	/// </summary>
	public class CRfc822Reader
	{
		// Field members
		private CMailMessage m_message;
		/// <summary>
		/// Raw message bytes, set only while at least one BeginRead is open and cleared when the
		/// last EndRead runs.
		/// </summary>
		private byte[] m_body;
		/// <summary>
		/// Byte offset of the next line to read; -1 means no read is active.
		/// </summary>
		private int m_bodyPosition;
		/// <summary>
		/// Nesting depth of BeginRead calls; EndRead must be called once for each of them.
		/// </summary>
		private int m_readCounter;

		private static byte[] clrf = new byte[2]{ 0xD, 0xA };

		// CRfc822Reader class constructor and properties
		public CRfc822Reader()
		{
			m_message = null;
			m_body = null;
			m_bodyPosition = -1;
			m_readCounter = 0;
		}

		// Tell everyone that message to read changed
		protected virtual void MessageChanged()
		{
			m_body = null;
			m_bodyPosition = -1;
		}

		// Check that current message is valid
		protected void CheckValidMessage()
		{
			if (m_message == null)
			{
				throw new ArgumentNullException("MailMessage");
			}
			if (m_message.AsRfc822 == null)
			{
				throw new ArgumentNullException("MailMessage has no body!");
			}
		}

		// Check valid read
		protected void CheckValidRead()
		{
			// Any read helper called outside a BeginRead/EndRead pair throws here, so the getters
			// always wrap their work in that pair.
			if (m_body == null || m_bodyPosition < 0 || m_readCounter <= 0)
			{
				throw new Exception("Call BeginRead first!");
			}
		}


		// Rfc822 Message
		public CMailMessage MailMessage
		{
			set
			{
				m_message = value;
				MessageChanged();
			}
			get
			{
				return m_message;
			}
		}

		// Message From
		public String From
		{
			get
			{
				return GetFrom();
			}
		}

		// Message Subject
		public String Subject
		{
			get
			{
				return GetSubject();
			}
		}

		// Message Body
		public String Body
		{
			get
			{
				return GetBody();
			}
		}

		// Begin Read message
		public int BeginRead()
		{
			CheckValidMessage();
			// Only the outermost BeginRead loads the bytes; nested calls reuse them and only reset
			// the position to zero.
			if (m_readCounter == 0)
			{
				m_body = m_message.AsRfc822;
			}
			// The caller's position is returned so EndRead can restore it, letting From, Subject
			// or Body be read in the middle of another read.
			int iSaveContext = m_bodyPosition;
			m_bodyPosition = 0; // start of message
			++m_readCounter;
			return iSaveContext;
		}

		// End read message
		public void EndRead(int SaveContext)
		{
			if (m_readCounter <= 0)
			{
				throw new Exception("BeginRead EndRead must be equal!");
			}
			m_bodyPosition = SaveContext;
			--m_readCounter;
			if (m_readCounter == 0)
			{
				m_body = null;
			}
		}

		// test position
		public bool Eof()
		{
			CheckValidRead();
			return m_bodyPosition >= m_body.Length;
		}

		// test position
		public bool Bof()
		{
			CheckValidRead();
			return m_bodyPosition <= 0;
		}

		// Skip empty string
		protected void SkipEmptyString()
		{
			// Peeks first so the first non-empty line is not consumed.
			while (!Eof() && ReadLine(true) == string.Empty)
			{
				// skip
				ReadLine(false);
			}
		}


		// Concrete read methods

		protected virtual string GetFrom()
		{
			string retVal = string.Empty;
			int iSaveContext = BeginRead();
			try
			{
				SkipEmptyString(); // skip first empty string
				while (!Eof())
				{
					string line = ReadLine(false).Trim();
					if (line.StartsWith("From:"))
					{
						retVal = line.Substring("From:".Length);
						break;
					}
					// An empty line ends the header block, so From is not searched for in the
					// body.
					if (line == string.Empty)
					{
						break; 
					}
				}
			}
			finally
			{
				EndRead(iSaveContext);
			}
			return retVal;
		}

		protected virtual string GetBody()
		{
			string retVal = string.Empty;
			int iSaveContext = BeginRead();
			try
			{
				SkipEmptyString(); // skip first empty string
				while (!Eof())
				{
					string line = ReadLine(false);
					// The first empty line after the headers starts the body; every following line
					// is appended with CRLF and the result is trimmed, so leading and trailing
					// blank lines are dropped.
					if (line == string.Empty)
					{   // body is here
						line = new string(System.Text.Encoding.ASCII.GetChars(clrf));
						while (!Eof())
						{
							retVal = retVal + ReadLine(false) + line;
						}
					}
				}
			}
			finally
			{
				EndRead(iSaveContext);
			}
			return retVal.Trim();
		}

		protected virtual string GetSubject()
		{
			string retVal = string.Empty;
			int iSaveContext = BeginRead();
			try
			{
				SkipEmptyString(); // skip first empty string
				while (!Eof())
				{
					string line = ReadLine(false).Trim();
					if (line.StartsWith("Subject:"))
					{
						retVal = line.Substring("Subject:".Length);
						break;
					}
					if (line == string.Empty)
					{
						break; 
					}
				}
			}
			finally
			{
				EndRead(iSaveContext);
			}
			return retVal;
		}

		// Read CLRF delimited byte string
		public byte[] ReadByteLine(bool CheckEndPoint, bool SkipCLRF, bool Peek)
		{
			CheckValidRead();
			if (!Eof())
			{
				int iFrom = m_bodyPosition;
				int i = iFrom;
				// Stops one byte before the end because CR and LF are tested as a pair.
				while (i < m_body.Length - 1)
				{
					if (m_body[i] == clrf[0] && m_body[i+1] == clrf[1])
					{
						break;
					}
					++i;
				}
				if (i >= m_body.Length - 1)
				{   // no CLRF left, line runs to the end
					i = m_body.Length;
				}
				if (!Peek)
				{
					// Without a trailing CRLF this sets the position two past the end, which Eof
					// still reports as the end.
					m_bodyPosition = i + 2; // skip CLRF
				}
				int iLength = i - iFrom;
				// With CheckEndPoint a line starting with '.' gets one extra '.' in front, for
				// example ".x" becomes "..x".
				if (CheckEndPoint && m_body[iFrom] == 46)
				{   // DOT
					++iLength;
				}
				if (!SkipCLRF)
				{
					iLength = iLength + 2;
				}
				byte[] retVal = new byte[iLength];
				if (CheckEndPoint && m_body[iFrom] == 46)
				{   // it used for SMTP port
					Array.Copy(m_body, iFrom, retVal, 1, i - iFrom);
					retVal[0] = 46;
				}
				else
				{
					Array.Copy(m_body, iFrom, retVal, 0, i - iFrom);
				}
				if (!SkipCLRF)
				{   // copy CLRF at to end
					Array.Copy(clrf, 0, retVal, retVal.Length - clrf.Length, clrf.Length);
				}
				return retVal;
			}
			return null;
		}

		// Read CLRF delimited byte string
		public string ReadLine(bool Peek)
		{
			byte[] b = ReadByteLine(false, true/*skip CLRF*/, Peek);
			if (b == null)
			{
				return string.Empty;
			}
			// Decoding is ASCII only, so bytes above 127 come back as '?'.
			char[] c = System.Text.Encoding.ASCII.GetChars(b);
			return new string(c);
		}
	}
}
