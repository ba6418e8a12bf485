/*
 * Wraps a TCP connection with a receive buffer so that mail protocol code can send command lines
 * and read reply lines. Writes go straight to the socket in chunks no larger than its send buffer.
 * Reads go through m_buffer: ReadSocket polls the socket and appends at m_bufferPosition,
 * ReadBytes copies or drops bytes from the front, optionally only peeking, and ReadByteLine peeks
 * repeatedly until a CRLF appears, then consumes exactly that line. Connect must come before any
 * read or write, since both call CheckConnected; socket errors are rethrown as
 * MailSrvProviderServerException, and waits longer than Timeout raise a time-out exception.
 */
using System;
using System.Net.Sockets;
using System.IO;

using MailMsgMigrMng;

namespace TCPmailsrvprovider
{
	public class MigrTcpClient
	{
		public const string LOCAL_HOST = "localhost";
		public const ushort STDPORT_POP3 = 110;
		public const ushort STDPORT_IMAP4 = 143;
		public const ushort STDPORT_SMTP = 25;

		public MigrTcpClient()
		{
		}

		public bool Connected
		{
			get 
			{
				return m_tcpClient != null && m_tcpClient.Connected;
			}
		}

		public void Connect(string HostName, ushort Port)
		{
			DoConnect(HostName, Port);
		}

		public void Close()
		{
			Disconnect();
		}

		/// <summary>
		/// Time-out in milliseconds for waiting on incoming data; values under 10000 are raised to
		/// 10000.
		/// </summary>
		public int Timeout
		{
			get
			{
				return m_timeout;
			}
			set
			{
				if (value<10000)
				{
					value = 10000;
				}
				m_timeout = value;
			}
		}

		public bool logginOn = false;

		/// <summary>
		/// Size of the receive buffer, at least 512 bytes. It may only change while nothing is
		/// buffered, and the old array is dropped so ReadSocket allocates one of the new size on
		/// the next read.
		/// </summary>
		public int ReciveBufferSize
		{
			get
			{
				return m_reciveBufferSize;
			}
			set
			{
				if (m_bufferPosition>0)
				{
					throw new System.NotSupportedException("Recive buffer is not empty!");
				}
				if (value<512)
				{
					value = 512;
				}
				m_reciveBufferSize = value;
				m_buffer = null;
			}
		}

		public bool GetDataAvailable()
		{
			return this.Connected && this.m_tcpClient.GetStream().DataAvailable;;
		}

		#region Low level methods

		/// <summary>
		/// Closes the socket and the client and clears m_tcpClient, after which CheckConnected
		/// throws until Connect is called again.
		/// </summary>
		protected void Disconnect()
		{
			if (m_tcpClient != null)
			{
				if (m_tcpClient.Client != null)
				{
					m_tcpClient.Client.Close();
				}
				m_tcpClient.Close();
				m_tcpClient = null;
			}
		}

		protected void DoConnect(string HostName, ushort Port)
		{
			// An existing connection is closed first; after a failed connect m_tcpClient is left
			// null and the error is wrapped with the host and port.
			if (Connected)
			{
				Close();
			}
			try
			{
				m_tcpClient = new MyTcpClient();
				m_tcpClient.Connect(HostName, Port);
			}
			catch(Exception e)
			{
				m_tcpClient = null;
				throw new MailSrvProviderConnectException(string.Format("Can not connect to {0}:{1}.", HostName, Port), e);
			}
		}

		protected void CheckConnected()
		{
			// A client that was never connected, or was closed, is a usage error, while one whose
			// socket dropped is a connection error.
			if (m_tcpClient == null)
			{
				throw new NotSupportedException("Call Connect first!");
			}
			if (!Connected)
			{
				throw new MailSrvProviderConnectException("Connestion lost");
			}
		}

		#endregion

		#region Write to socket methods

		/// <summary>
		/// CR and LF bytes that end every protocol line.
		/// </summary>
		static private byte[] CLRF = new byte[] {(byte)0x0D, (byte)0x0A}; 

