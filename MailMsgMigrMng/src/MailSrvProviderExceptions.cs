/*
 * Exception types for provider failures, all derived from MailSrvProviderException so a caller can
 * catch them with one handler. Each offers a message constructor, a message plus inner exception
 * constructor, and the protected constructor needed for serialization. CanCotinueWork treats the
 * connect and timeout kinds as fatal, and CheckBreak throws the user-break kind.
 */
using System;
using System.Runtime.Serialization;

namespace MailMsgMigrMng
{
	[Serializable]
	public class MailSrvProviderException : Exception
	{
		public MailSrvProviderException(string Message): base(Message)
		{
		}

		public MailSrvProviderException(string message, Exception innerException): base(message,innerException)
		{}

		/// <summary>
		/// Restores the exception when it is deserialized, which a [Serializable] exception needs.
		/// </summary>
		protected MailSrvProviderException(SerializationInfo info, StreamingContext context): base(info,context)
		{}

	}

	/// <summary>
	/// CanCotinueWork returns false for this type, stopping further work.
	/// </summary>
	[Serializable]
	public class MailSrvProviderConnectException : MailSrvProviderException
	{
		public MailSrvProviderConnectException(string Message): base(Message)
		{
		}

		public MailSrvProviderConnectException(string message, Exception innerException): base(message,innerException)
		{}

		protected MailSrvProviderConnectException(SerializationInfo info, StreamingContext context): base(info,context)
		{}
	}

	/// <summary>
	/// CanCotinueWork also treats this type as fatal.
	/// </summary>
	[Serializable]
	public class MailSrvProviderTimeOutException : MailSrvProviderException
	{
		public MailSrvProviderTimeOutException(string Message): base(Message)
		{
		}

		public MailSrvProviderTimeOutException(string message, Exception innerException): base(message,innerException)
		{}

		protected MailSrvProviderTimeOutException(SerializationInfo info, StreamingContext context): base(info,context)
		{}
	}

	[Serializable]
	public class MailSrvProviderAccounException : MailSrvProviderException
	{
		public MailSrvProviderAccounException(string Message): base(Message)
		{
		}

		public MailSrvProviderAccounException(string message, Exception innerException): base(message,innerException)
		{}

		protected MailSrvProviderAccounException(SerializationInfo info, StreamingContext context): base(info,context)
		{}
	}

	[Serializable]
	public class MailSrvProviderServerException : MailSrvProviderException
	{
		public MailSrvProviderServerException(string Message): base(Message)
		{
		}

		public MailSrvProviderServerException(string message, Exception innerException): base(message,innerException)
		{}

		protected MailSrvProviderServerException(SerializationInfo info, StreamingContext context): base(info,context)
		{}
	}

	/// <summary>
	/// Thrown by CheckBreak after logging, when the user has asked for processing to stop.
	/// </summary>
	[Serializable]
	public class MailSrvProviderUserBreakException : MailSrvProviderException
	{
		public MailSrvProviderUserBreakException(string Message): base(Message)
		{
		}

		public MailSrvProviderUserBreakException(string message, Exception innerException): base(message,innerException)
		{}

		protected MailSrvProviderUserBreakException(SerializationInfo info, StreamingContext context): base(info,context)
		{}
	}
}
