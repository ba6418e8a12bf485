using System;
using System.Xml;
using System.IO;
using ForeignMigratorCore;

namespace FTPMigrMng
{
	#region FtpProvider

    /// <summary>
    /// Element and attribute names of the FTP dump file. Read matches them exactly, so changing any
    /// value makes existing dumps unreadable.
    /// </summary>
    public class FtpDumper : ForeignMigratorCore.Dumper
    {
        public const string FTP_DOMAIN = "FtpDomain";
        public const string FTP_USER = "FtpUser";
        /// <summary>
        /// This is the literal element name in existing dumps and must stay as written.
        /// </summary>
        public const string FTP_FOLDER = "FtpFoder";
        public const string NAME = "Name";
        public const string PASSWORD = "Password";
        public const string VPATH = "VPath";
        public const string DUMPPATH = "DumpPath";
        public const string FTP_ACCESS = "AccessFlags";
        public const string FTP_MESSAGE = "ServerMessage";
        public const string MSG_CODE = "Code";
        public const string MSG_TEXT = "Text";
        public const string MSG_SHOW = "Display";
        /// <summary>
        /// These three attribute names are used at both domain level and user level.
        /// </summary>
        public const string MAX_DISK_SPACE = "MaxDispSpace";
        public const string MAX_CONNECTIONS = "MaxConnections";
        public const string MAX_BANDWIDTH = "MaxBandWidth";
        public const string WINDOWSUSER = "WinUser";
        private string m_domainpath = null;

        public FtpDumper(ForeignMigratorCore.DumpDescription DumpDescription) : base(DumpDescription)
        {
        }

        protected override string DumperFileName
        {
            get { return "FtpMigrator.xml";}
        }

        protected override string DumperFolder
        {
            get { return "FtpMigrator";}
        }

        protected override string DumperRootElement
        {
            get { return "Dump";}
        }

        protected override string UniqueFolderPrefix
        {
            get { return FTP_DOMAIN;}
        }

        /// <summary>
        /// Creates the domain's folder and remembers its path. A second call before EndBackupDomain
        /// replaces the remembered path, and the earlier folder stays on disk.
        /// </summary>
        public void BeginBackupDomain(FtpDomain domain)
        {
            if (domain == null)
                throw new ArgumentNullException("domain");

            m_domainpath = createUniqueFolderInDump();
        }

        /// <summary>
        /// Ends backup operation
        /// </summary>
        /// <param name="Cancel">If true deletes the domain backup folder</param>
        public void EndBackupDomain(FtpDomain domain, bool Cancel)
        {
            if (domain == null)
                throw new ArgumentNullException("domain");
            // Each End needs a preceding Begin. The path is cleared at the end, so every Begin
            // pairs with exactly one End.
            if (m_domainpath == null)
                throw new Exception("Call BeginBackupDomain first!");

            if (Cancel)
            {
                try
                {
                    // A failed delete is only logged through IgnoreError. The path is still
                    // cleared below.
                    Directory.Delete(m_domainpath, true);
                }
                catch (Exception e)
                {
                    FtpLogger.IgnoreError(e);
                }
            }
            else
            {
                // Only the last segment of the folder path goes into the dump.
                domain.DumpFolder = Path.GetFileName(m_domainpath);
                // The domain is written only when not cancelled, so a cancelled domain leaves a
                // deleted folder and no element.
                domain.Write(DumpWriter);
            }

            m_domainpath = null;
        }

        /// <summary>
        /// Must be called in BeginBackupDomain..EndBackupDomain
        /// </summary>
        public string CurrentDomainBackupFolder
        {
            get
            {
                return m_domainpath;
            }
        }

        /// <summary>
        /// Checks whether the domain name can be processed
        /// </summary>
        public bool CanProcessDomain(string DomainName)
        {
            // Null and empty names are rejected. Whitespace-only names pass.
            return DomainName != null && DomainName != String.Empty;
        }

