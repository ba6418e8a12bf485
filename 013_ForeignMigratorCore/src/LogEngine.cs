/*
 * Manages a TextWriter owned by the caller for migration logs and forwards log messages to the
 * shared Logger. Init and Close take the writer by reference so they can replace or clear the
 * caller's variable. Message text goes to Logger.Logger.Log rather than to the writer, which only
 * receives a diagnostic block when a format string cannot be applied to its arguments.
 */
using System;
using System.IO;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Сводное описание для LogengEngine.
	/// </summary>
	internal class LogEngine
	{
		public LogEngine()
		{
		}

		public static void Init( ref TextWriter textWriter, string path,MigrLogType logType )
		{
			// Closing first lets Init be called again on the same variable without leaving the
			// earlier file open.
			if( textWriter != null )
			{
				textWriter.Close();
			}

			switch (logType)
			{
				case MigrLogType.MemoryLog:
					textWriter = new StringWriter();
					break;

				case MigrLogType.AppendToLog:
				case MigrLogType.CreateLog:
					string Directory = Path.GetDirectoryName( path );
					// GetDirectoryName gives an empty string for a bare file name, so no directory
					// is created in that case.
					if( Directory != null && Directory.Length > 0 && !System.IO.Directory.Exists( Directory ) )
					{
						System.IO.Directory.CreateDirectory( Directory );
					}

					if( logType == MigrLogType.AppendToLog )
					{
						textWriter = File.AppendText( path );
					}
					else
					{
						textWriter = File.CreateText( path );
					}
					break;
			}
		}

		public static void Close( ref TextWriter textWriter )
		{
			if( textWriter != null )
			{
				textWriter.Close();
				// Setting the caller's variable to null lets a later Init or Close see there is
				// nothing to close.
				textWriter = null;
			}
		}

		public static string ExtractText( TextWriter textWriter )
		{
			return string.Empty;
		}

		public static void Add( LogLevel logLevel, TextWriter textWriter, string logMsg )
		{
			Logger.Logger.Log( logLevel, logMsg, string.Empty );
		}

		/// <summary>
		/// Example: Add(level, w, "{0} of {1}", 3) makes string.Format throw FormatException, so
		/// the message and the argument 3 are written to w.
		/// </summary>
		public static void Add( LogLevel logLevel, TextWriter textWriter, string logMsg, params object[] args )
		{
			try
			{
				Add( logLevel, textWriter, string.Format( logMsg, args ) );
			}
			catch( ArgumentNullException )
			{
				writeInternalError( textWriter, logMsg, args, "Format or args is a null reference." );
			}
			catch( FormatException )
			{
				writeInternalError( textWriter, logMsg, args, "Format or args is a null reference." );
			}
		}

		public static void AddSeparationLine1( LogLevel logLevel, TextWriter textWriter )
		{
			Add( logLevel, textWriter, "--------------------------------------------------");
		}

		public static void AddSeparationLine2( LogLevel logLevel, TextWriter textWriter )
		{
			Add( logLevel, textWriter, "==================================================");
		}

		private static void writeInternalError( TextWriter textWriter, string logMsg, object[] args, string errMsg )
		{
			textWriter.WriteLine( "-----------------------------------------------------------" );
			textWriter.WriteLine( string.Format( @"Log Error ""{0}"": ", errMsg ) );
			textWriter.WriteLine( @"Message: " );
			textWriter.WriteLine( logMsg );
			textWriter.WriteLine( @"Args: " );
			foreach( object arg in args )
			{
				textWriter.WriteLine( arg.ToString() );
			}
			textWriter.WriteLine( @"===========================================================" );
		}
	}
}
