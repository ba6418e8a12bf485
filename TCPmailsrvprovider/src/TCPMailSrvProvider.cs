/*
 * Base classes for mail providers that talk to a server over a single TCP client. Server address,
 * port, timeout and protocol logging live in the provider's parameter store. Changing settings
 * closes the connection and starts a background probe that reads the greeting with a separate
 * client; Installed and Version wait for that probe to finish. The backup subclass logs in by
 * disconnecting and calling DoLogin, and a backup run is login, reading messages, then logout.
 * LoginAccount is set only while that run is in progress.
 */
using System;
using ForeignMigratorCore;
using System.Threading;
using System.Net.Sockets;
using MailMsgMigrMng;
using Translator = MailMsgMigrMng.Translator;

namespace TCPmailsrvprovider
{
	public abstract class TCPMailSrvProvider : MailSrvProvider
	{
		private MigrTcpClient m_tcpClient;
		protected abstract bool GetInstalled(string ServerAnswer);
		private bool m_installed = false;
		private Thread m_waitThread = null;

		protected string m_VersionString = null;

		public TCPMailSrvProvider(MailSrvProviderFlags MailSrvProviderFlags, string ServerName, ushort ServerPort) : base(MailSrvProviderFlags)
		{
			m_tcpClient = new MigrTcpClient();
			
			this.BeginUpdate();

			this.ServerName =  ServerName;
			this.ServerPort =  ServerPort;
			TimeOut =  60;
			LogginOn =  false;
			this.changed();
			this.EndUpdate(); 
		}
		
		/// <summary>
		/// The probe uses its own client with Timeout 0 and closes it in every case, so it never
		/// touches the session connection. Any failure is only logged, which leaves m_installed
		/// unchanged.
		/// </summary>
		private void tryConnectproc()
		{
			try
			{
				MigrTcpClient TCPClient = null;
				try
				{
					TCPClient = new MigrTcpClient();
					TCPClient.Timeout = 0;
					TCPClient.Connect(ServerName,  ServerPort);
					m_installed = GetInstalled(TCPClient.ReadLine());
				}
				finally
				{
					if( TCPClient != null )
						TCPClient.Close();
				}
			}
			catch( Exception exc)
			{
				MailLogger.Debug("TCPMailSrvProvider::TryConnectproc", exc.Message);
			}
		}
		
		protected void TryConnect()
		{
			m_waitThread = new Thread(new ThreadStart(tryConnectproc));
			m_waitThread.Start();
		}
		
		protected void WaitTryConnect()
		{
			if( m_waitThread != null )
				m_waitThread.Join();
		}
		
		public override bool Installed
		{
			get
			{
				WaitTryConnect();
				return m_installed;
			}
		}
		
		public override string Version
		{
			get
			{
				WaitTryConnect();
				if( m_VersionString != null)
					return m_VersionString;
				return IdString;
			}
		}

		public override string DisplayName
		{
			get
			{
				return ServerName + ":" + ServerPort;
			}
		}
		
		/// <summary>
		/// The IMAP subclass overrides this value with 16.
		/// </summary>
		public override int Priotity
		{
			get
			{
				return  1;
			}
		}
		
		public string ServerName
		{
			get
			{
				return GetParameterValue("Address");
			}
			set 
			{
				SetParameterValue("Address", value);
			}
		}
		
		public ushort ServerPort
		{
			get
			{
				return ushort.Parse(GetParameterValue("Port") );
			}
			set 
			{
				SetParameterValue("Port", value.ToString());
			}
		}
		
		/// <summary>
		/// Stored in seconds and returned in milliseconds; the setter raises values of 10 or less
		/// to 10, so the constructor's 60 reads back as 60000.
		/// </summary>
		public int TimeOut
		{
			get
			{
				return int.Parse(GetParameterValue("Timeout"))* 1000;
			}
			set 
			{
				if(value <= 10 ) value = 10;
				SetParameterValue("Timeout", value.ToString());
			}
		}
		
		public bool LogginOn
		{
			get
			{
				return bool.Parse(GetParameterValue("ProtocolLog"));
			}
			set 
			{
				SetParameterValue("ProtocolLog", value.ToString());
			}
		}

		/// <summary>
		/// The probe starts only when a nonzero port is configured.
		/// </summary>
		protected override void  doSettingsChanged()
		{
			Disconnect();
			if(ServerPort > 0) TryConnect();
		}
		
		public override void  CloseObjects()
		{
			Disconnect();
		}
		
		protected void Disconnect()
		{
			if(Connected)
			{
				DoDisconnect();
			}
		}
		
		protected virtual void  DoDisconnect()
		{
			LogDisconnect();
			m_tcpClient.Close();
		}
		
		protected bool Connected
		{
			get
			{
				return ( m_tcpClient != null ) && m_tcpClient.Connected;
			}
		}
		
		protected virtual void  DoConnect()
		{
			LogConnectStarted();
			m_tcpClient.Timeout = TimeOut;
			m_tcpClient.logginOn = LogginOn;
			m_tcpClient.Connect(ServerName, ServerPort);
			LogConnectFinished();
		}
		
