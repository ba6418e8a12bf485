/*
 * Does the work for the static log classes. Each class owns a TextWriter field and passes it by
 * reference to Init and Close, and by value to the Add methods. Init backs the writer with memory
 * or with a created or appended file. Entries go to Logger.Logger at the caller's level, and the
 * writer receives only the diagnostic block written when String.Format rejects a message.
 */
using System;
using System.IO;
using ForeignMigratorCore.Logger;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Shared logging engine used by the main and admin file logs
	/// </summary>
	internal class LogEngine
	{
		public static void Init(ref TextWriter textWriter, string path, MigrLogType logType)
		{
			// The previous writer is closed before the reference is overwritten, so its file is
			// released.
			if (textWriter != null)
			{
				textWriter.Close();
			}
			switch (logType)
			{
				case MigrLogType.MemoryLog:
					textWriter = new StringWriter();
					break;

				case MigrLogType.CreateLog:
				case MigrLogType.AppendToLog:
					// Path.GetDirectoryName returns an empty string for a bare file name, so a
					// directory is only created when the path names one.
					string dir = Path.GetDirectoryName(path);
					if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
					{
						Directory.CreateDirectory(dir);
					}
					// AppendText keeps the existing content, while CreateText truncates an
					// existing file to empty.
					textWriter = (logType == MigrLogType.AppendToLog) ? File.AppendText(path) : File.CreateText(path);
					break;
			}
		}

		public static void Close(ref TextWriter textWriter)
		{
			if (textWriter != null)
			{
				textWriter.Close();
				// Setting the caller's field to null makes a second Close do nothing.
				textWriter = null;
			}
		}

		public static string ExtractText(TextWriter textWriter)
		{
			return string.Empty;
		}

		public static void Add(LogLevel logLevel, TextWriter textWriter, string logMsg)
		{
			// The textWriter argument is not used here; the message goes to the shared logger with
			// an empty second argument.
			Logger.Logger.Log(logLevel, logMsg, string.Empty);
		}

		public static void Add(LogLevel logLevel, TextWriter textWriter, string logMsg, params object[] args)
		{
			try
			{
				// Example: the format "{0} of {1}" with the single argument 3 throws
				// FormatException because index 1 has no value, so the error block below is
				// written instead of an entry.
				LogEngine.Add(logLevel, textWriter, String.Format(logMsg, args));
			}
			catch (System.ArgumentNullException)
			{
				writeInternalError(textWriter, logMsg, args, "Format or args is a null reference.");
			}
			catch (System.FormatException)
			{
				writeInternalError(textWriter, logMsg, args, "Invalid format.");
			}
		}

		public static void AddSeparationLine1(LogLevel logLevel, TextWriter textWriter)
		{
			LogEngine.Add(logLevel, textWriter, "--------------------------------------------------");
		}

		public static void AddSeparationLine2(LogLevel logLevel, TextWriter textWriter)
		{
			LogEngine.Add(logLevel, textWriter, "==================================================");
		}

		private static void writeInternalError(TextWriter textWriter, string logMsg, object[] args, string errMsg)
		{
			// With no initialised writer, a formatting failure is dropped without output.
			if (textWriter == null)
			{
				return;
			}
			textWriter.WriteLine("-----------------------------------------------------------");
			textWriter.WriteLine(String.Format("Log Error \"{0}\": ", errMsg));
			textWriter.WriteLine("Message: ");
			textWriter.WriteLine(logMsg);
			textWriter.WriteLine("Args: ");
			if (args != null)
			{
				foreach (object obj in args)
				{
					// A null argument is printed as a marker, so ToString is never called on null.
					textWriter.WriteLine(obj == null ? "<NullReference>" : obj.ToString());
				}
			}
			textWriter.WriteLine("===========================================================");
		}
	}
}