		/// <summary>
		/// Encodes the text with the system default code page and appends CRLF before sending it as
		/// one block.
		/// </summary>
		public void SendLine(string Data)
		{
			byte[] b = System.Text.Encoding.Default.GetBytes(Data);
			byte[] b1 = new byte[b.Length+CLRF.Length];
			System.Array.Copy(b, 0, b1, 0, b.Length);
			System.Array.Copy(CLRF, 0, b1, b.Length, CLRF.Length);
			SendBytes(b1);
		}

		public void SendCLRF()
		{
			SendBytes(CLRF);
		}

		public void SendBytes(byte[] data)
		{
			this.CheckConnected();

			this.LogSendData(data);

			try
			{		
				int offset = 0;
				// Writes at most SendBufferSize bytes per call; with a send buffer of 8192, a
				// 20000-byte block goes out as 8192, 8192 and 3616.
				while(offset<data.Length)
				{
					MailSrvProvider.CheckBreak();
					int i = data.Length-offset;
					if (i>this.m_tcpClient.SendBufferSize)
					{
						i = this.m_tcpClient.SendBufferSize;
					}
					this.m_tcpClient.GetStream().Write(data, offset, i);					
					offset += i;
				}
			}
			catch(Exception e)
			{										
				MailLogger.Error("MigrTcpClient::SendBytes", e);
				// Provider server errors pass through unchanged; any other failure is wrapped so
				// callers see one exception type.
				if (e is MailSrvProviderServerException)
				{
					throw e;	
				}
				throw new MailSrvProviderServerException("ERR_TCP_WRITE_DATA", e);
			}
		}

		/// <summary>
		/// Logs at most the first 128 bytes of outgoing data, replacing the arguments of PASS, AUTH
		/// and any "tag LOGIN ..." command with asterisks so credentials stay out of the log.
		/// </summary>
		protected void LogSendData(byte[] data)
		{
			if (!this.logginOn)
			{
				return;
			}
			try
			{
				byte[] data128 = data;
				if (data.Length > 128)
				{
					data128 = new byte[128];
					System.Array.Copy(data, 0, data128, 0, data128.Length);
				}

				string dataHex = string.Empty;
				string dataAscii = new string(System.Text.Encoding.Default.GetChars(data128));
				if (dataAscii.StartsWith("PASS ", StringComparison.OrdinalIgnoreCase))
				{
					dataAscii = "PASS ****";
				}
				else if (dataAscii.StartsWith("AUTH ", StringComparison.OrdinalIgnoreCase))
				{
					dataAscii = "AUTH ****";
				}
				else
				{
					string[] words = dataAscii.Split(' ');
					if (words.Length > 2 && string.Equals(words[1], "LOGIN", StringComparison.OrdinalIgnoreCase))
					{
						dataAscii = words[0] + " LOGIN ****";
					}
				}

				MailLogger.Debug("Send data bytes: 0x", dataHex);
				MailLogger.Debug("Send data ASCII:   ", dataAscii);
			}
			catch(Exception exc)
			{
				MailLogger.Error("MigrTcpClient::LogSendData", exc);
			}
		}
		#endregion

		#region Read from socket methods
		/// <summary>
		/// Fills the whole array, looping until every byte has come from the buffer or the socket.
		/// </summary>
		public void ReadBytes(byte[] data)
		{
			int offset = 0;
			int count = data.Length;
			while(count>0)
			{
				int ic = this.ReadBytes(data, offset, count, false);
				offset += ic;
				count -= ic;
			}
		}

