/*
 * Maps message keys to localized text for the mail migrator module through one shared
 * NewTranslator built from the configured locale directory. The public constants are the keys, and
 * callers pass one to GetString for plain text or to Format together with arguments to fill in.
 * The static constructor runs before the first use, so the locale directory setting must already
 * be in place by then. GetString falls back to the key itself on any failure, while Format lets
 * failures through.
 */
using System;
using System.Text;
using ForeignMigratorCore;

namespace MailMsgMigrMng
{
    public class Translator
    {
        /// <summary>
        /// Every key constant's value equals its own name, so when GetString falls back, the
        /// returned text still reads as that key.
        /// </summary>
        public const string ERR_MAIL_MIGRATION_HAS_ERRORS = "ERR_MAIL_MIGRATION_HAS_ERRORS";
        public const string ERR_PENDING_OPERATION = "ERR_PENDING_OPERATION";
        public const string MAIL_ACCOUNT_BACKUP_STARTED = "MAIL_ACCOUNT_BACKUP_STARTED";
        public const string MAIL_ACCOUNT_BACKUP_FINISHED = "MAIL_ACCOUNT_BACKUP_FINISHED";
        public const string MAIL_ACCOUNTS_DUMP_STARTED = "MAIL_ACCOUNTS_DUMP_STARTED";
        public const string MAIL_ACCOUNTS_DUMP_FINISHED = "MAIL_ACCOUNTS_DUMP_FINISHED";
        public const string ERR_MAIL_SERVER_CONNECTION_FAILED = "ERR_MAIL_SERVER_CONNECTION_FAILED";
        public const string CONNECT_TO_SERVER_STARTED = "CONNECT_TO_SERVER_STARTED";
        public const string CONNECT_TO_SERVER_FINISHED = "CONNECT_TO_SERVER_FINISHED";
        public const string DISCONNECT_FROM_SERVER = "DISCONNECT_FROM_SERVER";
        public const string ERR_AUTHENTICATION_FAILED = "ERR_AUTHENTICATION_FAILED";
        public const string ERR_READ_MESSAGE_FAILED = "ERR_READ_MESSAGE_FAILED";
        public const string ERR_READ_TIMEOUT = "ERR_READ_TIMEOUT";
        public const string MESSAGES_COUNT = "MESSAGES_COUNT";
        public const string READ_MESSAGE_FINISHED = "READ_MESSAGE_FINISHED";
        public const string ERR_GET_MESSAGE_COUNT = "ERR_GET_MESSAGE_COUNT";
        public const string ERR_LOAD_MESSAGES = "ERR_LOAD_MESSAGES";
        public const string ERR_LOADING_MESSAGES = "ERR_LOADING_MESSAGES";
        public const string SELECT_IMAP_FOLDER = "SELECT_IMAP_FOLDER";
        public const string ERR_ACOUNT_HAS_ERROR = "ERR_ACOUNT_HAS_ERROR";
        public const string ERR_BACKUP_HAS_ERRORS = "ERR_BACKUP_HAS_ERRORS";
        public const string ERR_TCP_READ_DATA = "ERR_TCP_READ_DATA";
        public const string ERR_TCP_WRITE_DATA = "ERR_TCP_WRITE_DATA";

        public const string RESTORE_FOR_ACCOUNTS_STARTED = "RESTORE_FOR_ACCOUNTS_STARTED";
        public const string RESTORE_ACCOUNT_FROM_RESTORE_STARTED = "RESTORE_ACCOUNT_FROM_RESTORE_STARTED";
        public const string RESTORE_ACCOUNT_STARTED = "RESTORE_ACCOUNT_STARTED";
        public const string RESTORE_ACCOUNT_NOT_FOUND = "RESTORE_ACCOUNT_NOT_FOUND";
        public const string RESTORE_ACCOUNT_FINISHED = "RESTORE_ACCOUNT_FINISHED";
        public const string RESTORE_FINISHED = "RESTORE_FINISHED";

        /// <summary>
        /// Error keys at three scopes: the whole restore, the set of accounts and a single account.
        /// </summary>
        public const string ERR_RESTORE_ACCOUNTS_HAS_ERRORS = "ERR_RESTORE_ACCOUNTS_HAS_ERRORS";
        public const string ERR_RESTORE_HAS_ERRORS = "ERR_RESTORE_HAS_ERRORS";
        public const string ERR_RESTORE_ACCOUNT_HAS_ERRORS = "ERR_RESTORE_ACCOUNT_HAS_ERRORS";

