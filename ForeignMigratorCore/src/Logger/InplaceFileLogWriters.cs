/*
 * Writer types whose behavior comes entirely from their bases. Logger keeps at most one writer per
 * exact type and removes writers by type, so these subclasses let a second file writer of the same
 * kind be registered next to a TraceFileLogWriter or AdminFileLogWriter.
 */
namespace ForeignMigratorCore.Logger
{
	using System;

	public class InplaceTraceFileLogWriter:TraceFileLogWriter
	{
		#region constructor
			public InplaceTraceFileLogWriter(string name, string fileName):
			base(name,fileName)
		{
		}
		#endregion constructor
	}
	public class InplaceAdminFileLogWriter:AdminFileLogWriter
	{
		#region constructor
			public InplaceAdminFileLogWriter(string name, string fileName):
			base(name,fileName)
		{
		}
		#endregion constructor
	}
	public class InplaceFileLogWriter:TraceFileLogWriter
	{
		#region ctor
			public InplaceFileLogWriter(string name, string fileName):
			base(name,fileName)
		{
		}
		#endregion ctor

		#region methods
			/// <summary>
			/// Unlike its trace base, this writer also accepts Admin entries, so it records every
			/// level.
			/// </summary>
			protected override bool enableWrite(LogLevel level, DateTime date, string message, string details)
		{
			return true;
		}

		#endregion methods
	}
}
