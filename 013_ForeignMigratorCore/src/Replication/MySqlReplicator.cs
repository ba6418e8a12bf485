/*
 * Backs up one MySQL database by running mysqldump and restores it by running mysql with a source
 * command, each as a hidden child process whose standard error becomes the exception text when the
 * exit code is nonzero. Initialize builds the executable path and argument string into two fields
 * that the backup and restore methods read, so it has to run before each process is started.
 * Before a restore under a different database name, the dump file itself is edited: its CREATE
 * DATABASE and USE statements are found by byte offset, renamed, and written back either in place
 * or through a temporary copy.
 */
using System;

using ForeignMigratorCore.Logger;

namespace ForeignMigratorCore.Replication
{          
    using System.Diagnostics;
    using System.Text;
    using System.IO;


	#region MySqlReplicator
	/// <summary>
	/// MySQL server backup and restore class
	/// </summary>
	internal class MySqlReplicator:DbReplicator
	{
     	/// <summary>
     	/// Keeps the folder that holds mysqldump.exe and mysql.exe, and shortens the login in the
     	/// shared parameter object rather than in a local copy.
     	/// </summary>
     	public MySqlReplicator(ReplicatorParams replicatorParams, string mySqlFolderPath) : base(replicatorParams)
        {
            m_mySqlFolderPath = mySqlFolderPath;

            // Logins longer than 16 characters are cut to their first 16, so a 20-character login
            // is passed to the tools as its first 16 characters.
            if (m_replicatorParams.dbUserLogin.Length > m_mysqlLoginMaxLength)
            {
                m_replicatorParams.dbUserLogin = m_replicatorParams.dbUserLogin.Substring(0,m_mysqlLoginMaxLength);
            }
        }

        /// <summary>
        /// Changing the folder affects only command lines built by later Initialize calls, not ones
        /// already stored in the fields.
        /// </summary>
        public string MySqlFolderPath
        {
            get
            {
                return m_mySqlFolderPath;
            }
            set
            {
                m_mySqlFolderPath = value;
            }
        }

        /// <summary>
        /// Runs mysqldump with the arguments from Initialize(true); the dump is written by the tool
        /// itself through --result-file, so nothing is read from its standard output.
        /// </summary>
        public override void BackupDataBase(bool connectToNetworkResource)
        {
            try
            {
                Process dumpProcess = new Process();
                // Fills m_commandLine and m_commandArg, which the next lines copy into the start
                // info.
                Initialize(true);

                dumpProcess.StartInfo.FileName = m_commandLine;
                dumpProcess.StartInfo.Arguments = m_commandArg;
                // UseShellExecute must be false for standard error to be redirected; the
                // redirected text is what the failure message carries.
                dumpProcess.StartInfo.RedirectStandardError = true;
                dumpProcess.StartInfo.UseShellExecute = false;
                dumpProcess.StartInfo.CreateNoWindow = true;

                bool start_result = dumpProcess.Start();
                if (!start_result)
                {
                    throw new Exception("Unable to start process mysqldump.exe");
                }

                // Standard error is read to the end before waiting, so the exit wait only begins
                // once the tool has closed that stream.
                string error_output = dumpProcess.StandardError.ReadToEnd();
                dumpProcess.WaitForExit();

                // A nonzero exit appends the code to the captured error text, e.g. "... RETURN
                // CODE 2", which the catch below then wraps again.
                if (dumpProcess.ExitCode != 0)
                {
                    error_output += string.Format(" RETURN CODE {0}", dumpProcess.ExitCode);
                    throw new Exception(error_output);
                }
            }
            catch (Exception e)
            {
                // Every failure, including a failed start, reaches the caller as one exception
                // naming the database, with the original kept as the inner exception.
                throw new Exception("Unable to create backup file for MySQL database " + DataBaseName + ": " +  e.Message, e);
            }
        }

