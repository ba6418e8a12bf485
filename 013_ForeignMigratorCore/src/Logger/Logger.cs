/*
 * Defines combinable power-of-two log levels that fit in a byte, plus an error-notification
 * delegate signature.
 */
using System;
using System.IO;

namespace ForeignMigratorCore.Logger
{
	[Flags]
		public enum LogLevel : byte
	{
		Debug = 1,
		Info = 2,
		Warning = 4,
		Error = 8,
		Admin = 16
	}

	public delegate void ErrorEventHandler(object sender, ErrorEventArgs args);
}
