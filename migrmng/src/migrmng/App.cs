/*
 * Runs a command-line migration manager. Main reads the first argument as a command and makes sure
 * the work runs elevated, either by relaunching itself or by handing off through RunAsAdmin. It
 * then uses a machine-wide named mutex to refuse a second instance, opens the trace and admin
 * logs, and sends the command to a migration manager from GetMigrationManager or one of its
 * feature-specific casts. Commands that produce data print it to standard output as UTF-8 and copy
 * it to the trace log. Static fields hold the two log writers and the mutex, which are released at
 * the end of Main and again in OnUnloadDomain. Any exception ends in a log entry, a console
 * message and exit code -1.
 */
#pragma warning disable 1591

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;
using System.Xml;
using System.Threading;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;
using System.Configuration;
using System.Runtime.InteropServices;


namespace migrmng
{
    class App
    {
        /// <summary>
        /// The Global\ prefix puts the mutex in the machine-wide namespace, so a second process in
        /// another session still finds it and applyAlreadyRunning reports it.
        /// </summary>
        private const string m_mutexName = @"Global\migrmng";

        /// <summary>
        /// Replaces one of the process's standard handles; it returns 0 on failure, which
        /// CheckOutputHandle turns into a Win32Exception built from the last error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int SetStdHandle(int stdHandle, int Handle);

        /// <summary>
        /// Returns the console window of this process; CheckOutputHandle passes it to ShowWindow.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// ShowWindow with 0 hides the window.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int ShowWindow(IntPtr Handle, int ShowType);

        /// <summary>
        /// Handles both DomainUnload and ProcessExit, so it can run twice. Each writer and the
        /// mutex are nulled after release, so the second run skips them. Writers are removed from
        /// Logger by type, not by instance.
        /// </summary>
        private static void OnUnloadDomain(object Sender, EventArgs e)
        {
            FileLog.AddLog("Unload domain.");
            FileLog.CloseLog();

            if (m_AdmWriter != null)
            {
                Logger.RemoveLogWriter(m_AdmWriter.GetType());
                m_AdmWriter = null;
            }

            if (m_LogWriter != null)
            {
                Logger.RemoveLogWriter(m_LogWriter.GetType());
                m_LogWriter = null;
            }

            if (mMutex != null)
            {
                mMutex.Close();
                mMutex = null;
            }
        }

        /// <summary>
        /// Passes straight through to AssemblyLoader.LoadAssembly and adds no handling of its own.
        /// </summary>
        private static Assembly loadAssembly(string fileName)
        {
            return AssemblyLoader.LoadAssembly(fileName);
        }

        /// <summary>
        /// Runs before Main, so the unload handlers and the assembly loader are set up before any
        /// argument is parsed or any log is opened.
        /// </summary>
        static App()
        {
            AppDomain.CurrentDomain.DomainUnload += new EventHandler(OnUnloadDomain);
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(OnUnloadDomain);

            AssemblyLoader.Init();
        }