		/// <summary>
		/// Copies up to count bytes from the buffer front into data at offset, reading the socket
		/// when the buffer runs short. A null data drops the bytes without copying, and data equal
		/// to m_buffer skips the copy. A count of -1 means whatever is available: buffered bytes
		/// are returned at once, or else one socket read is made. With Peek the buffer is left as
		/// it was, so the next call returns the same bytes again.
		/// </summary>
		public int ReadBytes(byte[] data, int offset, int count, bool Peek)
		{
			int readed = 0;
			int c = count;
			if (c < 0)
			{
				if (data==null)
				{
					c = this.m_bufferPosition;
				}
				else
				{
					c = data.Length - offset;
				}
			}
			int i;

			if (this.m_bufferPosition>0)
			{
				i = c;
				if (this.m_bufferPosition<i)
				{ 
					i = this.m_bufferPosition;
				}
				if (data!=null && data!=this.m_buffer)
				{
					System.Array.Copy(this.m_buffer, 0, data, offset, i);
				}				
				c -= i;				
				offset += i;
				readed += i;					
				if (!Peek)
				{
					// Consumed bytes are removed by shifting the remainder to the front of the
					// buffer.
					this.m_bufferPosition -= i;
					if (this.m_bufferPosition>0)
					{
						System.Array.Copy(this.m_buffer, i, this.m_buffer, 0,  this.m_bufferPosition);
					}
				}					
				if (count == -1 || c<=0)
				{
					return readed;
				}
			}

			int rest = count == -1 ? count : c;
			this.ReadSocket(rest);
			// When peeking, the bytes already counted are still in the buffer, so offset and count
			// are rewound and the recursive call copies from the buffer start again.
			if (Peek && rest != -1)
			{
				offset -= readed;
				rest += readed;
				readed = 0;
			}
			i = this.ReadBytes(data, offset, rest, Peek);
			if (i<0)
			{
				i = 0;
			}
			readed += i;
			return readed;
		}

		/// <summary>
		/// Appends socket data to the buffer at m_bufferPosition, reading at most count bytes or
		/// the free space, whichever is smaller. It polls DataAvailable every 100 ms; the wait
		/// counter resets after each read, so the time-out measures silence, not the whole
		/// transfer. A count of -1 returns after the first read.
		/// </summary>
		protected void ReadSocket(int count)
		{
			this.CheckConnected();
						
			try
			{
				if (this.m_buffer==null)
				{
					this.m_buffer = new byte[this.m_reciveBufferSize];
				}
				int offset  = count;
				if (offset == -1 || offset>this.m_buffer.Length - this.m_bufferPosition)
				{
					offset = this.m_buffer.Length - this.m_bufferPosition;
				}

				int sleep = 0;

				while(true)
				{
					MailSrvProvider.CheckBreak();
					while(m_tcpClient.GetStream().DataAvailable)
					{
						MailSrvProvider.CheckBreak();
						int i = this.m_tcpClient.GetStream().Read(this.m_buffer, this.m_bufferPosition, offset);
						LogReadBytes(this.m_buffer, this.m_bufferPosition, i);
						offset -= i;
						this.m_bufferPosition += i;
						if (count == -1 || offset<=0)
						{
							return;
						}
						sleep = 0;
					}

					if (sleep > this.Timeout)
					{
						throw new MailSrvProviderTimeOutException( Translator.GetString("ERR_READ_TIMEOUT"));
					}
					System.Threading.Thread.Sleep(100);
					sleep += 100;
				}
			}
			catch(Exception e)
			{												
				MailLogger.Error("MigrTcpClient::ReadSocket", e);
				if (e is MailSrvProviderTimeOutException ||
					e is MailSrvProviderServerException)
				{
					throw e;	
				}
				throw new MailSrvProviderServerException("ERR_TCP_READ_DATA", e);
			}					
		}

		/// <summary>
		/// Logs at most 1024 bytes of received data as ASCII; a logging failure is reported but
		/// does not stop the read.
		/// </summary>
		protected void LogReadBytes(byte[] data, int offset, int count)
		{
			if (!this.logginOn)
			{
				return;
			}
			try
			{
				byte[] data1024 = data;
				if (count > 1024)
				{
					count = 1024;
				}
				data1024 = new byte[count];
			
				System.Array.Copy(data, offset, data1024, 0, count);

				string dataHex = string.Empty;
				string dataAscii = new string(System.Text.ASCIIEncoding.ASCII.GetChars(data1024));

				MailLogger.Debug("Read data bytes: 0x", dataHex);
				MailLogger.Debug("Read data ASCII:   ", dataAscii);
			}
			catch(Exception exc)
			{
				MailLogger.Error("MigrTcpClient::LogReadBytes", exc.Message);
			}
		}

       
		