        /// <summary>
        /// Feeds the dump back through mysql.exe; a missing dump file is reported and logged but
        /// ends the method normally instead of throwing.
        /// </summary>
        public override void RestoreDataBase()
        {
            try
            {
                // The missing-file case returns before any rename or process work, so callers see
                // no exception for it.
                if (!File.Exists(BackupFileName))
                {
                    Logger.Logger.RegisterError(new InvalidOperationException(CoreLocalization.GetString("ERR_DATABASE_CONTENT_SKIPPED", DataBaseNameForRestore)));
                    string errMessage = CoreLocalization.GetString("ERR_BACKUP_FILE_NOT_FOUND", BackupFileName, DataBaseNameForRestore, "MySQL");
                    Logger.Logger.Admin(errMessage);
                    Logger.Logger.Error("MySqlReplicator.RestoreDataBase ", errMessage);
                    return;
                }

                // Has to run before mysql starts because it may rewrite the dump file and may also
                // set DataBaseNameForRestore when it is empty.
                checkBackupDatabaseName();

                Process mysqlProcess = new Process();
                Initialize(false);

                mysqlProcess.StartInfo.FileName = m_commandLine;
                mysqlProcess.StartInfo.Arguments = m_commandArg;
                mysqlProcess.StartInfo.RedirectStandardError = true;
                mysqlProcess.StartInfo.UseShellExecute = false;
                mysqlProcess.StartInfo.CreateNoWindow = true;

                FileLog.AddLog(m_commandLine);
                // The password is masked by replacing its quoted form, which matches how
                // Initialize inserted it, so the log never shows it in the argument string.
                FileLog.AddLog(m_commandArg.Replace(quoteArgument(UserPassword), "\"******\""));

                bool start_result = mysqlProcess.Start();
                if (!start_result)
                {
                    Deinitialize();
                    throw new Exception("Unable to start process mysql.exe");
                }

                string error_output = mysqlProcess.StandardError.ReadToEnd();
                mysqlProcess.WaitForExit();
                // Deinitialize runs on both the failed-start path and the normal path, before the
                // exit code is checked.
                Deinitialize();

                if (mysqlProcess.ExitCode != 0)
                {
                    error_output += string.Format(" RETURN CODE {0}", mysqlProcess.ExitCode);
                    throw new Exception(error_output);
                }       
            }
            catch (Exception e)
            {
                throw new Exception("Unable to restore MySQL database " + DataBaseNameForRestore + ": " + e.Message, e);
            }
        }

        /// <summary>
        /// Upper bound the constructor applies to the login length.
        /// </summary>
        const byte m_mysqlLoginMaxLength = 16;                

        string m_mySqlFolderPath;
        /// <summary>
        /// Set only by Initialize and read by the backup and restore methods; they hold the last
        /// built command, for backup or restore.
        /// </summary>
        string m_commandLine;
        string m_commandArg;

