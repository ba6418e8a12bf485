/*
 * Byte-sized log levels that combine as flags; for example, Warning | Error gives 0x0C.
 */
using System;

namespace ForeignMigratorCore.Logger
{
	[Flags]
	public enum LogLevel : byte
	{
		Debug = 0x01,
		Info = 0x02,
		Warning = 0x04,
		Error = 0x08,
		Admin = 0x10,
	}
}