        /// <summary>
        /// Finds next domain in dump file or returns null if DOMAIN is not found
        /// </summary>
        /// <returns>Next FtpDomain backup in a file</returns>
        public FtpDomain NextDomain()
        {
            // Tests the current node before advancing, so a reader already on a domain element is
            // not skipped. Read leaves the reader on that domain's end tag, so the next call moves
            // past it. Returns null at end of input.
            do
            {
                if (DumpReader.NodeType == XmlNodeType.Element && FtpDomain.IsFtpDomainNode(DumpReader))
                {
                    return FtpDomain.Read(DumpReader);
                }
            } while (DumpReader.Read());

            return null;
        }
    }


    #region Logger
    /// <summary>
    /// Thin wrappers over the core logger. Admin messages are also sent to Debug so the debug log
    /// has everything.
    /// </summary>
    public class FtpLogger
    {
        /// <summary>
        /// Logs important message
        /// </summary>
        public static void Admin(string message)
        {
            ForeignMigratorCore.Logger.Logger.Admin(message);
            ForeignMigratorCore.Logger.Logger.Debug(message);
        }

        public static void Admin(string message, string detail)
        {
            ForeignMigratorCore.Logger.Logger.Admin(message, detail);
            ForeignMigratorCore.Logger.Logger.Debug(message, detail);
        }

        public static void AdminString(string messageId)
        {
            Admin(Translator.GetString(messageId));
        }

        public static void AdminString(string messageId, object[] o)
        {
            Admin(Translator.Format(messageId, o));
        }

        /// <summary>
        /// Logs debug message. Can be seen in debug mode only
        /// </summary>
        public static void Debug(string message)
        {
            ForeignMigratorCore.Logger.Logger.Debug(message);
        }

        public static void Debug(string message, string detail)
        {
            ForeignMigratorCore.Logger.Logger.Debug(message, detail);
        }

        /// <summary>
        /// Logs error
        /// </summary>
        public static void Error(string message)
        {
            ForeignMigratorCore.Logger.Logger.Error(message);
        }

        /// <summary>
        /// Logs error
        /// </summary>
        public static void Error(Exception e)
        {
            // Only the exception message is logged, not its type or stack.
            ForeignMigratorCore.Logger.Logger.Error(e.Message);
        }

        /// <summary>
        /// Logs error
        /// </summary>
        public static void Error(string message, Exception e)
        {
            ForeignMigratorCore.Logger.Logger.Error(message, e.Message);
        }

        public static void Error(string message, string detail)
        {
            ForeignMigratorCore.Logger.Logger.Error(message, detail);
        }

        /// <summary>
        /// Logs warning
        /// </summary>
        public static void Warning(string message)
        {
            ForeignMigratorCore.Logger.Logger.Warning(message);
        }

        public static void Warning(string message, string detail)
        {
            ForeignMigratorCore.Logger.Logger.Warning(message, detail);
        }

        /// <summary>
        /// Logs information
        /// </summary>
        public static void Info(string message)
        {
            ForeignMigratorCore.Logger.Logger.Info(message);
        }

        public static void Info(string message, string detail)
        {
            ForeignMigratorCore.Logger.Logger.Info(message, detail);
        }

        /// <summary>
        /// Remembers error. You should call this method at the end of every operation. Will prevent process termination.
        /// </summary>
        public static void RegisterError(Exception e)
        {
            ForeignMigratorCore.Logger.Logger.RegisterError(e);
        }

        /// <summary>
        /// Ignore exception and call it if needed
        /// </summary>
        public static void IgnoreError(Exception e)
        {
            ForeignMigratorCore.Logger.Logger.IgnoreError(e);
        }

        /// <summary>
        /// Call this method to put exception into Log
        /// </summary>
        /// <param name="e">Caught exception</param>
        /// <param name="throwFurther">=true- If you want to pass exception</param>
        /// <param name="writeLog">if certain error need not to get into log</param>
        public static void HandleException(Exception e, bool throwFurther, bool writeLog)
        {
            ForeignMigratorCore.Msc.HandleException(e, throwFurther, writeLog);
        }
    }
    #endregion
    #endregion
}
