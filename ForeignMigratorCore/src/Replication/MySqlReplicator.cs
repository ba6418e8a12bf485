/*
 * Backs up and restores a MySQL database by running the mysqldump and mysql command-line tools
 * from a configured folder. Initialize builds the tool path and the quoted argument string into
 * two fields, and BackupDataBase and RestoreDataBase launch them. The password goes in the
 * MYSQL_PWD environment variable, standard error is captured, and a nonzero exit code becomes an
 * exception carrying that text. Before a restore to a different name, the dump's CREATE DATABASE
 * and USE statements are located by byte offset and renamed. The file is changed either in place
 * with ';' padding or by copying it through a temporary file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ForeignMigratorCore.Replication
{
    /// <summary>
    /// Класс ответственный за резервное копирование и восстановление баз данных для MySQL.
    /// </summary>
    internal class MySqlReplicator : DbReplicator
    {
        private const byte m_mysqlLoginMaxLength = 16;

        string m_mySqlFolderPath;
        /// <summary>
        /// Tool path and argument string are set by Initialize and read by the two public
        /// operations; they stay null until Initialize has run.
        /// </summary>
        string m_commandLine;
        string m_commandArg;

        public string MySqlFolderPath
        {
            get => m_mySqlFolderPath;
            set => m_mySqlFolderPath = value;
        }

        public MySqlReplicator(ReplicatorParams replicatorParams, string mySqlFolderPath) : base(replicatorParams)
        {
            this.m_mySqlFolderPath = mySqlFolderPath;
            // Writes the shortened login back into the params, so every argument string Initialize
            // builds afterwards uses only the first 16 characters; a 20-character login loses its
            // last 4.
            if (m_replicatorParams.dbUserLogin.Length > m_mysqlLoginMaxLength)
                m_replicatorParams.dbUserLogin = m_replicatorParams.dbUserLogin.Substring(0, m_mysqlLoginMaxLength);
        }

        #region public

        /// <summary>Создание резервной копии базы данных средствами MySQL </summary>
        public override void BackupDataBase(bool connectToNetworkResource)
        {
            try
            {
                var process1 = new Process();

                // Fills m_commandLine and m_commandArg for mysqldump; this also runs mysqldump -V
                // once to decide whether --routines is added.
                Initialize(true);

                var startInfo = process1.StartInfo;
                startInfo.FileName = m_commandLine;
                startInfo.Arguments = m_commandArg;
                startInfo.RedirectStandardError = true;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                // The argument string Initialize builds carries no password; it reaches the tool
                // only through this variable, and a null password becomes an empty value.
                startInfo.EnvironmentVariables["MYSQL_PWD"] = UserPassword ?? string.Empty;

                var processOk = process1.Start();
                if (!processOk) throw new Exception("Unable to start process mysqldump.exe");
                // Standard error is read to the end before WaitForExit so the child can finish
                // even when it writes more than the pipe buffers. Waiting first could leave both
                // processes blocked.
                string output = process1.StandardError.ReadToEnd();
                process1.WaitForExit();
                if (process1.ExitCode != 0)
                {
                    // For example, exit code 2 appends " RETURN CODE 2" after the tool's own
                    // messages.
                    output += string.Format(" RETURN CODE {0}", process1.ExitCode);
                    throw new Exception(output);
                }


            }
            catch (Exception e)
            {
                // The wrapped message keeps the tool's standard error text.
                // DbReplicationManager.BackupDataBase searches that text for the mysqldump 1049
                // unknown-database message to decide whether to swallow the failure when the
                // result file exists.
                throw new Exception("Unable to create backup file for MySQL database " + DataBaseName + ": " + e.Message, e);
            }
        }

        /// <summary>Восстановление базы данных средствами MySQL </summary>
        public override void RestoreDataBase()
        {
            try
            {
                // A missing dump is only logged and registered as an error, and the method returns
                // normally, so the caller sees no exception and mysql is never started.
                if (!File.Exists(BackupFileName))
                {
                    Logger.Logger.RegisterError(
                        new InvalidOperationException(
                            CoreLocalization.GetString("ERR_DATABASE_CONTENT_SKIPPED", DataBaseNameForRestore)));
                    string text = CoreLocalization.GetString("ERR_BACKUP_FILE_NOT_FOUND", BackupFileName,
                                       DataBaseNameForRestore, "MySQL");
                    Logger.Logger.Admin(text);
                    Logger.Logger.Error("MySqlReplicator.RestoreDataBase ",
                                        text);
                    return;
                }
                // Renames the database inside the dump before mysql reads it; when no distinct
                // restore name is set, the file is left unchanged.
                checkBackupDatabaseName();
                var process1 = new Process();

                Initialize(false);

                var startInfo = process1.StartInfo;
                startInfo.FileName = m_commandLine;
                startInfo.Arguments = m_commandArg;
                startInfo.RedirectStandardError = true;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.EnvironmentVariables["MYSQL_PWD"] = UserPassword ?? string.Empty;
                FileLog.AddLog(m_commandLine);
                // Only the masked form of the arguments goes to the file log.
                FileLog.AddLog(maskPassword(m_commandArg));
                var processOk = process1.Start();
                if (!processOk)
                {
                    // Deinitialize is empty for MySQL but is called on both the failed-start and
                    // the finished paths.
                    Deinitialize();
                    throw new Exception("Unable to start process mysql.exe");
                }
                // As in the backup, standard error is drained before waiting for exit.
                var output = process1.StandardError.ReadToEnd();
                process1.WaitForExit();

                Deinitialize();

                if (process1.ExitCode != 0)
                {
                    output += string.Format(" RETURN CODE {0}", process1.ExitCode);
                    throw new Exception(output);
                }
            }
            catch (Exception e)
            {
                // DbReplicationManager.RestoreDataBase passes this wrapped exception, with the
                // tool's output in its message, to Msc.HandleException.
                throw new Exception(
                    "Unable to restore MySQL database " + DataBaseNameForRestore + ": " + e.Message,
                    e);
            }
        }

        /// <summary> Some database initializations </summary>
        /// <param name="forBackup">Will a database be backupped</param>
        public override void Initialize(bool forBackup)
        {
            if (forBackup) // Prepare backup
            {
                string addOption = string.Empty;
                // --routines is added only when the version probe reports a new enough mysqldump;
                // any probe failure leaves it out.
                if (isMySql50dump())
                {
                    addOption = "--routines";
                }

                this.m_commandLine = toolPath("mysqldump");
                // Only "--database" is passed bare. Every other value goes through quoteArgument,
                // so spaces or quotes in a login or path stay in one argument.
                this.m_commandArg = quoteArgument("--host=" + HostName) + " " + quoteArgument("--user=" + UserLogin) + " " + quoteArgument("--port=" + ConnectionPort) + " "+ addOption +" --database "
                    + quoteArgument("--result-file=" + BackupFileName) + " " + quoteArgument(DataBaseName);
            }
            else
            {
                this.m_commandLine = toolPath("mysql");
                this.m_commandArg = quoteArgument("--host=" + HostName) + " " + quoteArgument("--user=" + UserLogin) + " " + quoteArgument("--port=" + ConnectionPort) +
                                   " --execute " + quoteArgument("source " + BackupFileName);
            }
        }

        /// <summary> Some database deinitializations </summary>
        public override void Deinitialize()
        {
        }
        #endregion public

        #region private

        /// <summary>
        /// The quoted "&lt;dir&gt;/&lt;name&gt;.exe" on Windows; elsewhere the tool's plain path, which
        /// Process.Start takes without quotes.
        /// </summary>
        private string toolPath(string name)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return "\"" + this.m_mySqlFolderPath + "/" + name + ".exe\"";
            return Path.Combine(this.m_mySqlFolderPath, name);
        }

        private string maskPassword(string commandArg)
        {
            // With an empty password there is nothing to mask, so the input is returned unchanged.
            if (string.IsNullOrEmpty(commandArg) || string.IsNullOrEmpty(UserPassword))
                return commandArg;
            // Matches the exact quoted form of --password=value; a different format would
            // let the password reach the log.
            return commandArg.Replace(" " + quoteArgument("--password=" + UserPassword), " --password=***");
        }

        /// <summary>
        /// Wraps a value in double quotes for a Windows-style command line. A run of backslashes is
        /// kept as is before an ordinary character, escaped when a quote follows it, and doubled at
        /// the end. For example, C:\dir\ becomes "C:\dir\\", and null gives "", an empty argument.
        /// </summary>
        private static string quoteArgument(string value)
        {
            if (value == null) value = string.Empty;
            var sb = new StringBuilder("\"");
            // Counts backslashes whose meaning is not known until the next character is seen.
            int backslashes = 0;
            foreach (var ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                }
                else if (ch == '"')
                {
                    // 2n+1 backslashes: the n pending ones are doubled to stay literal, plus one
                    // to escape the quote, so a single backslash followed by a quote becomes three
                    // backslashes and the quote.
                    sb.Append('\\', backslashes * 2 + 1);
                    sb.Append('"');
                    backslashes = 0;
                }
                else
                {
                    sb.Append('\\', backslashes);
                    sb.Append(ch);
                    backslashes = 0;
                }
            }
            // Trailing backslashes sit just before the closing quote, so they are doubled;
            // otherwise the last one would escape it.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Проверка - mysqldump версии 5.0 и выше
        /// </summary>
        private bool isMySql50dump()
        {
            try
            {
                var process = new Process();
                var startInfo = process.StartInfo;
                startInfo.FileName = toolPath("mysqldump");
                // The version text is read from standard output after the process exits.
                startInfo.Arguments = "-V";
                startInfo.RedirectStandardError = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                if (process.Start())
                {
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        var output = process.StandardError.ReadToEnd();
                        output += string.Format(" RETURN CODE {0}", process.ExitCode);
                        throw new Exception(output);
                    }
                    var info = process.StandardOutput.ReadToEnd();
                    Logger.Logger.Debug("Output info for mysqldump", info);
                    if (info != null)
                    {
                        // Takes the text after the last "ver" in the lowercased output, splits it
                        // on '.' and ' ', and needs at least three pieces whose first two are both
                        // 10 or more. For example, "Ver 10.13 Distrib" gives 10 and 13 and returns
                        // true, while "Ver 10.9 x" returns false.
                        int i = info.ToLower().LastIndexOf("ver");
                        if (i >= 0)
                        {
                            info = info.Substring(i + 3).Trim();
                            string[] array =  info.Split(new[] { '.', ' ' });
                            if (array.Length > 2)
                            {
                                // int.Parse throws on a non-numeric piece, and the catch below
                                // turns that into false.
                                if (int.Parse(array[0]) >= 10 &&
                                    int.Parse(array[1]) >= 10)
                                    return true;
                            }

                        }
                    }
                }
                else
                {
                    throw new Exception("Cannot start mysqldump");
                }
            }
            catch (Exception e)
            {
                // Every failure, including a tool that can't start, a nonzero exit code or an
                // unparsable version, is logged as ignorable and ends in false.
                Logger.Logger.IgnoreError("Cannot determinne mysql version", e);
            }
            return false;
        }

        /// <summary>
        /// Checks up backup archive contain necessary database name. If not - converts archive.
        /// </summary>
        private void checkBackupDatabaseName()
        {
            // Because the property getter falls back to DataBaseName, an unset restore name passes
            // this test and returns at the equality check below. This first branch is taken only
            // when DataBaseName is empty as well.
            if (this.DataBaseNameForRestore == null || this.DataBaseNameForRestore == string.Empty)
            {
                this.DataBaseNameForRestore = this.DataBaseName;
                return;
            }
            else if (this.DataBaseName == this.DataBaseNameForRestore)
                return;

            long createDbPosition;
            string createDbStatement;
            string useDbStatement;
            long useDbPosition;

            // Not-found values stay -1 and null, and either writer then throws.
            this.getDbCreationSqlStatements(out createDbPosition, out createDbStatement, out useDbStatement, out useDbPosition);
            string createDbOriginStatement = createDbStatement;
            // The original texts are kept because rewriteSqlStatements needs their byte lengths to
            // know how much of the old file to skip.
            string useDbOriginStatement = useDbStatement;
            createDbStatement = this.modifySqlStatement(createDbStatement);
            useDbStatement = this.modifySqlStatement(useDbStatement);
            // A longer name can't fit in place, so the file is copied with the new statements. An
            // equal or shorter name, padded by modifySqlStatement to the same character count, is
            // written over the old bytes.
            if (this.DataBaseNameForRestore.Length > this.DataBaseName.Length)
                this.rewriteSqlStatements(createDbOriginStatement, createDbStatement, createDbPosition, useDbOriginStatement, useDbStatement, useDbPosition);
            else
                this.writeModifiedSqlStatments(createDbStatement, createDbPosition, useDbStatement, useDbPosition);
        }

        private void rewriteSqlStatements(string oldCreate, string newCreate, long createPos, string oldUse, string newUse, long usePos)
        {
            // Byte offsets just past each old statement. The statement text ends before its ';',
            // so that ';' is copied along with the bytes that follow.
            int afterCreate = (int)createPos + Encoding.UTF8.GetByteCount(oldCreate);
            int afterUse = (int)usePos + Encoding.UTF8.GetByteCount(oldUse);
            // Requires a found CREATE and a USE that starts at or after its end; a missing USE,
            // with position -1, fails here too.
            if (createPos < 0 || usePos < afterCreate)
                throw new ArgumentException("useDbStatement");
            string tempFileName = this.BackupFileName + ".tmp";
            using (var source = new FileStream(this.BackupFileName, FileMode.Open, FileAccess.Read, FileShare.None))
            using (var target = new FileStream(tempFileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // The statements stand at the start of the dump, so only that part is held in memory.
                byte[] head = new byte[afterUse];
                // After this read the source stream stands at afterUse, so CopyTo below sends
                // everything after the old USE statement.
                if (source.Read(head, 0, afterUse) != afterUse)
                    throw new ArgumentException("useDbStatement");
                byte[] createBytes = Encoding.UTF8.GetBytes(newCreate);
                byte[] useBytes = Encoding.UTF8.GetBytes(newUse);
                // Output order: the bytes before CREATE, the new CREATE, the untouched bytes
                // between the two statements, the new USE, then the rest of the dump.
                target.Write(head, 0, (int)createPos);
                target.Write(createBytes, 0, createBytes.Length);
                target.Write(head, afterCreate, (int)usePos - afterCreate);
                target.Write(useBytes, 0, useBytes.Length);
                source.CopyTo(target);
            }
            // Both streams are closed by the using block before the original is deleted and the
            // temporary file takes its name.
            File.Delete(this.BackupFileName);
            File.Move(tempFileName, this.BackupFileName);
        }

        private void getDbCreationSqlStatements(out long createDbPosition, out string createDbStatement, out string useDbStatement, out long useDbPosition)
        {
            createDbStatement = null;
            createDbPosition = -1;
            useDbStatement = null;
            useDbPosition = -1;
            // Only this exact backtick-quoted form, with the current name and a trailing ';', is
            // recognised.
            string useDbOriginStatement = "USE `" + this.DataBaseName + "`;";

            bool foundCreateDB = false;

            using (var sourceStream = new FileStream(this.BackupFileName, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                using (var backupReader = new BinaryReader(sourceStream, Encoding.UTF8))
                {
                    // The window keeps at least this many characters between reads, so a keyword
                    // split across two 100-character chunks is still found.
                    int maxLength = ("CREATE DATABASE ".Length > useDbOriginStatement.Length ? "CREATE DATABASE ".Length : useDbOriginStatement.Length);
                    int iterationSize = 100;
                    StringBuilder testString = new StringBuilder(iterationSize + maxLength);

                    char[] chars;
                    // ReadChars decodes UTF-8, so chunks are counted in characters while the
                    // reported positions must be bytes.
                    while ((chars = backupReader.ReadChars(iterationSize)).Length > 0)
                    {
                        string prevTestString = testString.ToString();
                        testString.Append(chars);
                        string newTestString = testString.ToString();

                        // Check create database
                        int createPosition = -1;
                        int createEnd = -1;
                        if (!foundCreateDB)
                        {
                            createPosition = newTestString.IndexOf("CREATE DATABASE ");
                            if (createPosition != -1)
                            {
                                createEnd = newTestString.IndexOf(';', createPosition);
                                if (createEnd != -1)
                                {
                                    // Byte offset of the chunk's first character: the stream
                                    // position minus the chunk's encoded size.
                                    createDbPosition = backupReader.BaseStream.Position - Encoding.UTF8.GetByteCount(chars);

                                    // A match inside the new chunk adds the bytes of the chunk
                                    // characters before it. A match starting in text kept from
                                    // earlier reads subtracts the bytes from the match to the end
                                    // of that text. For example, 16 kept ASCII characters with a
                                    // match at index 10 put it 6 bytes before the chunk start.
                                    if (createPosition > prevTestString.Length)
                                        createDbPosition = createDbPosition + Encoding.UTF8.GetByteCount(chars, 0, createPosition - prevTestString.Length);
                                    else
                                        createDbPosition = createDbPosition - Encoding.UTF8.GetByteCount(prevTestString.ToCharArray(), createPosition, prevTestString.Length - createPosition);

                                    foundCreateDB = true;
                                    // The statement text runs up to, but not including, its ';'.
                                    createDbStatement = newTestString.Substring(createPosition, createEnd - createPosition);
                                }
                            }
                        }

                        // Check use database after creation
                        int searchPosition = createPosition;
                        // USE is searched for only once CREATE has been found, possibly in the
                        // same window. Each later match overwrites useDbPosition, so the last one
                        // found in the file is returned.
                        if (foundCreateDB)
                        {
                            int usePosition = newTestString.IndexOf(useDbOriginStatement);
                            searchPosition = usePosition;
                            if (usePosition != -1)
                            {
                                useDbStatement = useDbOriginStatement;
                                useDbPosition = backupReader.BaseStream.Position - Encoding.UTF8.GetByteCount(chars);

                                if (usePosition > prevTestString.Length)
                                    useDbPosition = useDbPosition + Encoding.UTF8.GetByteCount(chars, 0, usePosition - prevTestString.Length);
                                else
                                    useDbPosition = useDbPosition - Encoding.UTF8.GetByteCount(prevTestString.ToCharArray(), usePosition, prevTestString.Length - usePosition);
                            }
                        }

                        // When a match starts past index 0, or CREATE starts at 0, and no CREATE
                        // was completed in this window, the text before the match is dropped. A
                        // CREATE still waiting for its ';' then stays whole for the next read.
                        // Otherwise only the last maxLength characters are kept.
                        if ((searchPosition > 0 || createPosition == 0) && createEnd == -1)
                        {
                            testString.Remove(0, searchPosition);
                        }
                        else
                        {
                            testString.Remove(0, testString.Length - maxLength);
                        }
                    }
                }
            }
        }

        private void writeModifiedSqlStatments(string createDbStatement, long createDbPosition, string useDbStatement, long useDbPosition)
        {
            if (createDbStatement == null || createDbStatement == string.Empty)
                throw new ArgumentException("createDbStatement");
            if (useDbStatement == null || useDbStatement == string.Empty)
                throw new ArgumentException("useDbStatement");

            // FileMode.Open with write access overwrites bytes at the given offsets without
            // truncating, so everything outside the two statements stays as it was.
            using (var sourceStream = new FileStream(this.BackupFileName, FileMode.Open, FileAccess.Write, FileShare.None))
            {
                using (var backupWriter = new BinaryWriter(sourceStream, Encoding.UTF8))
                {
                    backupWriter.Seek((int)createDbPosition, SeekOrigin.Begin);
                    // BinaryWriter writes a char array as its encoded bytes with no length prefix,
                    // so only the statement's own bytes replace the old ones.
                    backupWriter.Write(createDbStatement.ToCharArray());

                    backupWriter.Seek((int)useDbPosition, SeekOrigin.Begin);
                    backupWriter.Write(useDbStatement.ToCharArray());
                }
            }
        }

        private string modifySqlStatement(string createDbStatement)
        {
            var createDbBuilder = new StringBuilder(createDbStatement);
            // Replaces only the backtick-quoted name. When the new name is shorter, the gap is
            // filled with ';' so the file keeps its length; for example, "shop" to "sh" adds ";;".
            // A longer new name makes the statements longer, so the file is rewritten to fit them.
            createDbBuilder.Replace("`" + this.DataBaseName + "`", "`" + this.DataBaseNameForRestore + "`");
            // Fix sql file size
            for (int i = 0; i < this.DataBaseName.Length - this.DataBaseNameForRestore.Length; i++)
            {
                // With a longer new name the loop bound is negative, so nothing is appended.
                createDbBuilder.Append(';');
            }
            return createDbBuilder.ToString();
        }

        #endregion private
    }
}
