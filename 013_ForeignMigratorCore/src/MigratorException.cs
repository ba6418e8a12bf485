/*
 * Defines the migrator's own exception type, deriving from ApplicationException and passing each
 * constructor straight to the base.
 */
using System;
using System.Runtime.Serialization;

namespace ForeignMigratorCore
{
	[Serializable()]
	public class MigratorException : ApplicationException
	{
		public MigratorException()
			: base()
		{}

		public MigratorException(string message)
			: base(message)
		{}


		public MigratorException(string message, Exception innerException)
			: base(message, innerException)
		{}

		/// <summary>
		/// The deserialization constructor that a [Serializable] exception needs to be rebuilt from
		/// SerializationInfo.
		/// </summary>
		protected MigratorException(SerializationInfo info,StreamingContext context)
			: base(info, context)   
		{}
	}
}
