/*
 * Bit flags with distinct power-of-two values, so handling options combine with bitwise OR.
 */
using System;
using ForeignMigratorCore.Logger;

namespace IISMigrTool.ExceptionProcessing
{
	[Flags]
	internal enum HandlingType
	{
		Localization = 1,
		Customization = 2,
		Logging = 4,
		AdminLogging = 8,
		Register = 16,
		OutsideScope = 32
	}
}
