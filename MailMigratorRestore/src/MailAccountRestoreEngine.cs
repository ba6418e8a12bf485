/*
 * Base for restore engines, with one engine picked at run time from a plugin assembly. Each public
 * operation wraps a protected abstract Do method and sends any exception to Msc.HandleException.
 * The two query methods return null in that case, and the other three just return.
 * GetMailAccountRestoreEngine searches the configured directory for DLLs whose names encode the
 * default target version, creates a concrete subclass, and caches it in a static field. Shared
 * helpers clean account names, aliases, forwards and passwords before restore, and write admin log
 * entries through translated resource keys. GetEmptyIpMapFromDomainInfo builds an IP map with an
 * empty destination for each allowed domain.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using ForeignMigratorCore;
using MailMigratorCommon;
using System.Xml;
using MailMsgMigrMng;

namespace MailMigratorRestore
{
    public abstract class MailAccountRestoreEngine
    {
        protected MailAccountRestoreEngine()
        {
        }

        // Mail account restore engine factory

        const string MailAccountRestoreEngineFilePrefix = "MailAccountRestorer";
        /// <summary>
        /// Cached engine for the whole process. It is set only by GetMailAccountRestoreEngine and
        /// stays set once a plugin type is created.
        /// </summary>
        private static MailAccountRestoreEngine m_MailAccountRestoreEngine;
        // Mail account restore engine main methods

        public void RestoreMailAccounts(DumpDescription dumpDesc, CAccountMng AccountMng, IMailRestoreAccount MailRestoreAccount)
        {
            try
            {
                DoRestoreMailAccounts(dumpDesc, AccountMng, MailRestoreAccount);
            }
            catch (Exception e)
            {
                // Restore operations pass true for both HandleException flags. The query and clear
                // operations below pass false as the first flag.
                Msc.HandleException(e, true, true);
            }
        }

        protected abstract void DoRestoreMailAccounts(DumpDescription dumpDesc, CAccountMng AccountMng, IMailRestoreAccount MailRestoreAccount);

        public void RestoreMailMessages(CAccountMng AccountMng, IMailRestoreAccount MailRestoreAccount)
        {
            try
            {
                DoRestoreMailMessages(AccountMng, MailRestoreAccount);
            }
            catch (Exception e)
            {
                Msc.HandleException(e, true, true);
            }
        }

        protected abstract void DoRestoreMailMessages(CAccountMng AccountMng, IMailRestoreAccount MailRestoreAccount);

        public string GetMailAccountsFromZalnotor(string ClientAccount)
        {
            try
            {
                return DoGetMailAccountsFromZalnotor(ClientAccount);
            }
            catch (Exception e)
            {
                Msc.HandleException(e, false, true);
            }
            // Reached only when HandleException returns instead of throwing. Callers then get null
            // instead of a string.
            return null;
        }

        protected abstract string DoGetMailAccountsFromZalnotor(string ClientAccount);

        public string GetIpMapFromDomainInfo(DumpDescription dumpDesc, string DomainInfo)
        {
            try
            {
                return DoGetIpMapFromDomainInfo(dumpDesc, DomainInfo);
            }
            catch (Exception e)
            {
                Msc.HandleException(e, false, true);
            }
            return null;
        }

        protected abstract string DoGetIpMapFromDomainInfo(DumpDescription dumpDesc, string DomainInfo);

        public void ClearDomainsBeforeRestoreToZalnotor(DumpDescription dumpDesc, string[] domains)
        {
            try
            {
                DoClearDomainsBeforeRestoreToZalnotor(dumpDesc, domains);
            }
            catch (Exception e)
            {
                Msc.HandleException(e, false, true);
            }
        }

        protected abstract void DoClearDomainsBeforeRestoreToZalnotor(DumpDescription dumpDesc, string[] domains);

#pragma warning disable 612
        /// <summary>
        /// Produces a document of the form map/shared/ip, with one ip element per domain. Each ip
        /// holds a source element with the domain name and an empty destination element. For
        /// example, domains "a.com" and "b.com" that both pass the filter give two ip entries, each
        /// with a blank destination.
        /// </summary>
        public static string GetEmptyIpMapFromDomainInfo(DumpDescription dumpDesc, string DomainInfo)
        {
            MailLogger.Debug("MailAccountRestoreEngine::GetEmptyIpMapFromDomainInfo started.", DomainInfo);

            StringReader sr = new StringReader(DomainInfo);
            XmlTextReader reader = new XmlTextReader(sr);
            reader.XmlResolver = null;

            StringWriter sw = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(sw);
            writer.WriteStartDocument();

            writer.WriteStartElement("map");
            writer.WriteStartElement("shared");

            while (reader.Read())
            {
                // Read walks every node in the input, so a domain element at any nesting depth is
                // picked up.
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "domain")
                {
                    String domainName = reader.GetAttribute("name");
                    // Domains with a missing or empty name attribute are skipped, as are domains
                    // the migrator parameters exclude. Parameters are looked up again for each
                    // domain.
                    if (
                        (domainName != null)
                        &&
                        (domainName != String.Empty)
                        &&
                        (MailMigratorParameters.GetMailMigratorParameters(dumpDesc).CanProcessDomain(domainName))
                        )
                    {
                        writer.WriteStartElement("ip");
                        writer.WriteElementString("source", domainName);
                        writer.WriteStartElement("destination");
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        MailLogger.Debug(String.Format("Map Ip for domain '{0}'.", domainName));
                    }
                }
            }

            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.WriteEndDocument();

            writer.Flush();
            writer.Close();

            MailLogger.Debug("MailAccountRestoreEngine75::DoGetIpMapFromDomainInfo finished.", sw.ToString());

            // The writer is closed above, so the StringWriter already holds the whole document.
            return sw.ToString();
        }
#pragma warning restore 612

        public static MailAccountRestoreEngine GetMailAccountRestoreEngine()
        {
            if (m_MailAccountRestoreEngine == null)
            {
                Version v = MigratorConfig.DefaultZalnotorVersion;
                // The mask joins the prefix with major and minor version digits. For example,
                // version 7.5 gives "MailAccountRestorer75*.dll".
                String FileMask = String.Format("{0}{1}{2}*.dll", MailAccountRestoreEngineFilePrefix, v.Major, v.Minor);
                string[] files = Directory.GetFiles(MailMigratorConfig.PMMDirectory, FileMask);
                // Every matching file is loaded. The break below only leaves the loop over types,
                // so a later file with a concrete subclass replaces the engine taken from an
                // earlier one.
                foreach (string AFile in files)
                {
                    try
                    {
                        Assembly MailAccountRestoreEngineAssembly = MailMigratorMng.LoadAssembly(AFile);
                        foreach (System.Type type in MailAccountRestoreEngineAssembly.GetTypes())
                        {
                            if (!type.IsAbstract && type.IsSubclassOf(typeof(MailAccountRestoreEngine)))
                            {
                                m_MailAccountRestoreEngine = (MailAccountRestoreEngine)Activator.CreateInstance(type);
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A file that fails to load or reflect is logged and skipped, and the
                        // search goes on with the next file.
                        MailLogger.Debug("GetMailAccountRestoreEngine", e.Message);
                    }
                }
            }
            // The field stays null when nothing is found, so every later call searches the
            // directory again before throwing.
            if (m_MailAccountRestoreEngine == null)
            {
                throw new MigratorException(Translator.GetString("ERR_NO_RESTORE_ENGINE"));
            }
            return m_MailAccountRestoreEngine;
        }

        

        // Common functions

        protected string CheckMailAccountName(String AccountName)
        {
            // After CheckEmail, every character in MailAccountNameinvalidChars is removed and
            // outer whitespace is trimmed. For example, "john (sales)" becomes "johnsales".
            AccountName = CMailAccount.CheckEmail(AccountName);
            for (int i = 0; i < MailAccountNameinvalidChars.Length; i++)
            {
                AccountName = AccountName.Replace(new String(MailAccountNameinvalidChars[i], 1), String.Empty);
            }
            AccountName = AccountName.Trim();
            return AccountName;
        }

        protected string CheckMailAlias(CMailAccount MailAccount, string MailAlias)
        {
            string alias = MailAlias;
            // Only the part before the first '@' is kept. For example, "info@host" becomes "info",
            // which counts as a change and is logged.
            int pos = alias.IndexOf('@');
            if (pos >= 0)
            {
                alias = alias.Substring(0, pos);
            }
            alias = CheckMailAccountName(alias);
            if (alias != MailAlias)
            {
                LogMailAliasChanged(MailAccount, MailAlias, alias);
            }
            return alias;
        }

        protected string CheckMailForward(CMailAccount MailAccount, string MailForward)
        {
            // Unlike aliases, forwards keep their '@' and domain part, because only the character
            // cleanup is applied.
            string forward = CheckMailAccountName(MailForward);
            if (forward != MailForward)
            {
                LogMailForwardChanged(MailAccount, MailForward, forward);
            }
            return forward;
        }

        protected void CheckMailAccountPassword(CMailAccount MailAccount)
        {
            // An empty password gets a random 12-character replacement, which is logged so an
            // administrator can see it.
            if (MailAccount.UserPassword == String.Empty)
            {
                MailAccount.UserPassword = GenerateAccountPassword();
                LogUnknownPassword(MailAccount, MailAccount.UserPassword);
            }
            // Passwords longer than 14 characters are cut to their first 14, and the old value is
            // logged. This runs after generation, so generated passwords are never cut.
            if (MailAccount.UserPassword.Length > 14)
            {
                string OldPassword = MailAccount.UserPassword;
                MailAccount.UserPassword = MailAccount.UserPassword.Substring(0, 14);
                LogPasswordChanged(MailAccount, OldPassword);
            }
        }

        private static string GenerateAccountPassword()
        {
            const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            StringBuilder sb = new StringBuilder(12);
            byte[] buffer = new byte[1];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                while (sb.Length < 12)
                {
                    rng.GetBytes(buffer);
                    // The alphabet has 62 characters, and 248 is 62 times 4. Bytes 0 to 247
                    // therefore map to each character exactly four times, and higher bytes are
                    // discarded. This keeps the modulo from favouring the first characters.
                    if (buffer[0] < 248)
                    {
                        sb.Append(chars[buffer[0] % chars.Length]);
                    }
                }
            }
            return sb.ToString();
        }

        
        // Warning message functions

        protected void LogNewClient(String ClientName, String Password)
        {
            // Each log method formats a translated resource string with its arguments and writes
            // it at admin level.
            MailLogger.Admin(Translator.Format("CREATE_NEW_CLIENT", ClientName, Password));
        }

        protected void LogNewDomain(String DomainName)
        {
            MailLogger.Admin(Translator.Format("CREATE_NEW_DOMAIN", DomainName));
        }

        protected void LogNewAccount(CMailAccount MailAccount)
        {
            MailLogger.Admin(Translator.Format("CREATE_NEW_ACCOUNT", MailAccount.DisplayName, MailAccount.UserPassword));
        }

        protected void LogNewMailList(CMailAccount MailAccount)
        {
            MailLogger.Admin(Translator.Format("CREATE_NEW_MAILLIST", MailAccount.DisplayName));
        }

        protected void LogUnknownPassword(CMailAccount MailAccount, string DefPassword)
        {
            MailLogger.Admin(Translator.Format("UNKNOWN_PASSWORD_ACCOUNT", MailAccount.DisplayName, DefPassword));
        }

        protected void LogPasswordChanged(CMailAccount MailAccount, string OldPassword)
        {
            MailLogger.Admin(Translator.Format("CHANGE_PASSWORD_ACCOUNT", MailAccount.DisplayName, OldPassword, MailAccount.UserPassword));
        }

        protected void LogMailAliasChanged(CMailAccount MailAccount, string OldAlias, string NewAlias)
        {
            MailLogger.Admin(Translator.Format("MAIL_ALIAS_RENAMED", OldAlias, MailAccount.DisplayName, NewAlias));
        }

        protected void LogMailForwardChanged(CMailAccount MailAccount, string OldForward, string NewForward)
        {
            MailLogger.Admin(Translator.Format("MAIL_REDIRECT_RENAMED", OldForward, MailAccount.DisplayName, NewForward));
        }

        /// <summary>
        /// Characters removed from account names, aliases and forwards by CheckMailAccountName. The
        /// space is included, so trimming afterwards only affects other whitespace.
        /// </summary>
        private static char[] MailAccountNameinvalidChars = new char[] { ' ', '<', '>', ',', '[', ']', ':', ';', '{', '}', '(', ')', '"', '\'', '+', '=', '|', '*' };
    }
}
