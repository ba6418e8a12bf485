/*
 * Static wrapper that passes each call on to ForeignMigratorCore.Logger.Logger. Admin messages are
 * written to the debug log as well, AdminString turns a message id into text through Translator
 * first, and the overloads that take an exception log only its Message text. HandleException hands
 * the exception to ForeignMigratorCore.Msc, which applies the flags for rethrowing and logging.
 */
using System;

namespace MailMsgMigrMng
{
	/// <summary>
	/// Обёртка над логгером ядра мигратора
	/// </summary>
	public class MailLogger
	{
		public MailLogger()
		{
		}

		/// <summary>
		/// Writes the same message twice, to the admin log and to the debug log.
		/// </summary>
		public static void Admin( string message)
		{
			ForeignMigratorCore.Logger.Logger.Admin( message);
			ForeignMigratorCore.Logger.Logger.Debug( message);
		}

		public static void Admin( string message, string detail)
		{
			ForeignMigratorCore.Logger.Logger.Admin( message, detail);
			ForeignMigratorCore.Logger.Logger.Debug( message, detail);
		}

		public static void AdminString( string messageId)
		{
			Admin( Translator.GetString( messageId));
		}

		/// <summary>
		/// Translator.Format builds the text from the message id and the given objects before it is
		/// logged.
		/// </summary>
		public static void AdminString( string messageId, object[] o)
		{
			Admin( Translator.Format( messageId, o));
		}

		public static void Debug( string message)
		{
			ForeignMigratorCore.Logger.Logger.Debug( message);
		}

		public static void Debug( string message, string detail)
		{
			ForeignMigratorCore.Logger.Logger.Debug( message, detail);
		}

		public static void Error( string message)
		{
			ForeignMigratorCore.Logger.Logger.Error( message);
		}

		/// <summary>
		/// Only e.Message is passed on, so the exception type and stack trace are not logged here.
		/// </summary>
		public static void Error( System.Exception e)
		{
			ForeignMigratorCore.Logger.Logger.Error( e.Message);
		}

		public static void Error( string message, System.Exception e)
		{
			ForeignMigratorCore.Logger.Logger.Error( message, e.Message);
		}

		public static void Error( string message, string detail)
		{
			ForeignMigratorCore.Logger.Logger.Error( message, detail);
		}

		public static void Warning( string message)
		{
			ForeignMigratorCore.Logger.Logger.Warning( message);
		}

		public static void Warning( string message, string detail)
		{
			ForeignMigratorCore.Logger.Logger.Warning( message, detail);
		}

		public static void Info( string message)
		{
			ForeignMigratorCore.Logger.Logger.Info( message);
		}

		public static void Info( string message, string detail)
		{
			ForeignMigratorCore.Logger.Logger.Info( message, detail);
		}

		public static void RegisterError( System.Exception e)
		{
			ForeignMigratorCore.Logger.Logger.RegisterError( e);
		}

		public static void IgnoreError( System.Exception e)
		{
			ForeignMigratorCore.Logger.Logger.IgnoreError( e);
		}

		/// <summary>
		/// CAccountMng calls this with throwFurther false and writeLog true, which logs a dump
		/// parse error and returns without rethrowing.
		/// </summary>
		public static void HandleException( System.Exception e, bool throwFurther, bool writeLog)
		{
			ForeignMigratorCore.Msc.HandleException( e, throwFurther, writeLog);
		}
	}
}
