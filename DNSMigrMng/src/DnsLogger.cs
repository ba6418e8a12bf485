/*
 * Static facade over the core Logger, Translator and Msc.HandleException, so DNS code logs through
 * one class. Admin messages are written to both the admin and the debug log. AdminString overloads
 * first turn a message id into text through Translator. The exception overloads of Error log only
 * the exception's Message, not its type or stack trace.
 */
using System;
using ForeignMigratorCore.Logger;

namespace DNSMigrMng
{
    public class DnsLogger
    {
        public static void Admin(string message)
        {
            Logger.Admin(message);
            Logger.Debug(message);
        }
        public static void Admin(string message, string detail)
        {
            Logger.Admin(message,detail);
            Logger.Debug(message,detail);
        }
        /// <summary>
        /// Looks up the message text for the id, then logs it as an admin message.
        /// </summary>
        public static void AdminString(string messageId)
        {
            Admin(Translator.GetString(messageId));
        }
        /// <summary>
        /// The id's text is formatted with the given arguments before being logged.
        /// </summary>
        public static void AdminString(string messageId, object [] o)
        {
            Admin(Translator.Format(messageId,o));
        }
        public static void Debug(string message)
        {
            Logger.Debug(message);
        }    
        public static void Debug(string message, string detail)
        {
            Logger.Debug(message,detail);
        }    
        public static void Error(string message)
        {
            Logger.Error(message);
        }
        /// <summary>
        /// Only e.Message is logged; a null exception throws NullReferenceException here.
        /// </summary>
        public static void Error(Exception e)
        {
            Logger.Error(e.Message);
        }
        public static void Error(string message, Exception e)
        {
            Logger.Error(message,e.Message);
        }
        public static void Error(string message, string detail)
        {
            Logger.Error(message,detail);
        }
        public static void Warning(string message)
        {
            Logger.Warning(message);
        }
        public static void Warning(string message, string detail)
        {
            Logger.Warning(message,detail);
        }
        public static void Info(string message)
        {
            Logger.Info(message);
        }
        public static void Info(string message, string detail)
        {
            Logger.Info(message,detail);
        }
        public static void RegisterError(Exception e)
        {
            Logger.RegisterError(e);
        }
        public static void IgnoreError(Exception e)
        {
            Logger.IgnoreError(e);
        }
        /// <summary>
        /// Passes straight to the core handler; throwFurther decides whether the exception is
        /// rethrown.
        /// </summary>
        public static void HandleException(Exception e, bool throwFurther, bool writeLog)
        {
            ForeignMigratorCore.Msc.HandleException(e, throwFurther, writeLog);
        }
    }
}
