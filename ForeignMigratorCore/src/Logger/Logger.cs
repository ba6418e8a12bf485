namespace ForeignMigratorCore.Logger
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Text;
	using System.Reflection;

	public
		class Logger
	{
		/// <summary>
		/// One level of the nested error scope. Lists and handlers are created lazily and released
		/// on Dispose.
		/// </summary>
		private class Session:IDisposable
		{
			public IList Errors
			{
				get
				{
					if (m_errors==null)
						m_errors=new ArrayList();
					return m_errors;
				}
			}
			public IList Warnings
			{
				get
				{
					if(m_warnings==null)
						m_warnings=new ArrayList();
					return m_warnings;
				}
			}
			public ErrorEventHandler m_ErrorHandler;
			public ErrorEventHandler m_WarningHandler;
			/// <summary>
			/// Appends this session's errors and warnings to the target; the target's existing
			/// entries are kept.
			/// </summary>
			public void CopyTo(Logger.Session session)
			{
				if(m_errors!=null)
				{
					foreach(Exception err in m_errors)
					{
						session.Errors.Add(err);
					}
				}
				if(m_warnings!=null)
				{
					foreach(Exception err in m_warnings)
					{
						session.Warnings.Add(err);
					}
				}
			}
			public void		Dispose()
			{
				cleanupErrorHandler();
				cleanupWarningHandler();
				cleanupErrors();
				cleanupWarnings();
				GC.SuppressFinalize(this);
			}
			private void cleanupWarnings()
			{
				if(m_warnings!=null)
				{
					m_warnings.Clear();
					m_warnings=null;
				}
			}
			private void cleanupErrors()
			{
				if(m_errors!=null)
				{
					m_errors.Clear();
					m_errors=null;
				}
			}
			private void cleanupWarningHandler()
			{
				if(m_WarningHandler!=null)
				{
					foreach(Delegate del in m_WarningHandler.GetInvocationList())
					{
						ErrorEventHandler h=((ErrorEventHandler)del);
						m_WarningHandler-=h;
					}
					m_WarningHandler=null;
				}
			}
			private void cleanupErrorHandler()
			{
				if(m_ErrorHandler!=null)
				{
					foreach(Delegate del in m_ErrorHandler.GetInvocationList())
					{
						ErrorEventHandler h=((ErrorEventHandler)del);
						m_ErrorHandler-=h;
					}
					m_ErrorHandler=null;
				}
			}
			private IList m_errors;
			private IList m_warnings;
		}
		#region SessionList
		private class SessionList
		{
			public SessionList()
			{
				
			}
			static SessionList()
			{
				m_sessionList=new ArrayList();
				m_sessions=new Hashtable();
				m_rootSessionId=Guid.NewGuid();
				openSession(m_rootSessionId);
			}
			public static Session CurrentSession
			{
				get
				{
                    return getSession(m_currentSessionId);
				}
			}
			public static void OpenSession()
			{
				openSession(Guid.NewGuid());
			}
			/// <summary>
			/// The root session is never closed: with one session left this returns. moveToParent
			/// is ignored, so collected errors always pass to the parent.
			/// </summary>
			public static void CloseSession(bool moveToParent)
			{
				Session sessionToDispose;
				lock(typeof(SessionList))
				{
					if(m_sessionList.Count==1)return;
					// Fetched before the current id changes, so it still points at the session
					// being closed.
					sessionToDispose=Logger.currentSession;
					m_sessions.Remove(m_currentSessionId);
					m_sessionList.RemoveAt(m_sessionList.Count-1);
                    m_currentSessionId=(Guid)m_sessionList[m_sessionList.Count-1];
					sessionToDispose.CopyTo(Logger.currentSession);
					sessionToDispose.Dispose();
				}
			}
			private static void openSession(Guid sessionId)
			{
				lock(typeof(SessionList))
				{
					m_sessions.Add(sessionId,new Session());
					m_sessionList.Add(sessionId);
					m_currentSessionId=sessionId;
				}
			}
			private static Session getSession(Guid sessionId)
			{
				Session session;
				lock(m_sessions)
				{
					session=(Session)m_sessions[sessionId];
				}
				return session;
			}
			/// <summary>
			/// The static constructor opens the root session, which is never closed.
			/// </summary>
			private static readonly Guid m_rootSessionId;
			private static Guid m_currentSessionId;
			private static IList m_sessionList;
			private static Hashtable m_sessions;
		}
		#endregion

		#region EventProcessor
		private class EventProcessor
		{
			/// <summary>
			/// Handlers run in order until one sets Canceled; a handler that throws is skipped.
			/// Returns false when there is no handler or none cancels, so callers rethrow.
			/// </summary>
			public static bool Process(ErrorEventHandler eventHandler,Exception ex)
			{
				if (eventHandler==null) 
					return false;
				ErrorEventArgs args=new ErrorEventArgs(ex);
				foreach(Delegate del in eventHandler.GetInvocationList())
				{
					ErrorEventHandler h=((ErrorEventHandler)del);
					try
					{
						h(null,args);
						if(args.Canceled)return true;
					}
					catch{}
				}
				return false;
			}
            
			public static void Register(IList eventList,Exception ex)
			{
				eventList.Add(ex);
			}
			/// <summary>
			/// Stops at the first uncanceled exception and rethrows it; later entries stay in the
			/// list unprocessed.
			/// </summary>
			public static void ProcessRegistered(ErrorEventHandler eventHandler,IList eventList)
			{
				foreach(Exception ex in eventList)
				{
					if(!EventProcessor.Process(eventHandler,ex))
					{
						throw ex;
					}
				}
				
			}
			public static void ResetRegistred(IList eventlist)
			{
				eventlist.Clear();
			}
			
		}
		#endregion
		#region ctor
			static Logger()
		{
			m_writers=new ArrayList();
		}
		#endregion ctor

		#region properties
			/// <summary>
			/// Handlers attach to whichever session is current at subscription time and are dropped
			/// when that session closes.
			/// </summary>
			public static event ErrorEventHandler OnError
		{
			add{currentSession.m_ErrorHandler+=value;}
			remove{currentSession.m_ErrorHandler-=value;}
		}
		public static event ErrorEventHandler OnWarning
		{
			add{currentSession.m_WarningHandler+=value;}
			remove{currentSession.m_WarningHandler-=value;}
		}
		private static Session currentSession
		{
			get{return SessionList.CurrentSession;}
		}

		#endregion

		/// <summary>
		/// Method to add log writer to pool of log writers.
		/// </summary>
		/// <param name="writer">AbstractLogWriter instance</param>
		/// <returns>The added writer, or an already registered writer of the same type</returns>
		/// <seealso cref="ForeignMigratorCore.Logger.AbstractLogWriter">InplaceAdminFileLogWriter</seealso>
		public static AbstractLogWriter AddLogWriter(AbstractLogWriter writer)
		{
			if (writer==null)
				throw new ArgumentNullException("writer");

			// Names must be unique. A second writer of an already registered type is not added;
			// the existing instance is returned instead.
			lock(m_writers)
			{
				if (GetLogWriter(writer.Name)!=null)
					throw new ArgumentException("Writer with name \""+writer.Name+"\" alredy exists");
				Type type=writer.GetType();
				foreach (AbstractLogWriter item in m_writers)
				{
					if (item.GetType()==type)
						return(item);
				}
				m_writers.Add(writer);
				return(writer);
			}
		}

		/// <summary>
		/// Method to get writers by type.
		/// </summary>
		/// <param name="logWriterType"></param>
		/// <returns>list of AbstractLogWriters whose type is logWriterType</returns>
		public static AbstractLogWriter[] GetLogWriters(Type logWriterType)
		{
			if (logWriterType==null)
				return new AbstractLogWriter[0];

			lock(m_writers)
			{
				ArrayList list=new ArrayList();
				foreach (AbstractLogWriter item in m_writers)
				{
					if (item.GetType().Equals(logWriterType))
						list.Add(item);
				}
				return (AbstractLogWriter[]) list.ToArray(typeof(AbstractLogWriter));
			}
		}

		/// <summary>
		/// Method to get writer by name.
		/// </summary>
		/// <param name="name">Name of AbstractLogWriter</param>
		/// <returns>AbstractLogWriter for name </returns>
		public static AbstractLogWriter GetLogWriter(string name)
		{
			lock(m_writers)
			{
				foreach (AbstractLogWriter writer in m_writers)
				{
					if (writer.Name==name)
						return(writer);
				}
				return(null);
			}
		}

		/// <summary>
		/// Method to remove reference to AbstractLogWriter instance from pool of log writers.
		/// </summary>
		/// <param name="logWriterType">type of AbstractLogWriter to remove</param>
		public static void RemoveLogWriter(Type logWriterType)
		{
			if (logWriterType==null)
				return;

			lock(m_writers)
			{
				for (int i=m_writers.Count-1;i>=0;i--)
				{
					if (m_writers[i].GetType()==logWriterType)
					{
						m_writers.RemoveAt(i);
						return;
					}
				}
			}
		}
		/// <summary>
		/// Method to remove the given object from pool of log writers.
		/// </summary>
		/// <param name="logWriterType">object to remove</param>
		public static void RemoveLgWriter(IList logWriterType)
		{
			if (logWriterType==null)
				return;

			lock(m_writers)
			{
				// Removes an item only when the given object itself is in the pool.
				m_writers.Remove(logWriterType);
			}
		}
        

		/// <summary>
		/// Opens a new nested error session.
		/// </summary>
		public static void OpenSession()
		{
			SessionList.OpenSession();
		}

		/// <summary>
		/// Closes the current session and passes its registered errors to the parent session.
		/// </summary>
		public static void CloseSession(bool moveToParent)
		{
			SessionList.CloseSession(moveToParent);
		}

		/// <summary>
		/// Throws ex back to the caller unless a current-session error handler cancels it.
		/// </summary>
		public static void ProcessError(Exception ex)
		{
			if(EventProcessor.Process(currentSession.m_ErrorHandler,ex))
				return;
			throw ex;
		}
		public static void RegisterError(Exception ex)
		{
			EventProcessor.Register(currentSession.Errors,ex);
		}
		public static void ProcessRegisteredErrors()
		{
			EventProcessor.ProcessRegistered(currentSession.m_ErrorHandler,currentSession.Errors);
		}
		public static void ResetRegistredErrors()
		{
			EventProcessor.ResetRegistred(currentSession.Errors);
		}
		public static void ProcessWarning(Exception ex)
		{
			if(EventProcessor.Process(currentSession.m_WarningHandler,ex))
				return;
			throw ex;
		}
		public static void RegisterWarning(Exception ex)
		{
			EventProcessor.Register(currentSession.Warnings,ex);
		}
		public static void ProcessRegisteredWarnings()
		{
			EventProcessor.ProcessRegistered(currentSession.m_WarningHandler,currentSession.Warnings);
		}
		public static void ResetRegistredWarnings()
		{
			EventProcessor.ResetRegistred(currentSession.Warnings);
		}

	#region Log methods

		/// <summary>
		/// Method for logging to all log writers with precision.
		/// </summary>
		/// <param name="level">Type of logging</param>
		/// <param name="message">Summary message</param>
		/// <param name="details">Detail message</param>
		public static void Log(LogLevel level, string message, string details)
		{
			// Writers run under the pool lock, so a writer must not add or remove writers. A
			// failing writer is skipped without stopping the others.
			lock(m_writers)
			{
				foreach (AbstractLogWriter writer in m_writers)
				{
					try
					{
						writer.WriteLog(level, message, details);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Logging with LogData structure.
		/// </summary>
		/// <param name="logData">Object to logging</param>
		public static void Log(LogData logData)
		{
			lock(m_writers)
			{
				foreach (AbstractLogWriter writer in m_writers)
				{
					try
					{
						writer.WriteLog(logData);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Logs an ignored exception as a warning.
		/// </summary>
		/// <param name="description">Additional error description</param>
		/// <param name="ex">Exception instance</param>
		public static void IgnoreError(string description, Exception ex)
		{
			if (ex!=null)
				Warning(string.Format("Exception ignored: {0} ( {1} )", 
					description,
					ex.ToString()), GetExceptionMessage(ex));
			else
				Warning(string.Format("Exception ignored: {0}", description), null);
		}

		/// <summary>
		/// Processing exception without addition description
		/// </summary>
		/// <param name="ex">Exception instance</param>
		public static void IgnoreError(Exception ex)
		{
			IgnoreError("", ex);
		}

		/// <summary>
		/// Logging low priority messages with details information.
		/// </summary>
		/// <param name="message">Summary information</param>
		/// <param name="details">Detail information</param>
		public static void Debug(string message, string details)
		{
			Log(LogLevel.Debug, message, details);
		}
		
		/// <summary>
		/// Logging low priority messages.
		/// </summary>
		/// <param name="message">Message</param>
		public static void Debug(string message)
		{
			Debug(message, null);
		}
	
		/// <summary>
		/// Logging information messages with details information.
		/// </summary>
		/// <param name="message">Summary information</param>
		/// <param name="details">Detail information</param>
		public static void Info(string message, string details)
		{
			Log(LogLevel.Info, message, details);
		}
		
		/// <summary>
		/// Logging information messages.
		/// </summary>
		/// <param name="message">Information message</param>
		public static void Info(string message)
		{
			Info(message, null);
		}
		
		/// <summary>
		/// Logging warning messages with details information.
		/// </summary>
		/// <param name="message">Summary information</param>
		/// <param name="details">Details information</param>
		public static void Warning(string message, string details)
		{
			Log(LogLevel.Warning, message, details);
		}
		
		/// <summary>
		/// Logging warning messages.
		/// </summary>
		/// <param name="message">Warning message</param>
		public static void Warning(string message)
		{
			Warning(message, null);
		}
		
		/// <summary>
		/// Logging administrator messages with details information.
		/// </summary>
		/// <param name="message">Summary information</param>
		/// <param name="details">Detail information</param>
		public static void Admin(string message, string details)
		{
			Log(LogLevel.Admin, message, details);
		}
		
		/// <summary>
		/// Logging administrator messages
		/// </summary>
		/// <param name="message">Administrator message</param>
		public static void Admin(string message)
		{
			Admin(message, null);
		}
		
		/// <summary>
		/// Logging exception messages with details information.
		/// </summary>
		/// <param name="message">Summary information</param>
		/// <param name="details">Details information</param>
		public static void Error(string message, string details)
		{
			Log(LogLevel.Error, message, details);
		}
		
		/// <summary>
		/// Logging exception messages.
		/// </summary>
		/// <param name="error">Exception instance</param>
		/// <param name="message">Summary information</param>
		public static void Error(string message, Exception error)
		{
			Log(LogLevel.Error, message, GetExceptionMessage(error));
		}
		
		/// <summary>
		/// Logging error messages.
		/// </summary>
		/// <param name="message">Error message</param>
		public static void Error(string message)
		{
			Log(LogLevel.Error, message, null);
		}

		/// <summary>
		/// This method unwrapes exceptions.
		/// </summary>
		/// <param name="ex">Exception instance</param>
		/// <returns>List of all messages in current exceptoin </returns>
		private static string GetExceptionMessage(Exception ex)
		{
			// Reflection wrappers are skipped so the message names the real failure. Output is the
			// outer message, then each inner message on its own line.
			if (ex is TargetInvocationException && ex.InnerException!=null)
				return(GetExceptionMessage(ex.InnerException));
			StringBuilder builder=new StringBuilder(300);
			builder.Append(ex.Message);
			builder.Append(Environment.NewLine);
			if (ex.InnerException!=null)
			{
				builder.Append("Additional error information:");
				builder.Append(Environment.NewLine);
				do 
				{
					ex=ex.InnerException;
					builder.Append(ex.Message);
					builder.Append(Environment.NewLine);
				} while (ex.InnerException!=null);
			}
			return(builder.ToString());
		}
		#endregion // Log methods
	
		private static IList m_writers; 

	}	
}
