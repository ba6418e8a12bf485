/*
 * Exception type for migrator errors; the protected constructor is the one runtime serialization
 * calls to rebuild an instance from stored data.
 */
using System;

namespace ForeignMigratorCore
{
	[Serializable]
	public class MigratorException : ApplicationException
	{
		public MigratorException () {}
		public MigratorException (string message) : base (message) {}
		public MigratorException (string message, Exception innerException)
			: base (message, innerException) {}
		protected MigratorException (System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context) : base (info, context) {}
	}
}