        /// <summary>
        /// Asks mysqldump for its version with -V and reports whether both the major and minor
        /// numbers of the text after the last "ver" are at least 10; any failure, including an
        /// unparsable number, is logged as ignored and gives false.
        /// </summary>
        bool isMySql50dump()
        {
            try
            {
                // Get version for dump utility
                
                Process process = new Process();
                ProcessStartInfo startInfo = process.StartInfo;
                startInfo.FileName = "\"" + m_mySqlFolderPath + "/mysqldump.exe\"";
                startInfo.Arguments = "-V";
                startInfo.RedirectStandardError = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;

                bool processStarted = process.Start();

                if ( processStarted )
                {
                    process.WaitForExit();

                    if (process.ExitCode != 0)
                    {
                        string error_output = process.StandardError.ReadToEnd();
                        error_output += string.Format(" RETURN CODE {0}", process.ExitCode);
                        throw new Exception(error_output);
                    }

                    else
                    {
                        string output_info = process.StandardOutput.ReadToEnd();
                        Logger.Logger.Debug("Output info for mysqldump", output_info);

                        if ( output_info != null )
                        {                            
                            // The search is case-insensitive and uses the last "ver", e.g.
                            // "mysqldump  Ver 10.13 Distrib ..." leaves "10.13 Distrib ...", which
                            // splits on dots and spaces into "10", "13", "Distrib", ... and yields
                            // true.
                            int marker = output_info.ToLower().LastIndexOf("ver");

                            if ( marker >=0 )
                            {
                                output_info = output_info.Substring(marker+"ver".Length).Trim();
                                string[] parsedVersion = output_info.Split(". ".ToCharArray());
                                if ( parsedVersion.Length > 2  )
                                {
                                    // The two parts are compared separately, so "11.5" gives false
                                    // although it is above 10.10; fewer than three parts also
                                    // gives false.
                                    if ( int.Parse(parsedVersion[0]) >= 10 && int.Parse(parsedVersion[1]) >= 10 ) // 10.10 and later
                                    {
                                       return true;
                                    }
                                }

                                return false;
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
                // Errors here never stop the backup; they only leave --routines out of the dump
                // arguments.
                Logger.Logger.IgnoreError("Cannot determinne mysql version", e);
            }

            return false;
        }
        
        public override void Initialize(bool forBackup)
        {
            if(forBackup)
            {
                string routines = string.Empty;
                // --routines is added only when the version check passes; otherwise an empty
                // string leaves an extra space in the arguments.
                if (isMySql50dump())
                {
                    routines = "--routines";
                }

                m_commandLine = "\"" + m_mySqlFolderPath + "/mysqldump.exe\"";
                m_commandArg = "--host=" + quoteArgument(HostName) + " --user=" + quoteArgument(UserLogin)
                          + " --password=" + quoteArgument(UserPassword) + " --port=" + quoteArgument(ConnectionPort) + " " + routines
                          + " --database --result-file=" + quoteArgument(BackupFileName) + " " + quoteArgument(DataBaseName); 
            
            }
            else
            {              
                m_commandLine = "\"" + m_mySqlFolderPath + "/mysql.exe\"";
                m_commandArg = "--host=" + quoteArgument(HostName) + " --user=" + quoteArgument(UserLogin)
                          + " --password=" + quoteArgument(UserPassword) + " --port=" + quoteArgument(ConnectionPort) + " --execute "
                          + quoteArgument(" source " + BackupFileName);
            }
        }

        /// <summary>
        /// Nothing is held between Initialize and this call, so it does no work.
        /// </summary>
        public override void Deinitialize()
        {
        }

        /// <summary>
        /// Wraps a value in double quotes so the Windows argument parser gives it back unchanged:
        /// backslashes are doubled only when a quote or the closing quote follows them, and each
        /// inner quote is escaped.
        /// </summary>
        private static string quoteArgument(string value)
        {
            if (value == null)
                return "\"\"";

            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Example: a\"b becomes "a\\\"b", since the one backslash before the quote turns
                // into two plus one escaping the quote; a backslash before an ordinary character
                // is written as it was.
                quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                quoted.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so they cannot escape the closing quote, e.g.
            // C:\dir\ becomes "C:\dir\\". A null value gives an empty quoted string.
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// When the restore name differs, the dump's CREATE DATABASE and USE statements are
        /// rewritten in the file before mysql runs it: in place, or through a copy for a longer name.
        /// </summary>
        private void checkBackupDatabaseName()
        {
            // An empty restore name means the original name, and it is stored so later messages
            // and the mysql run use that name; the file is left untouched.
            if(DataBaseNameForRestore == null || DataBaseNameForRestore == string.Empty )
                DataBaseNameForRestore = DataBaseName;

            else
            {
                
                if (DataBaseName != DataBaseNameForRestore)
                {
                    string createDbStatement;
                    string useDbStatement;
                    long createDbPosition;
                    long useDbPosition;
                    getDbCreationSqlStatements(out createDbPosition,
                                               out createDbStatement,
                                               out useDbStatement,
                                               out useDbPosition);

                    string createDbOriginStatement = createDbStatement;
                    string useDbOriginStatement    = useDbStatement;
                    createDbStatement = modifySqlStatement(createDbStatement);
                    useDbStatement    = modifySqlStatement(useDbStatement);
                    // Only a longer name needs the copy; an equal or shorter one fits in the old
                    // bytes thanks to the ';' padding from modifySqlStatement.
                    if (DataBaseNameForRestore.Length > DataBaseName.Length)
                        rewriteSqlStatements(createDbOriginStatement, createDbStatement, createDbPosition,
                                             useDbOriginStatement, useDbStatement, useDbPosition);
                    else
                        writeModifiedSqlStatments(createDbStatement,
                                                  createDbPosition,
                                                  useDbStatement,
                                                  useDbPosition);
                }
            }
        }

        /// <summary>
        /// For a longer name the dump is copied into a temp file with the new statements in place
        /// of the old ones, and the copy replaces the dump.
        /// </summary>
        private void rewriteSqlStatements(string createDbOriginStatement, string createDbStatement, long createDbPosition,
                                          string useDbOriginStatement, string useDbStatement, long useDbPosition)
        {
            // Byte offsets just past each original statement; the create statement ends before its
            // ';', so that ';' stays in the copied middle part.
            int afterCreate = (int)createDbPosition + System.Text.Encoding.UTF8.GetByteCount(createDbOriginStatement);
            int afterUse    = (int)useDbPosition + System.Text.Encoding.UTF8.GetByteCount(useDbOriginStatement);
            // A missing CREATE (-1) or a USE that does not follow the end of the CREATE statement,
            // including a USE that was never found, stops the rewrite before any file is opened.
            if (createDbPosition < 0 || useDbPosition < afterCreate)
                throw new ArgumentException("useDbStatement");
            // The copy sits next to the dump and is only moved over it once both streams are
            // closed.
            string tempFileName = BackupFileName + ".tmp";
            using (FileStream source = new FileStream(BackupFileName,FileMode.Open,FileAccess.Read,FileShare.None))
            {
                using (FileStream target = new FileStream(tempFileName,FileMode.Create,FileAccess.Write,FileShare.None))
                {
                    // Only the head up to the USE statement is held in memory; the rest is copied.
                    byte[] head = new byte[afterUse];
                    if (source.Read(head,0,afterUse) != afterUse)
                        throw new ArgumentException("useDbStatement");
                    byte[] createBytes = System.Text.Encoding.UTF8.GetBytes(createDbStatement);
                    byte[] useBytes    = System.Text.Encoding.UTF8.GetBytes(useDbStatement);
                    // Output order: bytes before CREATE, the new CREATE, the bytes between the two
                    // statements, the new USE, then everything after the old USE.
                    target.Write(head,0,(int)createDbPosition);
                    target.Write(createBytes,0,createBytes.Length);
                    target.Write(head,afterCreate,(int)useDbPosition - afterCreate);
                    target.Write(useBytes,0,useBytes.Length);
                    // The source is positioned at afterUse after the head read, so this copies
                    // exactly the rest of the dump.
                    source.CopyTo(target);
                }
            }
            // The original is deleted first because File.Move does not overwrite an existing file.
            File.Delete(BackupFileName);
            File.Move(tempFileName,BackupFileName);
        }

        /// <summary>
        /// Scans the dump for "CREATE DATABASE " up to its next ';' and then for "USE
        /// `&lt;name&gt;`;", returning each statement with its byte offset; anything not found
        /// stays null and -1.
        /// </summary>
        private void getDbCreationSqlStatements(out long createDbPosition, 
                                                out string createDbStatement,
                                                out string useDbStatement,  
                                                out long useDbPosition)
        {
            createDbStatement = null;
            createDbPosition = -1;
            useDbStatement = null;
            useDbPosition = -1;

            string createStr = "CREATE DATABASE ";
            string useStr    = "USE `";
            string dbStr     = DataBaseName;

            // The USE pattern uses the original database name, so only a USE of that database is
            // matched.
            useStr += dbStr;
            useStr += "`;";                         

            using (FileStream fs = new FileStream(BackupFileName,FileMode.Open,FileAccess.Read,FileShare.None))
            {                
                using (BinaryReader br = new BinaryReader(fs,System.Text.Encoding.UTF8))
                {
                    
                    // Search position of CREATE DATABASE statement

                    int maxToken = createStr.Length > useStr.Length ? createStr.Length : useStr.Length, charsToRead;

                    // Chars are read 100 at a time; the buffer keeps a tail of at least the
                    // longest pattern so a match split across two reads is still found.
                    charsToRead = 100;

                    StringBuilder buffer = new StringBuilder(charsToRead+maxToken);
                    char[] readBuf;

                    bool find=false; // true once the CREATE DATABASE statement is found

                    // There is no early exit: the whole file is read, and each later USE match
                    // replaces the recorded position, so the last one found is kept.
                    while ((readBuf = br.ReadChars(charsToRead)).Length > 0)     
                    {
                        string prevBuf = buffer.ToString();
                        buffer.Append(readBuf);
                        string fullBuf = buffer.ToString();

                        int createIndex=-1, endIndex=-1, useIndex=-1;

                        if ( ! find )
                        {
                             createIndex = fullBuf.IndexOf(createStr);

                             if ( createIndex != -1)
                             {
                                endIndex = fullBuf.IndexOf(';',createIndex);

                                if ( endIndex != -1 )
                                {
                                    // Stream position minus the chunk's byte count gives the byte
                                    // offset where this chunk starts, taking the stream position
                                    // as just past the chunk.
                                    createDbPosition = br.BaseStream.Position - (System.Text.Encoding.UTF8.GetByteCount(readBuf));
                                    // A match inside the new chunk adds the bytes before it; a
                                    // match in the carried-over text subtracts the bytes from it
                                    // to the chunk start. Example in ASCII: carried 16 chars,
                                    // match at 40, so the chunk start plus 24 bytes.
                                    if (createIndex > prevBuf.Length)
                                        createDbPosition = createDbPosition + (System.Text.Encoding.UTF8.GetByteCount(readBuf,0,createIndex - prevBuf.Length));
                                    else
                                        createDbPosition = createDbPosition - (System.Text.Encoding.UTF8.GetByteCount(prevBuf.ToCharArray(), createIndex,(prevBuf.Length - createIndex)));

                                   
                                    find = true;
                                    // The statement runs up to but not including the ';'.
                                    createDbStatement = fullBuf.Substring(createIndex, endIndex - createIndex);
                                }
                             }

                        }

                        if ( find )
                        {
                             useIndex = fullBuf.IndexOf(useStr);

                             if ( useIndex != -1 )
                             {
                                   useDbStatement = useStr;
                                   useDbPosition = br.BaseStream.Position - (System.Text.Encoding.UTF8.GetByteCount(readBuf));
                                   if (useIndex > prevBuf.Length)
                                       useDbPosition = useDbPosition + (System.Text.Encoding.UTF8.GetByteCount(readBuf,0,useIndex - prevBuf.Length));
                                   else
                                       useDbPosition = useDbPosition - (System.Text.Encoding.UTF8.GetByteCount(prevBuf.ToCharArray(), useIndex,(prevBuf.Length - useIndex)));
                                   
                             }
                        }

                        // Trimming follows the current target: the CREATE search until it
                        // succeeds, then the USE search.
                        int foundIndex = find ? useIndex : createIndex;

                        // A CREATE with no ';' yet keeps the buffer from CREATE onward so the next
                        // read can finish it; otherwise only the last maxToken chars are kept.
                        if ((find ? foundIndex > 0 : foundIndex >= 0) && endIndex == -1)
                            buffer.Remove(0,foundIndex);
                        else
                             buffer.Remove(0,(buffer.Length - maxToken));
                                                               
                    }  
                }
            }
        }
       
        private void writeModifiedSqlStatments(string createDbStatement, 
                                               long createDbPosition,
                                               string useDbStatement,
                                               long useDbPosition)
        {
            // Both statements must have been located and renamed; an empty one means the dump did
            // not match the expected form.
            if (createDbStatement==null || createDbStatement == string.Empty)
                throw new ArgumentException("createDbStatement");
            if (useDbStatement==null || useDbStatement==string.Empty)
                throw new ArgumentException("useDbStatement");

            // FileMode.Open with write access overwrites bytes in place without truncating, so the
            // rest of the dump stays where it was.
            using (FileStream fs = new FileStream(BackupFileName,FileMode.Open,FileAccess.Write,FileShare.None))
            {
                using (BinaryWriter bw = new BinaryWriter(fs,System.Text.Encoding.UTF8))
                {
                    // Each write covers the old statement from its first byte; padding makes the
                    // new text as long as the old one when the names use one byte per char.
                    bw.Seek((int)createDbPosition,SeekOrigin.Begin);
                    bw.Write(createDbStatement.ToCharArray());
                    bw.Seek((int)useDbPosition,SeekOrigin.Begin);
                    bw.Write(useDbStatement.ToCharArray());
                }
            }                  
        }
       
        /// <summary>
        /// Pads with one ';' for each character that the new name is shorter, so the old bytes are
        /// fully covered, e.g. "shop" to "ab" adds ";;". A longer new name makes the statements
        /// longer, so the dump is rewritten to fit them.
        /// </summary>
        private string modifySqlStatement(string createDbStatement)
        {
            // Every backquoted occurrence of the old name is replaced, not only the first.
            StringBuilder createDbStr = new StringBuilder(createDbStatement);
            createDbStr.Replace("`" + DataBaseName + "`", "`" + DataBaseNameForRestore + "`");
            // Addition for full clear old statement
            for (int i=0; i< DataBaseName.Length-DataBaseNameForRestore.Length; i++)
            {
                // The loop runs only when the new name is shorter; for an equal or longer name
                // nothing is appended.
                createDbStr.Append(';');
            }

            return createDbStr.ToString();
        }
    }
	#endregion
}
