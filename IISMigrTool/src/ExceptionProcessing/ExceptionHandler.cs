using System;
using ForeignMigratorCore;
using IISMigrTool.Localization;
using Translator = IISMigrTool.Localization.Translator;

namespace IISMigrTool.ExceptionProcessing {
    /// <summary>
    /// Handles exceptions by applying configured rules
    /// </summary>
    internal class ExceptionHandler {
        #region Private Members

        private static string ExceptionDescription(Exception ex) {
            string description = "\r\n-----------------------------Exception_handled--------------------------------\r\n" +
                                ex.ToString() +
                                "\r\n------------------------------------------------------------------------------";
            return description;
        }

        #endregion //Private Members

        #region Public Methods

        /// <summary>
        /// Handle the exception by applying configured rules
        /// </summary>
        /// <param name="ex">Input exception</param>
        /// <param name="flags">How to handle</param>
        public static void Process(HandlingType flags, Exception ex) {
            Process(flags, ex, null);
        }

        /// <summary>
        /// Handle the exception by applying configured rules
        /// </summary>
        /// <param name="flags">How to handle</param>
        /// <param name="ex">Input exception</param>
        /// <param name="format">Message format if applicable</param>
        /// <param name="args">Format message arguments, if any</param>
        public static void Process(HandlingType flags, Exception ex, string format, params object[] args) {
            // A null exception is ignored regardless of flags.
            if (ex == null)
                return;

            string exMessage = null;

            // Without a format exMessage stays null, so a customized exception then carries a null
            // message.
            if (format != null) {
                if ((flags & HandlingType.Localization) == HandlingType.Localization)
                    exMessage = Translator.GetString(format, args);
                else
                    exMessage = string.Format(format, args);
            }

            // Wrapping happens before logging, so logs and the registered error show the
            // MigratorException with the original as inner exception.
            if ((flags & HandlingType.Customization) == HandlingType.Customization)
                ex = new MigratorException(exMessage, ex);

            if ((flags & HandlingType.Logging) == HandlingType.Logging)
                FileLog.AddLog(ExceptionDescription(ex));

            if ((flags & HandlingType.AdminLogging) == HandlingType.AdminLogging)
                AdminFileLog.AddLog(ExceptionDescription(ex));  

            if ((flags & HandlingType.Register) == HandlingType.Register)
                ForeignMigratorCore.Logger.Logger.RegisterError(ex);

            // Rethrow comes last so every other requested action has already run; throw ex resets
            // the stack trace of a non-wrapped exception.
            if ((flags & HandlingType.OutsideScope) == HandlingType.OutsideScope)
                throw ex;
        }
        #endregion //Public Methods
    }
}