		/// <summary>
		/// Builds one line in a memory stream. Each pass peeks at everything buffered and appends
		/// it; without a CRLF those bytes are consumed and more are read. Once found, only the
		/// line's remaining bytes are consumed. Example: chunk "AB" is consumed, then chunk
		/// "C\r\nD" gives line "ABC\r\nD" with CRLF at 3, so 3+2-(6-4)=3 bytes are consumed and "D"
		/// stays buffered. With SkipCLRF the two end bytes are left out of the result.
		/// </summary>
		public byte[] ReadByteLine(bool SkipCLRF)
		{

			MemoryStream line = new MemoryStream();

			byte[] buf = new byte[0];
			while(true)
			{
				int c = this.ReadBytes(null, 0, -1, true);
				line.Write(this.m_buffer, 0, c);			
				int crlf = -1;
				byte[] src = line.GetBuffer();
				// The whole accumulated line is scanned on each pass, so a CR and LF arriving in
				// different chunks are still found.
				for(int i=0; i<line.Length-1; i++)
				{
					if (src[i]==CLRF[0] && src[i+1]==CLRF[1])
					{
						crlf = i;
						break;
					}
				}
				if (crlf>=0)
				{
					ReadBytes(null, 0, crlf + CLRF.Length - ((int)line.Length - c), false);
					if (!SkipCLRF)
					{
						crlf += CLRF.Length;
					}
					buf = new byte[crlf];
					line.Position = 0;
					line.Read(buf, 0, buf.Length);

					if (this.logginOn) 
					{
						MailLogger.Debug("Read line");
						this.LogReadBytes(buf, 0, buf.Length);
					}
					break;
				}
				
				ReadBytes(null, 0, c, false);				
			}
			return buf;
		}

		/// <summary>
		/// Returns the line without CRLF, decoded as ASCII, so bytes above 127 become '?'.
		/// </summary>
		public string ReadLine()
		{
			byte[] buf = ReadByteLine(true);
			return new string(System.Text.ASCIIEncoding.ASCII.GetChars(buf));
		}
		#endregion

		/// <summary>
		/// Discards buffered bytes, logging them first, then reads and drops whatever the socket
		/// already holds; data arriving later is not waited for.
		/// </summary>
		public void EmptyReciveBuffer()
		{
			if (this.m_bufferPosition > 0)
			{
				MailLogger.Debug("Empty input buffer start");
				this.LogReadBytes(this.m_buffer, 0, this.m_bufferPosition);					
				MailLogger.Debug("Empty input buffer end");
			}
			this.m_bufferPosition = 0;
			if (!Connected)
			{
				return;
			}
			while (this.m_tcpClient.GetStream().DataAvailable)
			{
				MailLogger.Debug("Empty socket buffer start");
				// Passing m_buffer itself with count -1 reads one socket chunk and consumes it
				// without copying.
				this.ReadBytes(this.m_buffer, 0, -1, false);					
				MailLogger.Debug("Empty socket buffer end");
			}   
		}

		#region Private
		private MyTcpClient m_tcpClient = null;

		private byte[] m_buffer = null;
		private int m_bufferPosition = 0;
		private int m_reciveBufferSize = 1024;
		private int m_timeout = 60000;
		#endregion
	}

	/// <summary>
	/// Gives access to the underlying socket through Client and takes Connected from that socket.
	/// </summary>
	internal class MyTcpClient : TcpClient 
	{
		public Socket Client
		{
			get
			{
				return base.Client;
			}
		}

		public bool Connected
		{
			get
			{
				return this.Client.Connected;
			}
		}
	}
}