        /// <summary>
        /// The return value is the process exit code. It is 0 on success, -1 after any caught
        /// exception, and the child's code when the process relaunches itself as administrator. For
        /// --setdbconnect it is whatever ConnectToDatabase returned.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Only --setdbconnect and the error handlers change rc; every other successful command
            // leaves it at 0.
            int rc = 0;
            try
            {
                // Must run first, so that every later write to standard output, including usage
                // text and error messages, goes to the handle a hosting domain supplied.
                CheckOutputHandle();

                // Set again after the logs are opened; both assignments take the same
                // PMMInstallDir value.
                MigratorConfig.WorkDirectory = WorkingDirectory;

                CmdArgsParser parser = new CmdArgsParser(args);

                // Help and the no-argument case return 0 before the elevation check, the
                // single-instance check and the admin log, so they work for any user while another
                // instance is running.
                if (args.Length == 0 || parser[0] == "-h" || parser[0] == "--help")
                {
                    usage();
                    // The trace log is opened after usage is printed; the call only records how
                    // the program was invoked.
                    initTraceFileLog();
                    if (args.Length == 0)
                        FileLog.AddLog("migrmng was called without arguments");
                    else
                        FileLog.AddFormattedEntry("migrmng was called in {0} mode", new object[] { parser[0] });
                    return rc;
                }

                // Elevation is decided from the current token's membership in the built-in
                // Administrators role.
                WindowsIdentity id = WindowsIdentity.GetCurrent();
                WindowsPrincipal pr = new WindowsPrincipal(id);
                if (!pr.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    try
                    {
                        // Only these six commands are relaunched as a separate elevated process.
                        // Every other command goes through the ref overload of RunAsAdmin below.
                        if (parser[0] == "--migrate"
                            || parser[0] == "--deploy-scout"
                            || parser[0] == "--remove-scout"
                            || parser[0] == "--migratemail"
                            || parser[0] == "--migratedb"
                            || parser[0] == "--setdbconnect")
                        {
                            // The relaunched copy carries --run-under-admin-account. If it still
                            // lacks the Administrator role, it carries on in place instead of
                            // starting another copy, which stops an endless chain of relaunches.
                            if (!parser.Contains("--run-under-admin-account"))
                            {
                                // The first module's fully qualified name is the path of this
                                // executable, which is started again with the same arguments.
                                Module module = Assembly.GetExecutingAssembly().GetModules()[0];
                                string cmdArgs = string.Empty;
                                // Each argument is re-quoted so the child's parser rebuilds the
                                // same array. For example, the arguments --migrate and
                                // --dump-name=My Dump become --migrate "--dump-name=My Dump".
                                if (args.Length > 0) cmdArgs += " " + string.Join(" ", Array.ConvertAll<string, string>(args, QuoteArgument));
                                cmdArgs += " --run-under-admin-account";
                                string output;
                                uint procExitCode = MigratorZalnotorDataManager.GetZalnotorObjectFactory().GetPsaInstance().RunAsAdmin(module.FullyQualifiedName, cmdArgs.Trim(), System.Environment.SystemDirectory, out output);
                                // The child's captured output is echoed here and its exit code
                                // becomes ours, so a caller sees the same result as a direct
                                // elevated run.
                                if (output != null) ConsoleWriteUT8(output);
                                return (int)procExitCode;
                            }
                        }
                        else
                        {
                            bool isprocmn = false;
                            int ret;
                            // When isprocmn comes back true, ret is returned as the exit code and
                            // nothing more runs here. When it is false, the command continues in
                            // this process.
                            ret = MigratorZalnotorDataManager.GetZalnotorObjectFactory().GetPsaInstance().RunAsAdmin(ref isprocmn);
                            if (isprocmn) return ret;
                        }
                    }
                    catch (MigratorException ex)
                    {
                        // The trace log may not be open yet this early; initTraceFileLog opens it
                        // if needed so the exception is still recorded.
                        initTraceFileLog();
                        FileLog.AddLog(ex.ToString());
                        ConsoleWriteUT8(ex.Message);
                        return -1;
                    }
                    catch (Exception ex)
                    {
                        initTraceFileLog();
                        FileLog.AddLog(ex.ToString());
                        // Unexpected exceptions show only a localized generic message on the
                        // console; the full exception text goes to the trace log.
                        string message = MMLocalization.GetString("ERR_UNKNOWN_ERROR_HANDLED");
                        ConsoleWriteUT8(message);
                        return -1;
                    }

                }
                else
                {
                    // On the administrator path the PSA instance is fetched and its return value
                    // is discarded; no relaunch happens.
                    MigratorZalnotorDataManager.GetZalnotorObjectFactory().GetPsaInstance();
                }

                // Checked before the logs are opened, so a refused second instance never clears or
                // archives the running instance's logs.
                if (applicationAlreadyRunning())
                {
                    Console.WriteLine("Another instance of migration manager already running");
                    return -1;
                }
                // Only --deploy-scout starts fresh logs. The trace log is deleted and the admin
                // log is moved to a numbered archive file.
                bool clearLog = parser[0] == "--deploy-scout";
                initTraceFileLog(clearLog);
                initAdminFileLog(clearLog);

                FileLog.AddFormattedEntry("Start migrmng execution in {0} mode", new object[] { parser[0] });
                MigratorConfig.WorkDirectory = WorkingDirectory;
                // setConfigsDirectory can throw MigratorException for a relative dump directory;
                // that ends the run with -1 before any command starts.
                setConfigsDirectory(parser);
                setDumpName(parser);

                // Reads the Platforms section of the application configuration before any command
                // runs; the returned object is not kept.
                System.Configuration.ConfigurationSettings.GetConfig(c_platformConfigSection);

                // Dumps are deleted by default; --preserve-dump turns that off for the commands
                // that take deleteDump.
                bool deleteDump = !parser.Contains("--preserve-dump");
                // True only when --nodownload is present. It is passed as the second argument of
                // Backup and BackupDatabases.
                bool downloadBlobFromStorage = parser.Contains("--nodownload");
                switch (parser[0])
                {
                    // Each query command below prints its XML to the console and writes the same
                    // text to the trace log after an Output info: marker.
                    case "--get-platforms":
                        {
                            string gpXML = GetPlatformsXml();
                            ConsoleWriteUT8(gpXML);
                            FileLog.AddLog("Output info:");
                            FileLog.AddRawLog(gpXML);
                            break;
                        }
                    case "--get-configs":
                        {
                            string gcXML = GetConfigsXml();
                            ConsoleWriteUT8(gcXML);
                            FileLog.AddLog("Output info:");
                            FileLog.AddRawLog(gcXML);
                            break;
                        }
                    case "--deploy-scout":
                        {
                            // Builds the target URI, system type and credentials from --host,
                            // --port, --system-type, --login and --password.
                            ConnectionParameters connParams = ExtractConnectionParameters(parser);
                            FileLog.AddRawLog("Try to deploy scout to: " + connParams.m_URI);

                            DeployScout(connParams);
                            break;
                        }
                    case "--remove-scout":
                        {
                            RemoveScout(parser.Contains("--clear-files"));
                            break;
                        }
                    case "--get-host-info":
                        {
                            string hostInfo = GetHostInfo();
                            ConsoleWriteUT8(hostInfo);
                            FileLog.AddLog("Output info:");
                            FileLog.AddRawLog(hostInfo);
                            break;
                        }
                    case "--select-platform":
                        {
                            // parser["--platform"] is passed as-is, with no Contains check.
                            SelectPlatform(parser["--platform"]);
                            break;
                        }
                    case "--get-accounts":
                        {
                            string accounts = GetAccountsXml();
                            ConsoleWriteUT8(accounts);
                            FileLog.AddLog("Output info:");
                            FileLog.AddRawLog(accounts);
                            break;
                        }
                    case "--select-accounts":
                        {
                            ArrayList list = null;

                            // list is replaced inside ExtractMigrateType; an --accounts-file given
                            // with --domains or --accounts overrides both in
                            // SelectMigrateAccounts.
                            MigrateType type = ExtractMigrateType(parser, ref list);
                            if (parser.Contains("--accounts-file"))
                                SelectMigrateAccounts(type, list, parser["--accounts-file"]);
                            else
                                SelectMigrateAccounts(type, list, null);
                            break;
                        }
                    case "--migrate":
                    case "--migratemail":
                        {
                            // Without --use-client the restore runs with no client login.
                            string clientAccount = parser.Contains("--use-client") ? parser["--use-client"] : null;
                            DoMigrate(clientAccount, deleteDump);
                            break;
                        }
                    case "--restore":
                    case "--restoremail":
                        {
                            string clientAccount = parser.Contains("--use-client") ? parser["--use-client"] : null;
                            DoRestore(clientAccount);
                            break;
                        }
                    case "--backup":
                    case "--backupmail":
                        {
                            // Backup runs without a restore here, so any restore history copied by
                            // an earlier command is deleted.
                            GetMigrationManager().Backup(deleteDump, downloadBlobFromStorage);
                            string backupHistoryPath = Path.Combine(WorkingDirectory, @"logs\restorehistory.log");
                            if (File.Exists(backupHistoryPath))
                                File.Delete(backupHistoryPath);
                            break;
                        }
                    case "--download":
                        {
                            DoDownload(deleteDump);
                            break;
                        }
                    case "--transform":
                        {
                            DoTransform();
                            break;
                        }
                    case "--get-ip-map":
                        {
                            string ipMapXml = GetIpMapXml();
                            ConsoleWriteUT8(ipMapXml);
                            FileLog.AddLog("Output info:");
                            FileLog.AddRawLog(ipMapXml);
                            break;
                        }
                    case "--set-ip-map":
                        {
                            SetIpMapXml(parser["--map-file"]);
                            break;
                        }
                    case "--selectclient":
                        {
                            // The client login is the value of the command argument itself, for
                            // example --selectclient=LOGIN.
                            string clientAccount = parser["--selectclient"];
                            IMigratorCoreManager migrMng = GetMigrationManager();
                            migrMng.SelectClient(clientAccount);
                            break;
                        }
                    case "--set-migration-parameter":
                        {
                            // setMigrationParameter rejects a null or empty parameter name with
                            // ArgumentException, which ends as the generic error and -1.
                            setMigrationParameter(parser["--parameter"], parser["--value"]);
                            break;
                        }
                    case "--getmaildomains":
                        {
                            string source = null;
                            // With no --getfrom, MailGetDomains receives null.
                            if (parser.Contains("--getfrom")) source = parser["--getfrom"];
                            string domains = GetMailMigrator().MailGetDomains(source);
                            ConsoleWriteUT8(domains);
                            FileLog.AddLog("Output info:");
                            FileLog.AddRawLog(domains);
                            break;
                        }
                    case "--selectmaildomains":
                        {
                            // With no --domains, MailSelectDomains receives null.
                            if (parser.Contains("--domains"))
                                GetMailMigrator().MailSelectDomains(parser["--domains"]);
                            else
                                GetMailMigrator().MailSelectDomains(null);
                            break;
                        }
                    case "--stopmigratemail":
                        {
                            GetMailMigrator().MailStopMigrate();
                            break;
                        }
                    case "--maildatafromdump":
                        {
                            // A false result is turned into an exception so the command exits with
                            // -1 instead of 0.
                            if (!GetMailMigrator().PrepareDataForMailMigration())
                                throw new ApplicationException("Cannot prepare data for mail migration!");
                            break;
                        }
                    case "--prepare-inplace-migration":
                        {
                            GetInplaceMigrator().PrepareInplaceMigration();
                            break;
                        }
                    case "--uninstallplatform":
                        {
                            GetInplaceMigrator().UnInstallPlatform();
                            break;
                        }
                    case "--afterbackupsuccess":
                        {
                            GetInplaceMigrator().AfterSuccessfulBackup();
                            break;
                        }
                    case "--beforerestoretoplesk":
                        {
                            GetInplaceMigrator().BeforeRestoreToZalnotor();
                            break;
                        }
                    case "--getmigrationstate":
                        {
                            string res = GetInplaceMigrator().GetMigrationState();
                            ConsoleWriteUT8(res);
                            FileLog.AddLog("Output info:");
                            FileLog.AddRawLog(res);
                            break;
                        }
                    case "--configure-platform-in-zalnotor":
                        {
                            GetInplaceMigrator().ConfigurePlatformInZalnotor();
                            break;
                        }
                    case "--getdatabases":
                        {
                            string databases = GetDatabaseMigrator().GetDatabases();
                            ConsoleWriteUT8(databases);
                            FileLog.AddLog("Output info:");
                            FileLog.AddRawLog(databases);
                            break;
                        }
                    case "--migratedb":
                        {
                            string databasesNames = null;
                            if (parser.Contains("--databases")) databasesNames = parser["--databases"];

                            // GetDatabaseMigrator throws MigratorException when the manager does
                            // not implement the database interface; its message is printed and the
                            // exit code is -1.
                            IDatabaseMigratorCoreManger migrMng = GetDatabaseMigrator();
                            migrMng.MigrateDatabases(databasesNames, deleteDump);
                            // The cast assumes the database manager object also implements
                            // IMigratorCoreManager, so that its RestoreHistoryFileName can be
                            // copied.
                            CreateHistoryFile((IMigratorCoreManager)migrMng);
                            break;
                        }
                    case "--restoredb":
                        {
                            IDatabaseMigratorCoreManger migrMng = GetDatabaseMigrator();
                            // Every connection option that is missing is passed as null.
                            migrMng.RestoreDatabases(parser.Contains("--databases") ? parser["--databases"] : null, parser.Contains("--restoreaddress") ? parser["--restoreaddress"] : null,
                                parser.Contains("--restoredblogin") ? parser["--restoredblogin"] : null, parser.Contains("--restoredbpwd") ? parser["--restoredbpwd"] : null,
                                parser.Contains("--restorelogin") ? parser["--restorelogin"] : null, parser.Contains("--restoreloginpwd") ? parser["--restoreloginpwd"] : null);
                            CreateHistoryFile((IMigratorCoreManager)migrMng);
                            break;
                        }
                    case "--backupdb":
                        {
                            string databaseName = null;
                            if (parser.Contains("--database")) databaseName = parser["--database"];
                            GetDatabaseMigrator().BackupDatabases(databaseName, deleteDump, downloadBlobFromStorage);
                            break;
                        }
                    case "--setdbconnect":
                        {
                            string message = null;
                            // The exit code comes from ConnectToDatabase. Backup options that are
                            // missing become null, and --checkrestoreconnection is a plain on/off
                            // flag.
                            rc = GetDatabaseMigrator().ConnectToDatabase(out message, parser["--dbtype"],
                                parser.Contains("--backupaddress") ? parser["--backupaddress"] : null, parser.Contains("--backupdblogin") ? parser["--backupdblogin"] : null, parser.Contains("--backupdbpwd") ? parser["--backupdbpwd"] : null, parser.Contains("--backuplogin") ? parser["--backuplogin"] : null, parser.Contains("--backuploginpwd") ? parser["--backuploginpwd"] : null,
                                parser.Contains("--checkrestoreconnection"), parser.Contains("--restoreaddress") ? parser["--restoreaddress"] : null, parser.Contains("--restoredblogin") ? parser["--restoredblogin"] : null, parser.Contains("--restoredbpwd") ? parser["--restoredbpwd"] : null, parser.Contains("--restorelogin") ? parser["--restorelogin"] : null, parser.Contains("--restoreloginpwd") ? parser["--restoreloginpwd"] : null);
                            if (message == null) message = string.Empty;
                            // With --printerrorcode and a positive code, the code is put in front
                            // of the message. For example, rc 2 and message "Access denied" print
                            // ExitCode=2;Access denied. Zero or negative codes are never prefixed.
                            if (rc > 0 && parser.Contains("--printerrorcode"))
                                message = string.Format("ExitCode={0};{1}", rc, message);
                            // Nothing is printed when the call gave no message and no prefix was
                            // added.
                            if (message != string.Empty)
                                ConsoleWriteUT8(message);
                            break;
                        }
                    case "--setdbmap":
                        {
                            // The map file path is passed through; the database manager reads the
                            // file itself.
                            GetDatabaseMigrator().SetDbMap(parser["--map-file"]);
                            break;
                        }
                    case "--getdnsdomains":
                        {
                            string dnsDomains = GetDNSMigrator().GetDnsDomains();
                            Logger.Debug("GetDnsDomains output", dnsDomains);
                            ConsoleWriteUT8(dnsDomains);
                            break;
                        }
                    case "--selectdnsdomains":
                        {
                            string domains = null;
                            string secondary = null;
                            // --all wins: both lists stay null even when --domains or --secondary
                            // is also given.
                            if (!parser.Contains("--all"))
                            {
                                if (parser.Contains("--domains"))
                                    domains = parser["--domains"];
                                if (parser.Contains("--secondary"))
                                    secondary = parser["--secondary"];
                            }
                            GetDNSMigrator().SelectDomains(domains, secondary);
                            break;
                        }
                    case "--getftpdomains":
                        {
                            string ftpDomains = GetFtpMigrator().GetFtpDomains();
                            Logger.Debug("GetFtpDomains output", ftpDomains);
                            ConsoleWriteUT8(ftpDomains);
                            break;
                        }
                    case "--setftpmap":
                        {
                            // Unlike --setdbmap, the file is read here and its whole text is
                            // passed to the FTP manager. A missing file throws and the run ends
                            // with -1.
                            using (StreamReader mapFile = new StreamReader(parser["--map-file"]))
                            {
                                GetFtpMigrator().SetFtpDomainsMap(mapFile.ReadToEnd());
                            }
                            break;
                        }
                    default:
                        {
                            // An unknown command is not caught locally; it reaches the generic
                            // handler below, which prints the localized unknown-error message and
                            // returns -1.
                            throw new ApplicationException("Unexpected command " + parser[0]);
                        }
                }

            }
            catch (MigratorException ex)
            {
                // Same handling as the elevation block: a MigratorException shows its own message,
                // and the log is opened first if no command had opened it.
                initTraceFileLog();
                FileLog.AddLog(ex.ToString());
                ConsoleWriteUT8(ex.Message);
                rc = -1;
            }
            catch (Exception ex)
            {
                initTraceFileLog();
                FileLog.AddLog(ex.ToString());
                string message = MMLocalization.GetString("ERR_UNKNOWN_ERROR_HANDLED");
                ConsoleWriteUT8(message);
                rc = -1;
            }

