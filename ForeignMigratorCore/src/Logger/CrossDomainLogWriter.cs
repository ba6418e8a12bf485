/*
 * Forwards log entries from a child application domain to the Logger of the domain that set it up.
 * SetDomainLogger, run in the parent, stores the parent domain in the child's domain data and then
 * runs CreateCrossDomainLog inside the child, which registers a trace writer and an admin writer
 * there. Each write puts a LogData into the parent's domain data, runs WriteCrossDomainLog in the
 * parent to pass it to that domain's Logger, and then clears the slot.
 */
namespace ForeignMigratorCore.Logger
{
	using System;

	public class CrossDomainLogWriter:AbstractLogWriter
	{
		#region constructor
			public CrossDomainLogWriter(string name):base(name)
		{
		}
		#endregion constructor

		#region methods
			protected override void  physicalWrite(LogLevel level, DateTime date, string message, string details)
		{
			// The flag is static, so it is shared by both writers in this domain. A write that
			// arrives while another is in progress is dropped, so a callback that logs back
			// through these writers cannot recurse.
			if(m_dowrite)
				return;
			try
			{
				m_dowrite=true;
				AppDomain rootApp=AppDomain.CurrentDomain.GetData(DOMAIN_LOGGER) as AppDomain;
				if(rootApp!=null)
				{
					rootApp.SetData(DOMAIN_LOGDATA,new LogData(level,message,details,date));
					rootApp.DoCallBack(new CrossAppDomainDelegate(WriteCrossDomainLog));
					rootApp.SetData(DOMAIN_LOGDATA,null);
				}
			}
			catch(Exception)
			{
			}
			// Reached after success and after a swallowed failure, so one failed forward does not
			// block later writes.
			m_dowrite=false;
		}
		public static void WriteCrossDomainLog()
		{
			// Runs inside the parent domain, so GetData reads the slot that physicalWrite just set
			// on that domain.
			LogData data=AppDomain.CurrentDomain.GetData(DOMAIN_LOGDATA) as LogData;
			if (data!=null)
				Logger.Log(data);
		}
		#endregion methods

		#region static
			public static bool IsCrossDomainLogOn()
		{
			return m_trace!=null && m_admin!=null;
		}
		public static void CreateCrossDomainLog()
		{
			if(m_trace==null)
			{
				m_trace=new TraceCrossDomainLogWriter("TraceCrossDomain");
				Logger.AddLogWriter(m_trace);
			}
			if(m_admin==null)
			{
				m_admin=new AdminCrossDomainLogWriter("AdminCrossDomain");
				Logger.AddLogWriter(m_admin);
			}
			// Each call adds another handler. On unload, the two writers are removed from this
			// domain's Logger by type and the static fields are reset.
			AppDomain.CurrentDomain.DomainUnload+=new EventHandler(OnDomainUnload);
		}
		private static void OnDomainUnload(object sender, EventArgs e)
		{
			if(m_trace!=null)
			{
				Logger.RemoveLogWriter(m_trace.GetType());
			}
			m_trace=null;
			if(m_admin!=null)
			{
				Logger.RemoveLogWriter(m_admin.GetType());
			}
			m_admin=null;
		}
		public static void SetDomainLogger(AppDomain domain) 
		{
			// Must precede the callback, because writers created in the child find no parent until
			// this slot is set, and until then they drop entries silently.
			domain.SetData(CrossDomainLogWriter.DOMAIN_LOGGER,AppDomain.CurrentDomain);
			domain.DoCallBack(new CrossAppDomainDelegate(CrossDomainLogWriter.CreateCrossDomainLog));
		}
		public const string DOMAIN_LOGGER="DomainLogger";
		private const string DOMAIN_LOGDATA="DomainLogData";
		private static CrossDomainLogWriter m_trace;
		private static CrossDomainLogWriter m_admin;
		private static bool m_dowrite=false;
		#endregion static
	}

	public class TraceCrossDomainLogWriter:CrossDomainLogWriter
	{
		public TraceCrossDomainLogWriter(string name):base(name)
		{
		}
		/// <summary>
		/// Together with the admin writer, this sends every level across exactly once: Admin goes
		/// through the admin writer and everything else goes through this one.
		/// </summary>
		protected override bool enableWrite(LogLevel level, DateTime date, string message, string details)
		{
			return (level!=LogLevel.Admin);
		}
	}
	public class AdminCrossDomainLogWriter:CrossDomainLogWriter
	{
		public AdminCrossDomainLogWriter(string name):base(name)
		{
		}
		protected override bool enableWrite(LogLevel level, DateTime date, string message, string details)
		{
			return (level==LogLevel.Admin);
		}
	}
}
