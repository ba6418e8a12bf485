/*
 * Backs up and restores a mail server's accounts, aliases, distribution lists and stored messages
 * by driving its COM automation object, created from a ProgID that a subclass supplies. Every call
 * on that object is late-bound through InvokeMember, and the mailApp property re-creates the
 * object when a Version probe fails. Message backup also reads IMAP folders and flags straight
 * from the server's database, over a connection opened lazily from INI settings beside the data
 * directory. Restore writes .eml files under the cached data path and inserts rows through the
 * object's own ExecuteSQL. CloseObjects restarts the service after any restore and then disposes
 * the database connection.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;


using MailMsgMigrMng;

using Legacy.Kernel;

using MySql.Data.MySqlClient;

namespace hMailmailsrvprovider
{
    /// <summary>
    /// Subclasses supply the ProgID, the quota conversion and the service restart. Everything else
    /// reaches the server object only through reflection on its runtime type, so no compile-time
    /// interface for it is used.
    /// </summary>
    public abstract class hMailsrvprovider : MailSrvProvider
    {
        /// <summary>
        /// The COM automation instance. It is null when the ProgID does not resolve or when
        /// CreateInstance fails. It stays set if creation succeeded but the later database check
        /// threw.
        /// </summary>
        private object m_hmailApp;
        /// <summary>
        /// Direct database connection used only to read IMAP folders and flags. getDbConnection
        /// opens it lazily; doInit and CloseObjects dispose it and set it to null.
        /// </summary>
        private IDbConnection m_connection;

        /// <summary>
        /// Construction tries to create the COM object at once, so Installed is meaningful right
        /// away. A failure is only logged and never stops construction.
        /// </summary>
        public hMailsrvprovider(MailSrvProviderFlags MailSrvProviderFlags)
            : base(MailSrvProviderFlags)
        {
            reconnect();
        }

        /// <summary>
        /// Every read probes the object with checkMailObject. Any exception, including the
        /// NullReferenceException thrown when m_hmailApp is null, triggers a full doInit that
        /// replaces the instance and drops the db connection. Exceptions from that doInit reach the
        /// caller.
        /// </summary>
        protected object mailApp
        {
            get
            {
                try
                {
                    checkMailObject(m_hmailApp);
                }
                catch (Exception e)
                {
                    MailLogger.IgnoreError(e);
                    doInit();
                }
                return m_hmailApp;
            }
        }
        /// <summary>
        /// Reads Version only as a liveness probe. An override must throw when the object is
        /// unusable, or mailApp will keep handing out a dead instance.
        /// </summary>
        protected virtual void checkMailObject(object hmailApp)
        {
            hmailApp.GetType().InvokeMember("Version", BindingFlags.GetProperty, null, hmailApp, null);
        }
        /// <summary>
        /// Reports only whether an instance exists. It does not probe it, so a dead object still
        /// counts as installed until mailApp next re-creates it.
        /// </summary>
        public override bool Installed
        {
            get
            {
                return m_hmailApp != null;
            }
        }
        /// <summary>
        /// Clearing the field before doInit means that if CreateInstance throws, the provider is
        /// left with no instance rather than the previous one.
        /// </summary>
        protected void reconnect()
        {
            // при любом раскладе
            m_hmailApp = null;

            try
            {
                doInit();
            }
            catch (Exception e)
            {
                MailLogger.IgnoreError(e);
            }
        }

        /// <summary>
        /// Any settings change rebuilds the COM object and discards the database connection, so
        /// both pick up the new configuration.
        /// </summary>
        protected override void doSettingsChanged()
        {
            reconnect();
        }

        /// <summary>
        /// Converts the account's MaxSize value into the value stored in CMailAccount.MailQuota.
        /// The conversion rule is left to the subclass.
        /// </summary>
        protected abstract int getMailQuota(int quota);

        public override string Version
        {
            get
            {
                // Goes through mailApp, so reading the version may itself re-create the COM
                // object.
                return (string)mailApp.GetType().InvokeMember("Version", BindingFlags.GetProperty, null, mailApp, null);
            }
        }
        public override string DisplayName
        {
            get
            {
                // For example, IdString "Srv" and Version "5.6" give "Srv v.5.6". checkDb also
                // uses this text in its error message.
                return String.Format("{0} v.{1}", IdString, Version);
            }
        }
        public override int Priotity
        {
            get
            {
                return 30;
            }
        }
        /// <summary>
        /// Collections are exposed through a Count property. The cast assumes the value comes back
        /// boxed as Int32. Callers index items from 0 to Count-1.
        /// </summary>
        protected int getCount(object Object)
        {
            return (int)Object.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, Object, null);
        }

        protected object getItem(object Object, int Index)
        {
            // Item is read as an indexed property, with the zero-based index as its only argument.
            return Object.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, Object, new object[] { Index });
        }

        /// <summary>
        /// Disposes the old database connection before a new COM instance replaces it, so a
        /// connection built from the old instance's settings is not reused. Dispose errors are
        /// ignored.
        /// </summary>
        protected void doInit()
        {
            if (m_connection != null)
            {
                // close if opened
                try { m_connection.Dispose(); }
                catch (Exception e) { MailLogger.IgnoreError(e); }
            }
            m_connection = null;

            // GetTypeFromProgID returns null for an unregistered ProgID, and init then leaves the
            // provider without an instance instead of throwing.
            init(Type.GetTypeFromProgID(getClassName()));
        }

        protected abstract String getClassName();

        /// <summary>
        /// The order is create, then the subclass hook, then checkDb. If checkDb throws
        /// MailSrvProviderConnectException, the new instance stays assigned. Inside checkDb,
        /// mailApp's probe runs against that already-assigned object, so it does not start another
        /// doInit.
        /// </summary>
        private void init(Type type)
        {
            if (type != null)
            {
                m_hmailApp = Activator.CreateInstance(type);

                doAfterSuccessInit();

                checkDb();
            }
            else
            {
                m_hmailApp = null;
            }
        }

        /// <summary>
        /// Runs after the instance is created and before its database is checked. The default does
        /// nothing.
        /// </summary>
        protected virtual void doAfterSuccessInit()
        {
        }

        /// <summary>
        /// Turns any doCheckDb failure into a logged MailSrvProviderConnectException. It runs after
        /// every init and at the start of every account lookup in getMailAccount.
        /// </summary>
        protected void checkDb()
        {
            try
            {
                doCheckDb();
            }
            catch (Exception e)
            {
                String msg = String.Format("Cannot get hmail database for '{0}'. Is hMailServer database running?", DisplayName);
                MailLogger.Error(msg, e.Message);
                throw new MailSrvProviderConnectException(msg, e);
            }
        }

        virtual protected void doCheckDb()
        {
            object Database = mailApp.GetType().InvokeMember("Database", BindingFlags.GetProperty, null, mailApp, null);

            int CurrentVersion = (int)Database.GetType().InvokeMember("CurrentVersion", BindingFlags.GetProperty, null, Database, null);
            // A CurrentVersion of 0 is treated as an unusable database, so init and getMailAccount
            // fail with a connect exception.
            if (CurrentVersion == 0)
            {
                throw new InvalidOperationException("Unknown db version");
            }
        }
        /// <summary>
        /// For each domain this backs up accounts, then aliases, then distribution lists. The order
        /// matters because the alias step looks up alias targets with AccountMng.Find. Only
        /// accounts already added by that point can receive an alias; any other target becomes a
        /// group. A failure inside one domain is logged, and the loop continues with the next
        /// domain.
        /// </summary>
        protected void doDefaultBackupAccounts(CAccountMng AccountMng)
        {
            // folders
            Object Domains = mailApp.GetType().InvokeMember("Domains", BindingFlags.GetProperty, null, mailApp, null);
            // The count is read once, so domains added during the backup are not visited.
            int count = getCount(Domains);
            for (Int32 i = 0; i < count; i++)
            {
                try
                {
                    // Get Single Domain
                    Object Domain = getItem(Domains, i);

                    // This name becomes the domain argument for every account, group and list
                    // added from this domain.
                    String DomainName = (String)Domain.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, Domain, null);
                    MailLogger.Debug("Backup domain:" + DomainName);

                    doDefaultBackupAccounts(DomainName, Domain, AccountMng);
                    doDefaultBackupAlias(DomainName, Domain, AccountMng);
                    doDefaultBackupMailLists(DomainName, Domain, AccountMng);
                }
                catch (Exception error) { MailLogger.HandleException(error, false, true); }
            }
        }

        /// <summary>
        /// Adds every account of one domain to AccountMng. A failure on one account is logged and
        /// the next account is still processed. Settings already applied to that account are kept.
        /// </summary>
        protected void doDefaultBackupAccounts(String domainname, Object domain, CAccountMng AccountMng)
        {
            MailLogger.Debug("Backup accounts");

            // Get Accounts
            Object Accounts = domain.GetType().InvokeMember("Accounts", BindingFlags.GetProperty, null, domain, null);
            int cnt = getCount(Accounts);
            for (Int32 j = 0; j < cnt; j++)
            {
                try
                {
                    // Get email
                    Object Account = getItem(Accounts, j);

                    String Email = (String)Account.GetType().InvokeMember("Address", BindingFlags.GetProperty, null, Account, null);
                    // Passwords are not read from the server object, so each account is added with
                    // an empty password.
                    String AccountPassword = String.Empty;

                    CMailAccount Mail = AccountMng.Add(Email, AccountPassword, domainname);
                    LogAccountFound(Mail);

                    Int32 MaxSize = (Int32)Account.GetType().InvokeMember("MaxSize", BindingFlags.GetProperty, null, Account, null);
                    Mail.MailQuota = getMailQuota(MaxSize);
                    // Set to false first, so forwarding stays off when the forward properties
                    // cannot be read.
                    Mail.ForwardEnabled = false;

                    try
                    {
                        // The forward address is added before the enabled state is read. If
                        // AddForward throws, ForwardEnabled stays false.
                        Mail.AddForward(Account.GetType().InvokeMember("ForwardAddress", BindingFlags.GetProperty, null, Account, null) as string);
                        Mail.ForwardEnabled = (bool)Account.GetType().InvokeMember("ForwardEnabled", BindingFlags.GetProperty, null, Account, null);
                    }
                    catch (Exception e)
                    {
                        // A COMException whose message starts with "Unknown name" comes from late
                        // binding to a property the object does not expose, and is skipped
                        // silently. Any other error is logged, and the account keeps everything
                        // set so far.
                        if ((!(e is COMException)) || (!e.Message.StartsWith("Unknown name")))
                        {
                            MailLogger.Error("hMailServer::doDefaultBackupAccounts ForwardAddress", e);
                        }
                    }

                    // These casts expect a boxed Boolean and strings. If any read throws, the
                    // outer catch logs it, and the account stays added without its responder
                    // settings.
                    Mail.Responder.Enable = (Boolean)Account.GetType().InvokeMember("VacationMessageIsOn", BindingFlags.GetProperty, null, Account, null);
                    Mail.Responder.Subject = Account.GetType().InvokeMember("VacationSubject", BindingFlags.GetProperty, null, Account, null) as string;
                    Mail.Responder.TextBody = Account.GetType().InvokeMember("VacationMessage", BindingFlags.GetProperty, null, Account, null) as String;
                }
                catch (Exception error) { MailLogger.HandleException(error, false, true); }
            }
        }

        /// <summary>
        /// An alias whose target is already a known account becomes an extra address of that
        /// account. Any other alias becomes a group account that forwards to the target address.
        /// </summary>
        protected void doDefaultBackupAlias(String domainname, Object domain, CAccountMng AccountMng)
        {
            MailLogger.Debug("Backup aliases");
            //Aliases
            Object Aliases = domain.GetType().InvokeMember("Aliases", BindingFlags.GetProperty, null, domain, null);
            int cnt = getCount(Aliases);


            for (Int32 k = 0; k < cnt; k++)
            {
                try
                {
                    // Get Single Account
                    Object Alias = getItem(Aliases, k);

                    String AliasName = (String)Alias.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, Alias, null);
                    String AliasValue = (String)Alias.GetType().InvokeMember("Value", BindingFlags.GetProperty, null, Alias, null);

                    // This temporary account exists only to obtain the UserName and DomainName of
                    // AliasValue for the Find call below.
                    CMailAccount Account = new CMailAccount(AliasValue, String.Empty, null);
                    // Find returns null for targets that are not in AccountMng yet. That includes
                    // accounts in domains processed later in the loop, which therefore end up as
                    // groups.
                    Account = AccountMng.Find(Account.UserName, Account.DomainName);
                    if (Account != null)
                    {
                        Account.AddMailAlias(AliasName);
                    }
                    else
                    {
                        // The group is named after the alias in the current domain, and its only
                        // forward is the original target address.
                        Account = AccountMng.Add(AliasName, String.Empty, domainname);
                        Account.IsGroup = true;
                        Account.ForwardEnabled = true;
                        Account.AddForward(AliasValue);
                        LogMailGroupFound(Account);
                    }
                }
                catch (Exception error) { MailLogger.HandleException(error, false, true); }
            }
        }

        /// <summary>
        /// Unlike the account and alias loops, this loop has no per-item catch. One failing list
        /// stops the remaining lists of the domain, and the caller's per-domain catch handles the
        /// exception.
        /// </summary>
        protected void doDefaultBackupMailLists(String domainname, Object domain, CAccountMng AccountMng)
        {
            MailLogger.Debug("Backup mail list");
            //Аккаунт рассылки
            Object DistributionLists = domain.GetType().InvokeMember("DistributionLists", BindingFlags.GetProperty, null, domain, null);
            int cnt = getCount(DistributionLists);
            for (Int32 i = 0; i < cnt; i++)
            {
                Object DistributionList = getItem(DistributionLists, i);

                String ListAddress = (String)DistributionList.GetType().InvokeMember("Address", BindingFlags.GetProperty, null, DistributionList, null);
                CMailAccount List = AccountMng.Add(ListAddress, String.Empty, domainname);
                // Lists are added with their admin mail cleared.
                List.SetMailListAdminMail(null);
                List.MailListEnabled = (Boolean)DistributionList.GetType().InvokeMember("Active", BindingFlags.GetProperty, null, DistributionList, null);
                LogMailListFound(List);

                Object Recipients = DistributionList.GetType().InvokeMember("Recipients", BindingFlags.GetProperty, null, DistributionList, null);
                if (Recipients != null)
                {
                    // Count is re-read on every pass. Null recipients and recipients whose address
                    // is not a string are skipped.
                    for (Int32 j = 0; j < getCount(Recipients); j++)
                    {
                        Object Recipient = getItem(Recipients, j);
                        if (Recipient != null)
                        {
                            String RecipientAddress = Recipient.GetType().InvokeMember("RecipientAddress", BindingFlags.GetProperty, null, Recipient, null) as String;
                            if (RecipientAddress != null)
                            {
                                List.AddMailListAddress(RecipientAddress);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the collection to reload itself. Failures are ignored, so a collection without
        /// Refresh is still searched with whatever data it holds.
        /// </summary>
        private void refreshObject(Object Object)
        {
            try { Object.GetType().InvokeMember("Refresh", BindingFlags.InvokeMethod, null, Object, null); }
            catch (Exception e) { MailLogger.IgnoreError(e); }
        }

        /// <summary>
        /// Calls checkDb first, so a broken database surfaces as a connect exception rather than as
        /// "not found". Every domain is searched, not only the account's own. In each domain the
        /// fast ItemByAddress lookup runs first, then a linear scan of the accounts. The method
        /// returns null only when no domain matches.
        /// </summary>
        protected object getMailAccount(CMailAccount MailAccount)
        {
            checkDb();
            object Domains = mailApp.GetType().InvokeMember("Domains", BindingFlags.GetProperty, null, mailApp, null);
            refreshObject(Domains);

            // domains
            
            for (Int32 i = 0; i < getCount(Domains); i++)
            {
                // Get Single Domain
                Object Domain = getItem(Domains, i);            

                Object Accounts = Domain.GetType().InvokeMember("Accounts", BindingFlags.GetProperty, null, Domain, null);
                refreshObject(Accounts);

                object Account = null;
                //ItemByAddress throws "Object reference not set to an instance of an object" exception
                try
                {
                    // Any exception from ItemByAddress, like a null result, falls through to the
                    // manual scan below.
                    Account = Accounts.GetType().InvokeMember("ItemByAddress", BindingFlags.GetProperty, null, Accounts, new object[] { MailAccount.UserNameWithDomain });
                    if (Account != null)
                    {
                        return Account;
                    }
                }
                catch (Exception error)
                {
                    MailLogger.IgnoreError(error);
                }
                MailLogger.Debug("ItemByAddress returns null. Try manuall search.");
                try
                {
                    for (Int32 j = 0; j < getCount(Accounts); j++)
                    {
                        Account = Accounts.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, Accounts, new object[] { j });
                        if (Account != null)
                        {
                            String email = Account.GetType().InvokeMember("Address", BindingFlags.GetProperty, null, Account, null) as String;
                            if ((email != null) && (email.Trim().ToLower() == MailAccount.UserNameWithDomain.ToLower()))
                            {
                                return Account;
                            }
                        }
                    }
                }
                catch (Exception error)
                {
                    MailLogger.IgnoreError(error);
                }
            
            }

            return null;
        }

        protected String getDataPath(CMailAccount MailAccount)
        {
            return Path.Combine(Path.Combine(getDataPath(), MailAccount.DomainName), MailAccount.UserNameWithoutDomain);
        }

        /// <summary>
        /// Holds the root data path once it has been found and confirmed to exist. A failed lookup
        /// is not cached, so the next call tries again.
        /// </summary>
        private String m_datapath = null;

        protected String getDataPath()
        {
            if (m_datapath != null)
            {
                return m_datapath;
            }

            try
            {
                String fnd = doGetDataPath();
                if (!Directory.Exists(fnd))
                {
                    throw new DirectoryNotFoundException(fnd);
                }
                m_datapath = fnd;
            }
            catch (Exception e)
            {
                // Every failure, including a directory that does not exist, is reported as a
                // single server exception that carries the cause.
                throw new MailSrvProviderServerException("Can not determine hmail data path!", e);
            }

            return m_datapath;
        }

        /// <summary>
        /// Maps the ProgID to its CLSID using the default value of HKCR\&lt;ProgID&gt;\CLSID. It
        /// then reads the server binary's path from the default value of LocalServer32, or of
        /// InprocServer32 if LocalServer32 is missing. The data folder is taken to be a "Data"
        /// sibling of the directory that holds the binary.
        /// </summary>
        protected virtual String doGetDataPath()
        {
            String clsid = null;
            /*
             * default KEY: HKCR\hMailServer.Application\CLSID
             * default VALUE: {79378504-CA4D-4B65-BA0A-0E70E7E44F78}
             */
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(getClassName()))
            {
                if (key != null)
                {
                    MailLogger.Debug("Open key:" + key.Name);
                    using (RegistryKey subKey = key.OpenSubKey("CLSID"))
                    {
                        if (subKey != null)
                        {
                            MailLogger.Debug("Open key:" + subKey.Name);
                            clsid = subKey.GetValue(null) as String;
                        }
                    }
                }
            }

            String path = null;
            if (clsid != null)
            {
                /*
                 * default KEY: HKCR\CLSID\{79378504-CA4D-4B65-BA0A-0E70E7E44F78}\LocalServer32
                 * default VALUE: C:\Program Files\hMailServer\bin\hMailServer.exe
                 */
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("CLSID\\" + clsid))
                {
                    if (key != null)
                    {
                        MailLogger.Debug("Open key:" + key.Name);
                        using (RegistryKey subKey = key.OpenSubKey("LocalServer32"))
                        {
                            if (subKey != null)
                            {
                                MailLogger.Debug("Open key:" + subKey.Name);
                                path = subKey.GetValue(null) as String;
                            }
                        }
                        if (path == null)
                        {
                            using (RegistryKey subKey = key.OpenSubKey("InprocServer32"))
                            {
                                if (subKey != null)
                                {
                                    MailLogger.Debug("Open key:" + subKey.Name);
                                    path = subKey.GetValue(null) as String;
                                }
                            }
                        }
                    }
                }
            }

            if (path == null)
            {
                // The thrown exception only signals that no path was found; getDataPath wraps it.
                throw new ArgumentNullException("getDataPath");
            }

            MailLogger.Debug("Bin path:" + path);
            // Registry server paths may be quoted. For example, "C:\M\Bin\srv.exe" in quotes
            // becomes C:\M\Bin\srv.exe, then C:\M\Bin, then C:\M, and finally C:\M\Data.
            path = path.Replace("\"", String.Empty);
            path = Path.GetDirectoryName(path);
            path = Path.GetDirectoryName(path);
            path = Path.Combine(path, "Data");

            return path;
        }

        protected override void DoBackupAccounts(CAccountMng AccountMng)
        {
            // if we want to add some {or redefine} default behaviour.
            doDefaultBackupAccounts(AccountMng);
        }

        //from 1.0.2968
        private IDbConnection getDbConnection()
        {
            // Returns the cached connection, or opens one from the INI file in the Bin folder
            // beside the data directory. For example, data path C:\M\Data gives
            // C:\M\Bin\hMailServer.INI. Missing keys read as empty strings.
            if (m_connection == null)
            {
                try
                {
                    String inipath = getDataPath();
                    inipath = Path.Combine(Path.GetDirectoryName(inipath), "Bin\\hMailServer.INI");
                                    
                    // connect to db
                    String type = IniFile.GetStringFromIniFile("Database", "type", String.Empty, inipath);
                    String username = IniFile.GetStringFromIniFile("Database", "username", String.Empty, inipath);
                    String password = IniFile.GetStringFromIniFile("Database", "password", String.Empty, inipath);
                    String encryptpasw = IniFile.GetStringFromIniFile("Database", "passwordencryption", String.Empty, inipath);
                    String server = IniFile.GetStringFromIniFile("Database", "server", String.Empty, inipath);
                    String port = IniFile.GetStringFromIniFile("Database", "port", String.Empty, inipath);
                    String database = IniFile.GetStringFromIniFile("Database", "database", String.Empty, inipath);

                    // When passwordencryption is "1", the stored password is passed through the
                    // COM object's Utilities.BlowfishDecrypt before it is used.
                    if (encryptpasw == "1")
                    {
                        // decrypt the password
                        // not use .net version cuz crypt function not in il assembler
                        object Utilities = mailApp.GetType().InvokeMember("Utilities", BindingFlags.GetProperty, null, mailApp, null);
                        object[] args = new object[2] { password, String.Empty };
                        ParameterModifier mod = new ParameterModifier(2);
                        mod[0] = false;
                        mod[1] = true;
                        password = (string)Utilities.GetType().InvokeMember("BlowfishDecrypt", BindingFlags.InvokeMethod, null, Utilities, new object[] { password });
                    }

                    // connect to db
                    // MySql + sql server
                    if (string.Compare(type, "mssql", true) == 0)
                    {
                        // connect to mssql
                        SqlConnection cs = new SqlConnection();
                        // MS SQL Server does not support Boolean value "Yes"/"No" expected instead of "False"/"True";
                        cs.ConnectionString = "SERVER=" + server + ";database=" + database + ";UID=" + username + ";PWD=" + password+ ";Trusted_Connection=False";
                        // The logged connection string leaves out the password.
                        MailLogger.Debug("Connect to hmail mssql database", "SERVER=" + server + ";database=" + database + ";UID=" + username);
                        cs.Open();
                        m_connection = cs;
                    }
                    else if (String.Compare(type, "mysql", true) == 0)
                    {
                        // connect to mysql
                        MySqlConnection mc = new MySqlConnection();
                        mc.ConnectionString = String.Format("SERVER={0};PORT={1};UID={2};PASSWORD={3};Database={4}", server, port, username, password, database);
                        MailLogger.Debug("Connect to hmail mysql database", String.Format("SERVER={0};PORT={1};UID={2};Database={3}", server, port, username, database));

                        mc.Open();
                        m_connection = mc;
                    }
                }
                catch (Exception error)
                {
                    // On failure the connection is reset to null. Callers get null and skip IMAP
                    // data, and the next call tries to open it again.
                    MailLogger.HandleException(error, false, true);
                    m_connection = null;
                }
            }

            return m_connection;
        }


        /// <summary>
        /// Pairs a message's IMAP folder id, which is -1 when no folder column exists, with the
        /// flags read for that message.
        /// </summary>
        private class ImapStruct
        {
            public Int32 ImapFolderId;
            public CIMAP4MailMessageFlags ImapFlags;

            public ImapStruct(Int32 FolderId, CIMAP4MailMessageFlags Flags)
            {
                ImapFolderId = FolderId;
                ImapFlags = Flags;
            }
        }

        /// <summary>
        /// Fills imapFolders with folder id to full backslash-separated path, and imapFlags with
        /// message id to ImapStruct. A failed folder query is logged on its own and the flag query
        /// still runs. Any other failure is logged and leaves the tables partly filled.
        /// </summary>
        private void loadMessageFlags(Object Account, Hashtable imapFolders, Hashtable imapFlags)
        {
            //database queries to load IMAP flags
            try
            {
                // Convert.ToInt32 accepts the ID whatever numeric type the COM property returns it
                // as.
                Int32 hmailAccountId = Convert.ToInt32(Account.GetType().InvokeMember("ID", BindingFlags.GetProperty, null, Account, null));

                IDbConnection conn = getDbConnection();
                if (conn != null)
                {
                    IDbCommand cmd = conn.CreateCommand();

                    //IMAP folders

                    try
                    {
                        cmd.CommandText = "select * from hm_imapfolders where folderaccountid=" + hmailAccountId.ToString();
                        Hashtable parentId = new Hashtable();

                        using (IDataReader reader = cmd.ExecuteReader())
                        {
                            Int32 col_folderid = reader.GetOrdinal("folderid");
                            Int32 col_foldername = reader.GetOrdinal("foldername");
                            Int32 col_folderparentid = reader.GetOrdinal("folderparentid");

                            while (reader.Read())
                            {
                                Int32 folderId = reader.GetInt32(col_folderid);
                                String folderName = reader.GetString(col_foldername) ?? String.Empty;
                                Int32 folderParentId = reader.GetInt32(col_folderparentid);
                                // Hashtable.Add throws on a duplicate id. The surrounding catch
                                // then stops folder loading and leaves the tables partial.
                                imapFolders.Add(folderId, folderName);
                                parentId.Add(folderId, folderParentId);
                            }

                            // The clone keeps each folder's own leaf name, so each prefix added
                            // below is the parent's name and not its already-expanded path. For
                            // example, Inbox (id 1, parent 0), Work (id 2, parent 1) and Old (id
                            // 3, parent 2): folder 3 becomes Work\Old and then Inbox\Work\Old,
                            // stopping because 0 is not a folder.
                            Hashtable folderNames = (Hashtable)imapFolders.Clone();
                            foreach (Int32 folderSingle in parentId.Keys)
                            {
                                Int32 ParentFolderId = (Int32)parentId[folderSingle];
                                // The walk stops at a folder that is its own parent or at a parent
                                // id that has no folder row.
                                while (ParentFolderId != folderSingle && imapFolders.ContainsKey(ParentFolderId))
                                {
                                    // A folder with an empty name takes the parent's name without
                                    // a separator.
                                    if (imapFolders[folderSingle].ToString() == String.Empty)
                                    {
                                        imapFolders[folderSingle] = folderNames[ParentFolderId].ToString();
                                    }
                                    else
                                    {
                                        imapFolders[folderSingle] = folderNames[ParentFolderId].ToString() + (char)'\\' + imapFolders[folderSingle].ToString();
                                    }
                                    if (!parentId.ContainsKey(ParentFolderId)) break;
                                    ParentFolderId = (Int32)parentId[ParentFolderId];
                                }
                            }
                        }

                    }
                    catch (Exception error) { MailLogger.HandleException(error, false, true); }

                    //IMAP flags
                    cmd.CommandText = "select * from hm_messages where messageaccountid=" + hmailAccountId.ToString();
                    // This reuses the same command object. It is not inside the folder try block,
                    // so a failure here goes to the outer catch.
                    using (IDataReader messages = cmd.ExecuteReader())
                    {
                        // Only messageid is required. The other columns are found by
                        // case-insensitive name; a missing one keeps its ordinal at -1, and that
                        // flag is never set.
                        Int32 col_messageid = messages.GetOrdinal("messageid");
                        Int32 ord_messagefolderid = -1;
                        Int32 ord_messageflagseen = -1;
                        Int32 ord_messageflaganswered = -1;
                        Int32 ord_messageflagflagged = -1;
                        Int32 ord_messageflagdraft = -1;

                        for (Int32 i = 0; i < messages.FieldCount; i++)
                        {
                            String fieldName = messages.GetName(i);
                            if (String.Compare(fieldName, "messagefolderid", true) == 0)
                            {
                                ord_messagefolderid = i;
                            }
                            else if (String.Compare(fieldName, "messageflagseen", true) == 0)
                            {
                                ord_messageflagseen = i;
                            }
                            else if (String.Compare(fieldName, "messageflaganswered", true) == 0)
                            {
                                ord_messageflaganswered = i;
                            }
                            else if (String.Compare(fieldName, "messageflagflagged", true) == 0)
                            {
                                ord_messageflagflagged = i;
                            }
                            else if (String.Compare(fieldName, "messageflagdraft", true) == 0)
                            {
                                ord_messageflagdraft = i;
                            }
                        }

                        while (messages.Read())
                        {
                            // Each present flag column with a value above 0 ORs in one flag. For
                            // example, seen=1, answered=1 and the others 0 give Seen|Answered. The
                            // columns are read as 16-bit integers.
                            CIMAP4MailMessageFlags msgflags = (CIMAP4MailMessageFlags)0;
                            Int32 imapFolderId = -1;
                            if (ord_messagefolderid >= 0)
                            {
                                imapFolderId = messages.GetInt32(ord_messagefolderid);
                            }
                            if ((ord_messageflagseen >= 0) && (messages.GetInt16(ord_messageflagseen) > 0))
                            {
                                msgflags |= CIMAP4MailMessageFlags.Seen;
                            }
                            if ((ord_messageflagflagged >= 0) && (messages.GetInt16(ord_messageflagflagged) > 0))
                            {
                                msgflags |= CIMAP4MailMessageFlags.Flagged;
                            }
                            if ((ord_messageflaganswered >= 0) && (messages.GetInt16(ord_messageflaganswered) > 0))
                            {
                                msgflags |= CIMAP4MailMessageFlags.Answered;
                            }
                            if ((ord_messageflagdraft >= 0) && (messages.GetInt16(ord_messageflagdraft) > 0))
                            {
                                msgflags |= CIMAP4MailMessageFlags.Draft;
                            }
                            // Keys are database message ids, the same values DoBackupMessages
                            // reads from each message's ID.
                            imapFlags.Add(messages.GetInt32(col_messageid), new ImapStruct(imapFolderId, msgflags));
                        }
                    }

                }
            }
            catch (Exception error)
            {
                MailLogger.HandleException(error, false, true);
            }
        }

        /// <summary>
        /// Finds the account through COM and loads its IMAP data. Each message file is then
        /// streamed into a message object whose UID is the database id, and that object goes to the
        /// Dumper. Failed messages are counted, not rethrown, so the rest are still dumped. Any
        /// failure makes the whole account throw at the end.
        /// </summary>
        protected override void DoBackupMessages(CMailAccount MailAccount, CDumper Dumper)
        {
            object Account = getMailAccount(MailAccount);
            if (Account != null)
            {
                //from 1.0.2968 - IMAP flags and folders
                Hashtable imapFolders = new Hashtable();
                Hashtable imapFlags = new Hashtable();
                loadMessageFlags(Account, imapFolders, imapFlags);

                object Messages = Account.GetType().InvokeMember("Messages", BindingFlags.GetProperty, null, Account, null);
                Int32 MessagesCount = getCount(Messages);

                LogMessageCount(MessagesCount, MailAccount);

                int MessageIndex = 0;

                int MessageFailedToReadCount = 0;
                for (int i = 0; i < MessagesCount; i++)
                {
                    // One-based counter, equal to i + 1, used only in the log calls.
                    MessageIndex++;

                    CheckBreak();

                    try
                    {
                        // must be a file
                        object Message = getItem(Messages, i);
                        String FileName = (String)Message.GetType().InvokeMember("Filename", BindingFlags.GetProperty, null, Message, null);

                        // This ID is both the key into imapFlags and the text of the message UID.
                        int dbId = (int)Message.GetType().InvokeMember("ID", BindingFlags.GetProperty, null, Message, null);

                        // A missing or locked file throws here and counts as a failed message.
                        using (FileStream file = new FileStream(FileName, FileMode.Open, FileAccess.Read))
                        {
                            // create uid for message (using hmail id and quota id)
                            CRfc822MailMessage MailMessage;
                            //from 1.0.2968 - IMAP support
                            if (imapFlags.ContainsKey(dbId))
                            {
                                // A message becomes an IMAP message only when the database
                                // returned flags for its id. Otherwise it is a plain RFC 822
                                // message without flags or folder.
                                MailMessage = new CIMAP4MailMessage(dbId.ToString());
                                ImapStruct imapStuff = (imapFlags[dbId] as ImapStruct);
                                if (imapStuff != null)
                                {
                                    (MailMessage as CIMAP4MailMessage).MailMessageFlags = imapStuff.ImapFlags;
                                    // The folder name is set only when the folder id resolved to a
                                    // path. A message whose folder could not be loaded keeps no
                                    // folder name.
                                    if (imapFolders.ContainsKey(imapStuff.ImapFolderId))
                                    {
                                        (MailMessage as CIMAP4MailMessage).SetFolderName(imapFolders[imapStuff.ImapFolderId].ToString());
                                    }
                                }
                            }
                            else
                            {
                                MailMessage = new CRfc822MailMessage(dbId.ToString());
                            }

                            // The stream is rewound before loading.
                            file.Position = 0;
                            MailMessage.LoadBodyFromStream(file);
                            Dumper.DumpMessage(MailMessage);
                            LogMessageReaded(MessageIndex, MailAccount);
                        }
                    }
                    catch (Exception e)
                    {
                        LogReadMessageFailed(MessageIndex, MailAccount);
                        MailLogger.Error("hMailsrvprovideR::DoBackupMessages", e.Message);
                        MessageFailedToReadCount++;
                    }
                }

                // Raised only after every message has been attempted.
                if (MessageFailedToReadCount > 0)
                {
                    throw new MailSrvProviderException(Translator.Format("ERR_ACOUNT_HAS_ERROR", MailAccount));
                }
            }
            else
            {
                // The account could not be found in any domain.
                throw new MailSrvProviderAccounException(String.Format("account {0} not found",
                                                                        MailAccount.DisplayName));
            }

        }

        private String generateUniqueGuid()
        {
            return System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal. For example,
        /// O'Neil becomes O''Neil. Null passes through unchanged.
        /// </summary>
        private static String escapeSqlValue(String value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Skips a message that is already present. It first looks it up by the database id stored
        /// in the UID and compares contents, then looks for a file whose name matches the UID.
        /// Otherwise it writes a new .eml file into the account folder and inserts a row through
        /// the COM object's ExecuteSQL. It then sets m_wasRestore so that CloseObjects restarts the
        /// service.
        /// </summary>
        protected override void DoRestoreMessage(CMailAccount MailAccount, CMailMessage MailMessage)
        {
            object Account = getMailAccount(MailAccount);

            if (Account != null)
            {
                object Messages = Account.GetType().InvokeMember("Messages", BindingFlags.GetProperty, null, Account, null);
                bool MessageFounded = false;
                // Duplicate checks need a UID. A message without one is always added.
                if (MailMessage.HasUID)
                {
                    // search by dbid (direct search)
                    uint dbid = MailMessage.GetUIntFromUID();
                    object Message = null;

                    try
                    {
                        // COMException and TargetInvocationException from ItemByDBID are treated
                        // as "not found" without logging; any other exception is logged. Either
                        // way the file-name search still runs.
                        Message = Messages.GetType().InvokeMember("ItemByDBID", BindingFlags.GetProperty, null, Messages,
                                                                   new object[] { dbid });
                    }
                    catch (Exception e)
                    {
                        // problems with ItemByDBID
                        if ((!(e is COMException)) && (!(e is TargetInvocationException)))
                        {
                            MailLogger.HandleException(e, false, true);
                        }
                    }

                    if (Message != null)
                    {
                        String fileName = Message.GetType().InvokeMember("Filename", System.Reflection.BindingFlags.GetProperty, null, Message, null) as String;
                        // Contents are compared only when the stored file exists on disk.
                        if ((fileName != null) && ((fileName != String.Empty) && (File.Exists(fileName))))
                        {
                            MessageFounded = MailMessage.CompareMessages(fileName);
                        }
                    }

                    if (!MessageFounded)
                    {
                        try
                        {
                            int cnt = getCount(Messages);
                            // Both sides are upper-cased and the extension is dropped. For
                            // example, a file ...\abc.eml matches UID "ABC".
                            String uid = MailMessage.GetValidFileNameUID().ToUpper();
                            // search by filename
                            for (int i = 0; (i < cnt) && (!MessageFounded); i++)
                            {
                                Message = getItem(Messages, i);
                                String fileName = Message.GetType().InvokeMember("FileName", BindingFlags.GetProperty, null, Message, null) as String;
                                MessageFounded = (fileName != null) && (fileName != String.Empty) && (Path.GetFileNameWithoutExtension(fileName).ToUpper() == uid);
                            }
                        }
                        catch (Exception e)
                        {
                            MailLogger.HandleException(e, false, true);
                        }
                    }
                }

                if (MessageFounded)
                {
                    CMailMessage.LogDuplicateMessage(MailAccount, MailMessage);
                    return;
                }

                // add message
                CRfc822Reader Reader = new CRfc822Reader();
                Reader.MailMessage = MailMessage;
                // debug message    
                String MailFrom = Reader.From;
                // An empty or missing sender falls back to the account's own address.
                if ((MailFrom == null) || (MailFrom == String.Empty))
                {
                    // all receipients and sender must must be equal 
                    MailFrom = MailAccount.UserNameWithDomain;
                }
                MailFrom = MailFrom.Replace("'", "\"");

                // get account folder
                String DataPath = getDataPath(MailAccount);
                // CreateDirectory does nothing when the folder already exists.
                System.IO.Directory.CreateDirectory(DataPath);

                // create file name
                String FileName = MailMessage.GetValidFileNameUID();
                if ((FileName == null) || (FileName == String.Empty))
                {
                    FileName = generateUniqueGuid();
                }
                FileName = Path.Combine(DataPath, FileName) + ".eml";
                // A fresh GUID name is drawn until no file by that name exists. CreateNew below
                // still throws if a file appears in between.
                while (System.IO.File.Exists(FileName))
                {
                    FileName = generateUniqueGuid();
                    FileName = Path.Combine(DataPath, FileName) + ".eml";
                }

                // simple save moved here
                int mailsize = 0;
                // save message

                using (System.IO.FileStream fs = new System.IO.FileStream(FileName, System.IO.FileMode.CreateNew))
                {
                    // The stored size is the byte length of the RFC 822 data that is written.
                    byte[] data = MailMessage.AsRfc822;
                    fs.Write(data, 0, data.Length);
                    mailsize = data.Length;
                } // file closed here

                // create message
                // add message in database
                int AccountId = (int)Account.GetType().InvokeMember("ID", BindingFlags.GetProperty, null, Account, null);
                // Backslashes are doubled before quotes are escaped, so the path C:\M\a.eml
                // appears in the statement as C:\\M\\a.eml. Every value, including the numbers, is
                // written as a quoted literal.
                string sql = String.Format("insert into hm_messages( messageaccountid, messagetype, messagefilename, messagesize, messagefrom, messagerecipients ) values ('{0}','{1}','{2}','{3}','{4}','{5}')",
                    AccountId,
                    2,
                    escapeSqlValue(FileName.Replace("\\", "\\\\")),
                    mailsize,
                    escapeSqlValue(MailFrom.Replace("\\", "\\\\")),
                    escapeSqlValue(MailAccount.UserNameWithDomain.Replace("\\", "\\\\")));
                // execute
                object Database = mailApp.GetType().InvokeMember("Database", BindingFlags.GetProperty, null, mailApp, null);
                // The insert runs through the server object's own database access, not
                // m_connection, so restore does not need the INI credentials.
                Database.GetType().InvokeMember("ExecuteSQL", BindingFlags.InvokeMethod, null, Database, new object[] { sql });

                m_wasRestore = true;
            }
            else
            {
                throw new MailSrvProviderAccounException(String.Format("account {0} not found",
                                                                        MailAccount.DisplayName));
            }
        }

        /// <summary>
        /// Lookup failures other than "not found", such as the connect exception from checkDb,
        /// reach the caller.
        /// </summary>
        protected override bool DoCheckAccount(CMailAccount MailAccount)
        {
            return getMailAccount(MailAccount) != null;
        }

        /// <summary>
        /// The flag is cleared before the restart, so a failed restart is logged once and not
        /// retried on later calls. The connection field is nulled only after Dispose succeeds.
        /// </summary>
        public override void CloseObjects()
        {
            if (m_wasRestore)
            {
                m_wasRestore = false;
                try
                {
                    restartService();
                }
                catch (Exception e)
                {
                    MailLogger.HandleException(e, false, true);
                }
            }

            // close db connection
            if (m_connection != null)
            {
                // close if opened
                try { m_connection.Dispose(); m_connection = null; }
                catch (Exception e) { MailLogger.HandleException(e, false, true); }
            }
        }

        /// <summary>
        /// Called from CloseObjects after at least one message was restored.
        /// </summary>
        protected abstract void restartService();

        /// <summary>
        /// Set by DoRestoreMessage and cleared by CloseObjects.
        /// </summary>
        private bool m_wasRestore = false;

        /// <summary>
        /// Stops the service registered under the fixed name "hMailServer".
        /// </summary>
        protected override void doStopMailServer()
        {
            stopMailServerService("hMailServer");
        }
    }
}