            try
            {
                // Releasing the mutex here lets the next instance start as soon as this one
                // finishes, without waiting for process exit. OnUnloadDomain then finds the field
                // null and skips it.
                if (mMutex != null)
                {
                    mMutex.Close();
                    mMutex = null;
                }
            }
            catch (Exception ex)
            {
                Msc.HandleException(ex, false, true);
            }

            // The exit code is logged on every path that reaches here, including after errors.
            FileLog.AddLog("migrmng exits with code " + rc.ToString());
            return rc;
        }

        /// <summary>
        /// Quotes an argument by the usual Windows command-line rules. Backslashes are literal
        /// unless they come before a double quote or the closing quote, and then they are doubled.
        /// An argument with no space, tab or quote is returned unchanged. The empty string becomes
        /// a pair of quotes, so it is not lost.
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            if (arg.Length > 0 && arg.IndexOfAny(new char[] { ' ', '\t', '"' }) == -1)
                return arg;
            StringBuilder quoted = new StringBuilder("\"");
            // Counts the run of backslashes seen so far; the run is written out only when the next
            // character shows how it must be escaped.
            int backslashes = 0;
            foreach (char ch in arg)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Before a quote, the run is doubled and one more backslash escapes the quote. For
                // example, a\"b becomes "a\\\"b".
                if (ch == '"')
                    quoted.Append('\\', backslashes * 2 + 1);
                else
                    quoted.Append('\\', backslashes);
                backslashes = 0;
                quoted.Append(ch);
            }
            // A trailing run is doubled so the closing quote stays unescaped. For example, a b\
            // becomes "a b\\".
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// Picks the dump directory from --dump-directory, or from the DumpDirectory app setting if
        /// the option is missing or empty. It creates the folder if needed and stores it in
        /// MigratorConfig.ConfigsDirectory. When both are empty, ConfigsDirectory is left as it
        /// was.
        /// </summary>
        private static void setConfigsDirectory(CmdArgsParser parser)
        {
            try
            {
                string dirname = null;
                if (parser.Contains("--dump-directory"))
                {
                    dirname = parser["--dump-directory"];
                }
                if (dirname == null || dirname == String.Empty)
                {
                    dirname = ConfigurationSettings.AppSettings["DumpDirectory"];
                }
                // A relative directory is rejected with a localized error naming the configuration
                // file, the setting and the value. For example, dumps\main is refused but
                // C:\dumps\main is accepted.
                if (dirname != null && dirname != string.Empty && !Path.IsPathRooted(dirname))
                    throw new MigratorException(MMLocalization.GetString("ERR_UNABLE_RELATIVE_DUMP_DIRECTORY_ZALNOTOR",
                        new object[] { AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, "DumpDirectory", dirname }));
                if (dirname != null && dirname != String.Empty)
                {
                    if (!Directory.Exists(dirname)) Directory.CreateDirectory(dirname);
                    MigratorConfig.ConfigsDirectory = dirname;
                }
            }
            catch (MigratorException)
            {
                // Rethrown so the relative-path error reaches Main instead of being swallowed by
                // the catch below.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a folder that cannot be created, is only logged; the
                // command goes on with the directory it had before.
                Logger.IgnoreError(ex);
            }
        }

        /// <summary>
        /// The dump name comes from --dump-name or the DumpName app setting. It falls back to Main
        /// when it is empty or could be read as a path.
        /// </summary>
        private static void setDumpName(CmdArgsParser parser)
        {
            string dumpName = null;
            if (parser.Contains("--dump-name"))
            {
                dumpName = parser["--dump-name"];
            }
            if (dumpName == null || dumpName == String.Empty)
            {
                dumpName = ConfigurationSettings.AppSettings["DumpName"];
            }
            // A name with an invalid path character, a colon or either directory separator is
            // replaced. For example, ..\x and C:x both become Main, while Test1 is kept.
            if (dumpName == null || dumpName == string.Empty
                || dumpName.IndexOfAny(Path.InvalidPathChars) != -1
                || dumpName.IndexOfAny(new char[] {':', Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar}) != -1)
            {
                dumpName = "Main";
            }
            MigratorConfig.DumpName = dumpName;
        }

        /// <summary>
        /// Returns true when another process already holds a handle to the named mutex. The mutex
        /// is created without initial ownership and never waited on, so only its existence counts.
        /// A second call within the same process returns false because the field is already set.
        /// </summary>
        private static bool applicationAlreadyRunning()
        {
            if (mMutex != null) return false;

            bool isNotLocked;
            mMutex = new Mutex(false, m_mutexName, out isNotLocked);

            // The out value is true only when this call created the mutex. False means another
            // instance created it first.
            return !isNotLocked;
        }
        private static void initTraceFileLog()
        {
            initTraceFileLog(false);
        }

        /// <summary>
        /// Opens Migration.log under the install folder's logs directory once per process. Later
        /// calls return at once, so the error handlers can call it safely after a command has
        /// opened it. When asked, the old file is deleted first.
        /// </summary>
        private static void initTraceFileLog(bool needClearLog)
        {
            if (m_LogWriter != null) return;
            string logpath = Path.Combine(MigratorConfig.PMMInstallDir, @"logs\Migration.log");
            if (needClearLog && File.Exists(logpath))
                File.Delete(logpath);
            m_LogWriter = new TraceFileLogWriter("FileTrace", logpath);
            Logger.AddLogWriter(m_LogWriter);
        }
        private static void initAdminFileLog()
        {
            initAdminFileLog(false);
        }
        /// <summary>
        /// Opens AdminMigration.log once per process. When asked to clear, the previous file is
        /// renamed to an archive rather than deleted.
        /// </summary>
        private static void initAdminFileLog(bool needClearLog)
        {
            if (m_AdmWriter != null) return;
            string logpath = Path.Combine(MigratorConfig.PMMInstallDir, @"logs\AdminMigration.log");
            if (needClearLog)
            {
                savePreviousLogToAnotherFile(logpath);
            }
            m_AdmWriter = new AdminFileLogWriter("FileAdmin", logpath);
            Logger.AddLogWriter(m_AdmWriter);
        }

        /// <summary>
        /// Renames an existing log to name_yyyy_MM_dd_HH[N].ext. The stamp is the file's creation
        /// time and N is one more than the highest number already used for that hour. For example,
        /// with AdminMigration_&lt;stamp&gt;[1].log and [3].log present, the file becomes [4]. When
        /// neither exists, it becomes [1].
        /// </summary>
        private static void savePreviousLogToAnotherFile(string logPath)
        {
            if (File.Exists(logPath))
            {
                FileInfo logFile = new FileInfo(logPath);
                StringBuilder pathName = new StringBuilder(Path.GetFileNameWithoutExtension(logPath));
                pathName.Append('_');
                pathName.Append(logFile.CreationTime.ToString("yyyy_MM_dd_HH"));
                // The wildcard also matches files without a bracketed number; those fail to parse
                // below and are skipped.
                string[] allPhysicalPath = Directory.GetFiles(Path.GetDirectoryName(logPath), pathName + "*");
                int indexOfNumberEntryStart, indexOfNumberEntryEnd, entryNum;
                int maxPhysicalFile = 0;
                string entryPath;

                foreach (string path in allPhysicalPath)
                {
                    entryPath = Path.GetFileName(path);
                    indexOfNumberEntryStart = entryPath.IndexOf('[');
                    indexOfNumberEntryEnd = entryPath.IndexOf(']');
                    try
                    {
                        // When there is no '[' or ']', IndexOf returns -1 and Substring throws.
                        // The empty catch drops that file from the count. The same happens when
                        // the text between the brackets is not an integer.
                        entryNum = int.Parse(entryPath.Substring(indexOfNumberEntryStart + 1,
                                                                indexOfNumberEntryEnd - indexOfNumberEntryStart - 1));
                        if (maxPhysicalFile < entryNum)
                            maxPhysicalFile = entryNum;
                    }
                    catch
                    {
                    }
                }
                pathName = new StringBuilder(Path.Combine(Path.GetDirectoryName(logPath), pathName.ToString()));
                pathName.AppendFormat("[{0}]", maxPhysicalFile + 1);
                pathName.Append(logFile.Extension);
                // If the target name already exists, MoveTo throws. The exception leaves
                // initAdminFileLog before the writer is created and ends the run through Main's
                // handler.
                logFile.MoveTo(pathName.ToString());
            }
        }

        /// <summary>
        /// The help text is written as UTF-8 through ConsoleWriteUT8, so it also follows a
        /// redirected output handle. Commands added to Main need a line here by hand.
        /// </summary>
        public static void usage()
        {
            ConsoleWriteUT8(
                "Usage: migrmng <command> [options]\n" +
                "Commands:\n" +
                "  --help | -h                      print this text\n" +
                "  --get-platforms                  list the source platforms\n" +
                "  --get-configs                    list the saved migration configurations\n" +
                "  --deploy-scout --host=H --login=L --password=P [--port=N] [--system-type=windows|unix|inplace] [--dontuse-wnet]\n" +
                "  --remove-scout [--clear-files]\n" +
                "  --get-host-info\n" +
                "  --select-platform --platform=ID\n" +
                "  --get-accounts\n" +
                "  --select-accounts [--domains=a,b | --accounts=a,b | --accounts-file=F]\n" +
                "  --get-ip-map | --set-ip-map --map-file=F\n" +
                "  --selectclient=LOGIN\n" +
                "  --set-migration-parameter --parameter=NAME --value=VALUE\n" +
                "  --backup [--nodownload] | --download | --transform | --restore [--use-client=LOGIN] | --migrate [--use-client=LOGIN]\n" +
                "  --getmigrationstate\n" +
                "  --prepare-inplace-migration | --afterbackupsuccess | --uninstallplatform | --configure-platform-in-zalnotor\n" +
                "  --getmaildomains [--getfrom=remote|zalnotor] | --selectmaildomains --domains=a,b\n" +
                "  --backupmail | --restoremail | --migratemail | --stopmigratemail | --maildatafromdump\n" +
                "  --setdbconnect --dbtype=mysql|mssql --backupaddress=A --backupdblogin=L --backupdbpwd=P\n" +
                "        [--restoreaddress=A --restoredblogin=L --restoredbpwd=P] [--backuplogin=L --backuploginpwd=P]\n" +
                "        [--restorelogin=L --restoreloginpwd=P] [--checkrestoreconnection] [--printerrorcode]\n" +
                "  --getdatabases | --setdbmap --map-file=F\n" +
                "  --backupdb [--database=NAME] | --restoredb [--databases=a,b] [--restoreaddress=A ...] | --migratedb [--databases=a,b]\n" +
                "  --getdnsdomains | --selectdnsdomains (--domains=a,b [--secondary=c,d] | --all)\n" +
                "  --getftpdomains | --setftpmap --map-file=F\n" +
                "Options for every command:\n" +
                "  --dump-directory=DIR             absolute folder of the dumps (appSetting DumpDirectory)\n" +
                "  --dump-name=NAME                 name of the migration configuration (appSetting DumpName)\n" +
                "  --preserve-dump                  keep the dump files after the command\n");
        }

        /// <summary>
        /// --system-type unix selects ZalnotorLnx and inplace selects Inplace, in any letter case.
        /// Any other value, windows included, keeps ZalnotorWin. Login and password default to
        /// empty strings, and WNet stays on unless --dontuse-wnet is given.
        /// </summary>
        static ConnectionParameters ExtractConnectionParameters(CmdArgsParser parser)
        {
            ConnectionParameters.SystemType systemType = ConnectionParameters.SystemType.ZalnotorWin;
            if (parser.Contains("--system-type"))
            {
                if (parser["--system-type"].ToLower() == "unix")
                    systemType = ConnectionParameters.SystemType.ZalnotorLnx;
                else if (parser["--system-type"].ToLower() == "inplace")
                    systemType = ConnectionParameters.SystemType.Inplace;
            }

            UriBuilder uriBuilder;
            if (systemType == ConnectionParameters.SystemType.Inplace)
            {
                //dummy value
                uriBuilder = new UriBuilder();
                // In-place runs on this machine, so the host and credentials given on the command
                // line are not used for the URI.
                uriBuilder.Host = "127.0.0.1";
            }
            else
            {
                try
                {
                    // The base URI comes from configuration and only the host is replaced. For
                    // Windows targets the configured port stays, so --port is ignored. Unix
                    // targets use --port or 22.
                    uriBuilder = new UriBuilder(ConfigurationWoker.GetURI());
                    uriBuilder.Host = parser["--host"];
                    if (systemType == ConnectionParameters.SystemType.ZalnotorLnx)
                    {
                        if (parser.Contains("--port"))
                            uriBuilder.Port = int.Parse(parser["--port"]);
                        else
                            uriBuilder.Port = 22;
                    }
                }
                catch (Exception)
                {
                    uriBuilder = new UriBuilder();
                    uriBuilder.Host = parser["--host"];
                    uriBuilder.Port = parser.Contains("--port") ? int.Parse(parser["--port"]) : 6489;
                    uriBuilder.Path = "WinAgentURI";
                    uriBuilder.Scheme = "http";
                }
            }

            ConnectionParameters connParams = new ConnectionParameters(uriBuilder.Uri, systemType, parser.Contains("--login") ? parser["--login"] : string.Empty, parser.Contains("--password") ? parser["--password"] : string.Empty);
            connParams.m_useWNet = parser.Contains("--dontuse-wnet") ? false : true;
            return connParams;
        }

        /// <summary>
        /// --domains takes priority over --accounts, and with neither the type is All with an empty
        /// list. Values are split on commas with empty entries kept. For example, a,,b gives three
        /// items, the middle one empty. The list passed in is always replaced.
        /// </summary>
        static MigrateType ExtractMigrateType(CmdArgsParser parser, ref ArrayList list)
        {
            list = new ArrayList();
            if (parser.Contains("--domains"))
            {
                list.AddRange(parser["--domains"].Split(",".ToCharArray()));
                return MigrateType.Domains;
            }
            else if (parser.Contains("--accounts"))
            {
                list.AddRange(parser["--accounts"].Split(",".ToCharArray()));
                return MigrateType.Accounts;
            }
            return MigrateType.All;
        }

        /// <summary>
        /// The install directory doubles as the working directory; the log paths and
        /// restorehistory.log are built from it.
        /// </summary>
        public static string WorkingDirectory
        {
            get { return MigratorConfig.PMMInstallDir; }
        }

        /// <summary>
        /// Builds a platformslist element with one platform child per platform, each holding id,
        /// name and description. The text goes in through InnerText, so markup characters are
        /// escaped. The result is InnerXml, which starts with the XML declaration.
        /// </summary>
        public static string GetPlatformsXml()
        {
            ArrayList platforms = new ArrayList();
            MigratorPlatformsManager.GetMigratorPlatforms(platforms);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\"?>\n<platformslist/>");
            foreach (IMigratorPlatform platform in platforms)
            {
                XmlElement platformElement = doc.CreateElement("platform");

                XmlElement id = doc.CreateElement("id");
                id.InnerText = platform.PlatformID;
                platformElement.AppendChild(id);

                XmlElement name = doc.CreateElement("name");
                name.InnerText = platform.PlatformName;
                platformElement.AppendChild(name);

                XmlElement desc = doc.CreateElement("description");
                desc.InnerText = platform.PlatformDescription;
                platformElement.AppendChild(desc);

                doc.DocumentElement.AppendChild(platformElement);
            }
            return doc.InnerXml;
        }
        /// <summary>
        /// Each configuration name becomes a config element with a single name child under
        /// configslist. Every entry is cast to string, so a non-string entry would throw
        /// InvalidCastException.
        /// </summary>
        public static string GetConfigsXml()
        {
            ArrayList configs = new ArrayList();
            MigratorConfigsManager.GetMigratorConfigs(configs);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\"?>\n<configslist/>");
            foreach (string config in configs)
            {
                XmlElement configElement = doc.CreateElement("config");

                XmlElement name = doc.CreateElement("name");
                name.InnerText = config;
                configElement.AppendChild(name);

                doc.DocumentElement.AppendChild(configElement);
            }
            return doc.InnerXml;
        }

        /// <summary>
        /// The manager is chosen by the current dump name and a version: the detected version
        /// first, then the default version, then 7.5. An exception is thrown only when none of
        /// these gives a manager.
        /// </summary>
        public static IMigratorCoreManager GetMigrationManager()
        {
            Version ver = MigratorConfig.ZalnotorVersion;

            if (ver == null)
                ver = MigratorConfig.DefaultZalnotorVersion;

            IMigratorCoreManager migrMng = MigratorConfigsManager.GetMigratorManager(MigratorConfig.DumpName, ver);
            // No manager for the detected version (the panel is newer): the 7.5 manager serves it.
            if (migrMng == null) migrMng = MigratorConfigsManager.GetMigratorManager(MigratorConfig.DumpName, new Version(7, 5));
            if (migrMng == null) throw new Exception("Unable to obtain migration manager for corresponding Zalnotor version.");
            return migrMng;
        }

        public static void DeployScout(ConnectionParameters connParams)
        {
            FileLog.AddFormattedEntry("migrmng::DeployScout begin (systemType = {0})", new object[] { connParams.m_SystemType.ToString() });
            // The saved configuration for the current dump name is deleted before deploying, so
            // the new scout starts from an empty configuration.
            MigratorConfigsManager.DeleteConfig(MigratorConfig.DumpName);

            IMigratorCoreManager migrMng = GetMigrationManager();
            migrMng.DeployScout(connParams);
        }

        public static void RemoveScout(bool clearFiles)
        {
            IMigratorCoreManager migrMng = GetMigrationManager();
            migrMng.RemoveScout();

            // Files are removed only after RemoveScout returns. If removal throws, the
            // configuration is kept.
            if (clearFiles) MigratorConfigsManager.DeleteConfig(MigratorConfig.DumpName);
        }

        public static string GetHostInfo()
        {
            IMigratorCoreManager migrMng = GetMigrationManager();
            return migrMng.GetHostInfo();
        }

        public static void SelectPlatform(string platformID)
        {
            IMigratorCoreManager migrMng = GetMigrationManager();
            // A fresh default MigrationParameters is passed each time, so no parameters from an
            // earlier call are carried over by this path.
            migrMng.SelectPlatform(platformID, new MigrationParameters());
        }

        /// <summary>
        /// An accounts file takes precedence: its whole text is logged raw and passed as one XML
        /// string, and type and list are ignored. Otherwise the two-list overload gets (accounts,
        /// domains), with both null meaning All.
        /// </summary>
        public static void SelectMigrateAccounts(MigrateType type, ArrayList list, string accountsFile)
        {
            IMigratorCoreManager migrMng = GetMigrationManager();
            if (accountsFile != null && accountsFile != String.Empty)
            {
                using (TextReader fileIn = File.OpenText(accountsFile))
                {
                    string xml = fileIn.ReadToEnd();
                    FileLog.AddRawLog(xml);
                    migrMng.SelectAccounts(xml);
                }
            }
            else
            {
                switch (type)
                {
                    case MigrateType.All:
                        {
                            migrMng.SelectAccounts(null, null);
                            break;
                        }
                    case MigrateType.Accounts:
                        {
                            migrMng.SelectAccounts(list, null);
                            break;
                        }
                    case MigrateType.Domains:
                        {
                            migrMng.SelectAccounts(null, list);
                            break;
                        }
                }
            }
        }

        public static string GetAccountsXml()
        {
            IMigratorCoreManager migrMng = GetMigrationManager();
            return migrMng.GetAccounts();
        }

        public static string GetIpMapXml()
        {
            IMigratorCoreManager migrMng = GetMigrationManager();
            return migrMng.GetIPAddressesMap();
        }

        /// <summary>
        /// The whole map file is logged raw and passed as one XML string. A missing file throws
        /// before the manager is called.
        /// </summary>
        public static void SetIpMapXml(string fileWithMap)
        {
            IMigratorCoreManager migrMng = GetMigrationManager();
            using (TextReader fileIn = File.OpenText(fileWithMap))
            {
                string xml = fileIn.ReadToEnd();
                FileLog.AddRawLog(xml);
                migrMng.SetIPAddressesMap(xml);
            }
        }

        /// <summary>
        /// Strips one pair of enclosing double quotes from the value. For example, "a b" becomes a
        /// b. A single " character, an empty value and null are passed through unchanged.
        /// </summary>
        static void setMigrationParameter(string parameterName, string value)
        {
            if (parameterName == null || parameterName == string.Empty)
            {
                throw new ArgumentException("parameterName");
            }

            if (value != null && value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
            {
                value = value.Substring(1, value.Length - 2);
            }

            IMigratorCoreManager migrMng = GetMigrationManager();
            migrMng.SetMigrationParameter(parameterName, value);
        }

        /// <summary>
        /// Refreshes logs\restorehistory.log from the manager's restore history. The old copy is
        /// always deleted first, so when the manager reports no history file none remains. The logs
        /// folder is created if needed and the copy overwrites.
        /// </summary>
        static void CreateHistoryFile(IMigratorCoreManager migrMng)
        {
            string backupHistoryPath = Path.Combine(WorkingDirectory, @"logs\restorehistory.log");
            if (File.Exists(backupHistoryPath))
                File.Delete(backupHistoryPath);

            if (migrMng.RestoreHistoryFileName != null && File.Exists(migrMng.RestoreHistoryFileName))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(backupHistoryPath));
                File.Copy(migrMng.RestoreHistoryFileName, backupHistoryPath, true);
            }
        }

        /// <summary>
        /// Runs a full backup and then a restore in one command. The backup's second argument is
        /// always false here, whatever was given on the command line.
        /// </summary>
        public static void DoMigrate(string clientLogin, bool deleteDump)
        {
            IMigratorCoreManager migrMng = GetMigrationManager();
            // The restore reads what this backup produced, so the two calls must stay in this
            // order.
            migrMng.Backup(deleteDump, false);
            if (clientLogin != null)
            {
                FileLog.AddFormattedEntry("migrmng.DoMigrate called with the client login {0}", new object[] { clientLogin });
                migrMng.Restore(clientLogin);
            }
            else
            {
                migrMng.Restore();
            }
            CreateHistoryFile(migrMng);
        }

        /// <summary>
        /// Restores from an existing dump without backing up first, then refreshes the restore
        /// history copy.
        /// </summary>
        public static void DoRestore(string clientLogin)
        {
            IMigratorCoreManager migrMng = GetMigrationManager();
            if (clientLogin != null)
            {
                FileLog.AddFormattedEntry("migrmng.DoMigrate called with the client login {0}", new object[] { clientLogin });
                migrMng.Restore(clientLogin);
            }
            else
            {
                migrMng.Restore();
            }
            CreateHistoryFile(migrMng);
        }

        public static void DoTransform()
        {
            IMigratorCoreManager migrMng = GetMigrationManager();
            // The block below does the same refresh of restorehistory.log as CreateHistoryFile,
            // after the dump is transformed.
            migrMng.TransfomDump();

            {
                string logPath = Path.Combine(WorkingDirectory, @"logs\restorehistory.log");
                if (File.Exists(logPath))
                    File.Delete(logPath);

                if (migrMng.RestoreHistoryFileName != null && File.Exists(migrMng.RestoreHistoryFileName))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logPath));
                    File.Copy(migrMng.RestoreHistoryFileName, logPath, true);
                }
            }
        }

        public static void DoDownload(bool deleteDump)
        {
            IMigratorCoreManager migrMng = GetMigrationManager();
            // After the download, restorehistory.log is refreshed the same way as in
            // CreateHistoryFile.
            migrMng.DownloadDump(deleteDump);

            {
                string logPath = Path.Combine(WorkingDirectory, @"logs\restorehistory.log");
                if (File.Exists(logPath))
                    File.Delete(logPath);

                if (migrMng.RestoreHistoryFileName != null && File.Exists(migrMng.RestoreHistoryFileName))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logPath));
                    File.Copy(migrMng.RestoreHistoryFileName, logPath, true);
                }
            }
        }

        /// <summary>
        /// Writes the string as UTF-8 bytes straight to a freshly opened standard output stream.
        /// This gets past the console's code page and goes to whatever handle CheckOutputHandle put
        /// in place. A null string or any write failure is swallowed, so nothing is printed and no
        /// error is raised.
        /// </summary>
        public static void ConsoleWriteUT8(string str)
        {
            try
            {
                UTF8Encoding enc = new UTF8Encoding();
                byte[] msg = enc.GetBytes(str);
                using (Stream stdout = Console.OpenStandardOutput())
                {
                    stdout.Write(msg, 0, msg.Length);
                }
            }
            catch
            {
            }
        }

        #region Mail migration
        /// <summary>
        /// Each feature getter casts the version-selected manager to one feature interface. When
        /// the cast fails, it throws a MigratorException, and Main prints its message and returns
        /// -1.
        /// </summary>
        private static IMailMigratorCoreManger GetMailMigrator()
        {
            IMailMigratorCoreManger result = GetMigrationManager() as IMailMigratorCoreManger;
            if (result == null) throw new MigratorException("Mail Migrator feature does not supported");
            return result;
        }

        private static IDatabaseMigratorCoreManger GetDatabaseMigrator()
        {
            IDatabaseMigratorCoreManger result = GetMigrationManager() as IDatabaseMigratorCoreManger;
            if (result == null) throw new MigratorException("Database Migrator feature does not supported");
            return result;
        }

        private static IDNSMigratorCoreManger GetDNSMigrator()
        {
            IDNSMigratorCoreManger result = GetMigrationManager() as IDNSMigratorCoreManger;
            if (result == null) throw new MigratorException("DNS Migrator feature does not supported");
            return result;
        }

        private static IFTPMigratorCore GetFtpMigrator()
        {
            IFTPMigratorCore result = GetMigrationManager() as IFTPMigratorCore;
            if (result == null) throw new MigratorException("FTP Migrator feature does not supported");
            return result;
        }
        #endregion

        /// <summary>
        /// Acts only when the current AppDomain carries an OutputHandle value, which must be a
        /// boxed int. Standard output is then redirected to that handle, with -11 being the Win32
        /// standard-output id, and the console window is hidden. A failed redirect throws a
        /// Win32Exception with the system error code.
        /// </summary>
        internal static void CheckOutputHandle()
        {
            if (AppDomain.CurrentDomain.GetData("OutputHandle") != null)
            {
                int handle = (int)AppDomain.CurrentDomain.GetData("OutputHandle");

                int retVal = SetStdHandle(-11, handle);
                if (retVal == 0)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                IntPtr hConsole = GetConsoleWindow();
                ShowWindow(hConsole, 0);
            }
        }

        #region Inplace migration

        /// <summary>
        /// Returns the manager cast to the in-place interface; a manager without that interface
        /// gets a MigratorException.
        /// </summary>
        private static IInplaceMigratorCoreManager GetInplaceMigrator()
        {
            IInplaceMigratorCoreManager result = GetMigrationManager() as IInplaceMigratorCoreManager;
            if (result == null) throw new MigratorException("Inplace Migrator feature does not supported");
            return result;
        }
        #endregion

        /// <summary>
        /// The log writers are null until their init method runs. The null check is the only guard
        /// against adding a second writer, and OnUnloadDomain sets them back to null.
        /// </summary>
        private static AbstractLogWriter m_LogWriter = null;
        private static AbstractLogWriter m_AdmWriter = null;

        /// <summary>
        /// Opened by applicationAlreadyRunning. It is closed and nulled at the end of Main or in
        /// OnUnloadDomain, whichever runs first.
        /// </summary>
        private static Mutex mMutex;

        /// <summary>
        /// Name of the configuration section that Main reads before dispatching a command.
        /// </summary>
        private const string c_platformConfigSection = @"Platforms";
    }
}
