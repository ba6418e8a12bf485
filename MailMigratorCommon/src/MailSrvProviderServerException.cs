/*
 * Serializable subclass of MailSrvProviderException whose constructors pass the message, inner
 * exception or serialization data straight to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace MailMigratorCommon
{
	[Serializable()]
	public class MailSrvProviderServerException : MailSrvProviderException
	{
		public MailSrvProviderServerException(string Message)
			:base(Message)
		{
		}
		public MailSrvProviderServerException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
		/// <summary>
		/// Deserialization constructor, so a Serializable instance can be rebuilt from its
		/// SerializationInfo.
		/// </summary>
		protected MailSrvProviderServerException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