		/// <summary>
		/// Connection errors are logged and swallowed here; CheckConnected reports a failure by
		/// testing Connected afterwards.
		/// </summary>
		protected void  Connect()
		{
			if(Connected) return ;
			try
			{
				DoConnect();
			}
			catch(Exception exc)
			{
				MailLogger.Error("TCPMailClient::Connect", exc);
			}
		}
		
		/// <summary>
		/// Reconnects only when Restore is true, and throws a connect exception whenever the link
		/// is still down.
		/// </summary>
		protected void  CheckConnected(bool Restore)
		{
			if(!Connected)
			{
				if(Restore)
				{
					Connect();
				}
				
			}
			if(!Connected)
			{
				LogConneciotnFailed();
				throw new MailSrvProviderConnectException("TCPMailClient::CheckConnected");
			}
		}
		
		protected void SendLine(string Data)
		{
			m_tcpClient.SendLine(Data);
		}
		protected void SendBytes(byte[] data)
		{
			m_tcpClient.SendBytes(data);
		}
		protected string ReadLine()
		{
			return m_tcpClient.ReadLine();
		}
		
		protected void EmptyReciveBuffer()
		{
			m_tcpClient.EmptyReciveBuffer();
		}
		
		protected byte[] ReadByteLine(bool SkipCLRF)
		{
			return m_tcpClient.ReadByteLine(SkipCLRF);
		}
		protected bool GetDataAvailable()
		{
			return m_tcpClient.GetDataAvailable();
		}
	}

	public abstract class TCPMailSrvBackupProvider : TCPMailSrvProvider
	{
		private CMailAccount  m_loginAccount;
		public TCPMailSrvBackupProvider(MailSrvProviderFlags MailSrvProviderFlags, string ServerName, ushort ServerPort) : base(MailSrvProviderFlags, ServerName, ServerPort)
		{
			
		}
		
		protected CMailAccount LoginAccount
		{
			get
			{
				return m_loginAccount;
			}
		}
		
		/// <summary>
		/// Succeeds only if Login does not throw; the session is closed right away.
		/// </summary>
		protected override bool  DoCheckAccount(CMailAccount MailAccount)
		{
			Login(MailAccount);
			DoLogout();
			return true;
		}
		
		protected override void  DoBackupMessages(CMailAccount MailAccount, CDumper Dumper)
		{
			Login(MailAccount);
			try
			{
				m_loginAccount =  MailAccount;
				try
				{
					DoReadMessages(Dumper);
				}
				finally
				{
					DoLogout();
				}
			}
			finally
			{
				m_loginAccount = null;
			}
		}
		
		/// <summary>
		/// Connection failures are rethrown as they are. Any other failure is wrapped as an
		/// authentication error naming the server and account.
		/// </summary>
		protected void  Login(CMailAccount MailAccount)
		{
			try
			{
				Disconnect();
				DoLogin(MailAccount);
			}
			catch(Exception exc)
			{
				LogAuthenticationFailed(MailAccount);
				if(exc is MailSrvProviderConnectException) 
					throw exc;
				throw new MailSrvProviderAccounException
					(Translator.Format("ERR_AUTHENTICATION_FAILED", this.DisplayName, MailAccount.DisplayName ), exc);
			}
		}
		
		protected virtual void  DoLogin(CMailAccount MailAccount)
		{
			CheckConnected(true);
		}
		protected virtual void  DoLogout()
		{
			Disconnect();
		}
		/// <summary>
		/// Reads messages 0 to Count-1. A failed message is logged and counted; the loop then goes
		/// on unless CanCotinueWork rejects the error, or stops early on an account exception.
		/// After the loop, one summary exception reports how many messages failed out of the total.
		/// </summary>
		protected virtual void  DoReadMessages(CDumper Dumper)
		{

			int Count = 0;
			try
			{
				Count = DoGetMessagesCount();
			}
			catch (Exception exc)
			{
				MailLogger.Error("TCPMailSrvBackupProvider::DoGetMessagesCount", exc);
				throw new MailSrvProviderAccounException
					(Translator.Format("ERR_GET_MESSAGE_COUNT", LoginAccount.UserName, this.DisplayName), exc);
			}
			

			LogMessageCount(Count, LoginAccount);

			int i = 0;
			int ErrorCount = 0;
			while (i < Count)
			{
				try
				{
					MailLogger.Debug("Start read message number " + i.ToString());
					DoReadMessage(i, Dumper);
					MailLogger.Debug("End read message number " + i.ToString());
					LogMessageReaded(i, LoginAccount);
					i++;
				}
				catch (Exception exc)
				{
					LogReadMessageFailed(i, LoginAccount);
					MailLogger.Error("TCPMailSrvBackupProvider::DoReadMessages", exc);

					if (CanCotinueWork(exc) == false)
						throw exc;

					if (exc is MailSrvProviderAccounException)
						break;

					ErrorCount++;
					i++;
				}
			}
			if (ErrorCount > 0)
				throw new MailSrvProviderException(
					Translator.Format("ERR_LOAD_MESSAGES", ErrorCount, Count, LoginAccount.UserName, this.DisplayName));
		}

		protected abstract int DoGetMessagesCount();
		
		protected abstract void  DoReadMessage(int MessageNumber, CDumper Dumper);
	}
	
}