        public const string MAIL_BACKUPACCOUNTS_STARTED = "MAIL_BACKUPACCOUNTS_STARTED";
        public const string MAIL_BACKUPACCOUNTS_FINISHED = "MAIL_BACKUPACCOUNTS_FINISHED";
        public const string MAIL_BACKUPACCOUNTS = "MAIL_BACKUPACCOUNTS";

        public const string ERR_NO_PROVIDERS_FOR_BACKUP = "ERR_NO_PROVIDERS_FOR_BACKUP";
        public const string ERR_NO_PROVIDERS_FOR_RESTORE = "ERR_NO_PROVIDERS_FOR_RESTORE";

        public const string WRN_BACKUP_FILE_DOES_NOT_EXIST = "WRN_BACKUP_FILE_DOES_NOT_EXIST";
        public const string ERR_CANNOT_CONTINUE_RESTORE = "ERR_CANNOT_CONTINUE_RESTORE";
        public const string ERR_CANNOT_CONTINUE_RESTORE_ACCOUNT = "ERR_CANNOT_CONTINUE_RESTORE_ACCOUNT";
        public const string ERR_CANNOT_CONTINUE_BACKUP = "ERR_CANNOT_CONTINUE_BACKUP";
        public const string ERR_USER_BREAK = "ERR_USER_BREAK";
        public const string ERR_NO_ACCOUNTS_INFO = "ERR_NO_ACCOUNTS_INFO";
        public const string ERR_NO_RESTORE_ENGINE = "ERR_NO_RESTORE_ENGINE";


        public const string PROCESS_MAILACCOUNT_IN_ZALNOTOR = "PROCESS_MAILACCOUNT_IN_ZALNOTOR";
        public const string PROCESS_MAILDOMAIN_IN_ZALNOTOR = "PROCESS_MAILDOMAIN_IN_ZALNOTOR";
        public const string MAIL_ALIAS_RENAMED = "MAIL_ALIAS_RENAMED";
        public const string MAIL_REDIRECT_RENAMED = "MAIL_REDIRECT_RENAMED";
        public const string UNKNOWN_PASSWORD_ACCOUNT = "UNKNOWN_PASSWORD_ACCOUNT";
        public const string CREATE_NEW_DOMAIN = "CREATE_NEW_DOMAIN";
        public const string CREATE_NEW_ACCOUNT = "CREATE_NEW_ACCOUNT";
        public const string PROCESS_MAILACCOUNT_CONTENT = "PROCESS_MAILACCOUNT_CONTENT";
        public const string CREATE_NEW_CLIENT = "CREATE_NEW_CLIENT";
        public const string ROLLBACK_DOMAIN = "ROLLBACK_DOMAIN";
        public const string CREATE_NEW_MAILLIST = "CREATE_NEW_MAILLIST";
        public const string CHANGE_PASSWORD_ACCOUNT = "CHANGE_PASSWORD_ACCOUNT";
        public const string ERR_PASSWORD_UNAVAILABLE = "ERR_PASSWORD_UNAVAILABLE";

        public const string SERVICE_STOPPED = "SERVICE_STOPPED";
        public const string SERVICE_CHANGED = "SERVICE_CHANGED";


        /// <summary>
        /// Module name passed along with the locale directory when the shared translator is
        /// created.
        /// </summary>
        private const string _moduleName = "MailMigrator";
        /// <summary>
        /// Set once by the static constructor and shared by every call to GetString and Format.
        /// </summary>
        private static NewTranslator m_translator;
        /// <summary>
        /// Runs once, before the first static member is accessed; if NewTranslator's constructor
        /// throws, the type fails to initialize and every later use of Translator throws a
        /// TypeInitializationException.
        /// </summary>
        static Translator()
        {
            string moduleName = _moduleName;
            // Read only here, so a change to the configured locale directory after the first use
            // is not picked up.
            string translatorsDir = MailMigratorConfig.MailMigratorLocaleDirectory;
            m_translator = new NewTranslator(translatorsDir, moduleName);
        }
        public static String GetString(String key)
        {
            // Starts as the key, so the key comes back unchanged when the lookup throws; for
            // example, GetString("ERR_USER_BREAK") yields "ERR_USER_BREAK" if the translator
            // fails.
            String res = key;
            try
            {
                // Any exception from this lookup is swallowed by the empty catch below, so the
                // caller never sees a lookup failure.
                res = m_translator.GetString(key);
            }
            catch
            {
            }
            return res;
        }
        /// <summary>
        /// Unlike GetString, there is no fallback here: an exception from the translator's Format
        /// reaches the caller.
        /// </summary>
        public static String Format(String key, params Object[] objects)
        {
            return m_translator.Format(key, objects);
        }
    }
}
