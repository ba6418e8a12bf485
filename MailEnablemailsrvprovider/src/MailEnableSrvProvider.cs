/*
 * Migrates mail accounts and stored messages out of and into a mail server. The server is driven
 * through late-bound COM classes found by ProgID and through its folder tree on disk. Account
 * backup walks every login and reads each matching mailbox's forward, quota, autoresponder and
 * aliases, then walks every postoffice to add group and list accounts to the shared CAccountMng.
 * Message backup reads .mai files and _index.xml flags from the account's MAILROOT folder and
 * passes them to a CDumper. Restore creates missing logins and mailboxes and writes messages as
 * new files in the Inbox. Each search reuses one COM object, which is reset to empty strings and
 * -1 before every Find call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime;
using System.Collections.Specialized;
using System.Reflection;
using Microsoft.Win32;
using System.Xml;
using ForeignMigratorCore;
using MailMsgMigrMng;
using Translator = MailMsgMigrMng.Translator;

namespace MailEnablemailsrvprovider
{
    public class MailEnableSrvProvider : MailSrvProvider
    {
        /// <summary>
        /// Resolves each COM class by ProgID. Type.GetTypeFromProgID returns null for a ProgID that
        /// is not registered, so any of these fields may be null, and Installed tests only the
        /// first four. The flags passed to the base declare which backup, restore and check
        /// operations this provider offers.
        /// </summary>
        public MailEnableSrvProvider()
            : base(MailSrvProviderFlags.BackupAccounts | MailSrvProviderFlags.RestoreAccounts |
                    MailSrvProviderFlags.BackupMessages | MailSrvProviderFlags.RestoreMessages |
                    MailSrvProviderFlags.CheckAccount)
        {
            mailboxClass = Type.GetTypeFromProgID("MEAOPO.MailBox");
            postofficeClass = Type.GetTypeFromProgID("MEAOPO.Postoffice");
            loginClass = Type.GetTypeFromProgID("MEAOAU.Login");
            addressMapClass = Type.GetTypeFromProgID("MEAOAM.AddressMap");
            groupClass = Type.GetTypeFromProgID("MEAOPO.Group");
            groupMemberClass = Type.GetTypeFromProgID("MEAOPO.GroupMember");
            listClass = Type.GetTypeFromProgID("MEAOLS.List");
            listMemberClass = Type.GetTypeFromProgID("MEAOLS.ListMember");
        }
        public override bool Installed
        {
            get
            {
                try
                {
                    // Only the mailbox, postoffice, login and address-map types are required here;
                    // the group and list types are not part of this test. A version string in the
                    // registry is also needed.
                    if (mailboxClass == null ||
                        postofficeClass == null ||
                        loginClass == null ||
                        addressMapClass == null)
                        return false;

                    return (getVersion() != null);
                }
                catch (Exception e)
                {
                    // Any failure while probing is logged and reported as not installed rather
                    // than thrown.
                    MailLogger.Debug("MailEnableSrvProvider::Installed", e.Message);
                }
                return false;

            }

        }
        public override string IdString
        {
            get
            {
                return "MailEnable";
            }
        }
        public override string Version
        {
            get
            {
                // Read from the registry on every access, not cached.
                return getVersion();
            }
        }
        public override string DisplayName
        {
            get
            {
                // Built from IdString and the registry version; when no version is registered, the
                // format leaves the part after "v." empty.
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
        private static string getVersion()
        {
            // Reads the "Version" value under HKEY_LOCAL_MACHINE and returns null when the key is
            // absent, which Installed treats as not installed.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(MAIL_ENABLE_PATH))
            {
                if (key != null)
                    return (string)key.GetValue("Version");
            }
            return null;
        }
        /// <summary>
        /// Clears every login field to an empty string or -1 so values from the previous match do
        /// not carry into the next FindFirstLogin, FindNextLogin or GetLogin call. Callers reset
        /// first and then set the fields they want.
        /// </summary>
        private void resetLoginClass(Object login)
        {
            loginClass.InvokeMember("Account", BindingFlags.SetProperty, null, login, new Object[1] {String.Empty});
            loginClass.InvokeMember("Description", BindingFlags.SetProperty, null, login, new Object[1] {String.Empty});
            loginClass.InvokeMember("Host", BindingFlags.SetProperty, null, login, new Object[1] {String.Empty});
            loginClass.InvokeMember("LastAttempt", BindingFlags.SetProperty, null, login, new Object[1] {-1});
            loginClass.InvokeMember("LastSuccessfulLogin", BindingFlags.SetProperty, null, login, new Object[1] {-1});
            loginClass.InvokeMember("LoginAttempts", BindingFlags.SetProperty, null, login, new Object[1] {-1});
            loginClass.InvokeMember("Password", BindingFlags.SetProperty, null, login, new Object[1] {String.Empty});
            loginClass.InvokeMember("Rights", BindingFlags.SetProperty, null, login, new Object[1] {String.Empty});
            loginClass.InvokeMember("Status", BindingFlags.SetProperty, null, login, new Object[1] {-1});
            loginClass.InvokeMember("UserName", BindingFlags.SetProperty, null, login, new Object[1] {String.Empty});
        }
        /// <summary>
        /// Same clearing for the postoffice object before FindFirstPostoffice, FindNextPostoffice
        /// or GetPostoffice.
        /// </summary>
        private void resetPostofficeClass(Object po)
        {
            postofficeClass.InvokeMember("Account", BindingFlags.SetProperty, null, po, new Object[1] {String.Empty});
            postofficeClass.InvokeMember("Host", BindingFlags.SetProperty, null, po, new Object[1] {String.Empty});
            postofficeClass.InvokeMember("Name", BindingFlags.SetProperty, null, po, new Object[1] {String.Empty});
            postofficeClass.InvokeMember("Status", BindingFlags.SetProperty, null, po, new Object[1] {-1});

        }
        /// <summary>
        /// Clears the mailbox fields. setMailboxClass then supplies postoffice and mailbox name, so
        /// the reset must come first or it would wipe the Postoffice just set.
        /// </summary>
        private void resetMailboxClass(Object mb)
        {
            mailboxClass.InvokeMember("Host", BindingFlags.SetProperty, null, mb, new Object[1] { String.Empty });
            mailboxClass.InvokeMember("Postoffice", BindingFlags.SetProperty, null, mb, new Object[1] { String.Empty });
            mailboxClass.InvokeMember("RedirectAddress", BindingFlags.SetProperty, null, mb, new Object[1] { String.Empty });
            mailboxClass.InvokeMember("RedirectStatus", BindingFlags.SetProperty, null, mb, new Object[1] { -1 });
            mailboxClass.InvokeMember("Size", BindingFlags.SetProperty, null, mb, new Object[1] { -1 });
            mailboxClass.InvokeMember("Status", BindingFlags.SetProperty, null, mb, new Object[1] { -1 });

        }
        /// <summary>
        /// Clears an address map but keeps the given destination, so the following Find calls are
        /// made with that destination set.
        /// </summary>
        private void resetAddressMap(Object am, String adrmap)
        {
            addressMapClass.InvokeMember("Account", BindingFlags.SetProperty, null, am, new Object[1] { String.Empty });
            addressMapClass.InvokeMember("DestinationAddress", BindingFlags.SetProperty, null, am, new Object[1] { adrmap });
            addressMapClass.InvokeMember("Scope", BindingFlags.SetProperty, null, am, new Object[1] { String.Empty });
            addressMapClass.InvokeMember("SourceAddress", BindingFlags.SetProperty, null, am, new Object[1] { String.Empty });

        }
        /// <summary>
        /// Destination in the server's store form. For example, domain "d" and user "u" give
        /// "[SF:d/u]".
        /// </summary>
        private void resetAddressMap(Object am, CMailAccount MailAccount)
        {
            resetAddressMap(am, String.Format("[SF:{0}/{1}]", MailAccount.DomainName, MailAccount.UserNameWithoutDomain));

        }
        /// <summary>
        /// Clears the group object, including Postoffice, which is why backupMailGroups sets
        /// Postoffice again after each reset.
        /// </summary>
        private void resetGroup(Object grp)
        {
            groupClass.InvokeMember("RecipientAddress", BindingFlags.SetProperty, null, grp, new Object[1] {String.Empty});
            groupClass.InvokeMember("Postoffice", BindingFlags.SetProperty, null, grp, new Object[1] {String.Empty});
            groupClass.InvokeMember("Groupname", BindingFlags.SetProperty, null, grp, new Object[1] { String.Empty });
            groupClass.InvokeMember("Groupfile", BindingFlags.SetProperty, null, grp, new Object[1] { String.Empty });
            groupClass.InvokeMember("GroupStatus", BindingFlags.SetProperty, null, grp, new Object[1] {-1});
        }
        /// <summary>
        /// Keeps the postoffice and group name so member searches stay within one group; only the
        /// member address is cleared.
        /// </summary>
        private void resetGroupMember(Object grpmb, String domain, String grpname)
        {
            groupMemberClass.InvokeMember("Address", BindingFlags.SetProperty, null, grpmb, new Object[1] {String.Empty});
            groupMemberClass.InvokeMember("Postoffice", BindingFlags.SetProperty, null, grpmb, new Object[1] {domain});
            groupMemberClass.InvokeMember("Mailbox", BindingFlags.SetProperty, null, grpmb, new Object[1] { grpname });
        }
        /// <summary>
        /// Keeps the postoffice in AccountName so list enumeration stays within one domain.
        /// </summary>
        private void resetList(Object list, String domain)
        {
            listClass.InvokeMember("AccountName", BindingFlags.SetProperty, null, list, new Object[1] {domain});
            listClass.InvokeMember("ListName", BindingFlags.SetProperty, null, list, new Object[1] {String.Empty});
            listClass.InvokeMember("ListType", BindingFlags.SetProperty, null, list, new Object[1] {-1});
            listClass.InvokeMember("ListStatus", BindingFlags.SetProperty, null, list, new Object[1] {-1});
            listClass.InvokeMember("ModeratorAddress", BindingFlags.SetProperty, null, list, new Object[1] {String.Empty});
        }
        /// <summary>
        /// Keeps postoffice and list name so member searches stay within one list.
        /// </summary>
        private void resetListMember(Object listMember, String domain, String listName)
        {
            listMemberClass.InvokeMember("AccountName", BindingFlags.SetProperty, null, listMember, new Object[1] {domain});
            listMemberClass.InvokeMember("ListName", BindingFlags.SetProperty, null, listMember, new Object[1] {listName});
            listMemberClass.InvokeMember("Address", BindingFlags.SetProperty, null, listMember, new Object[1] {String.Empty});
            listMemberClass.InvokeMember("Status", BindingFlags.SetProperty, null, listMember, new Object[1] { -1 });
        }
        private void setMailboxClass(Object mb, String domain, String username)
        {
            mailboxClass.InvokeMember("Postoffice", BindingFlags.SetProperty, null, mb, new Object[1] {domain});
            mailboxClass.InvokeMember("Mailbox", BindingFlags.SetProperty, null, mb, new Object[1] {username});
        }
        private void setMailboxClass(Object mb, CMailAccount MailAccount)
        {
            setMailboxClass(mb, MailAccount.DomainName, MailAccount.UserNameWithoutDomain);
        }
        /// <summary>
        /// Turns an SMTP map entry into a bare address in place. For example, "[SMTP:a@b]" gives
        /// pos 1, then "a@b]", then "a@b". At least one character must precede "SMTP:", so a string
        /// starting with "SMTP:" or lacking it is left unchanged and false is returned.
        /// </summary>
        private bool smptMapTpSmtp(ref String smtpmap)
        {
            int pos = smtpmap.IndexOf("SMTP:");
            if (pos > 0)
            {
                smtpmap = smtpmap.Substring(pos + 5);

                smtpmap = smtpmap.Replace("[", String.Empty).Replace("]", String.Empty).Trim();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Turns a store entry into an address in place. For example, "[SF:d/u]" gives "d/u"; the
        /// slash at index 1 splits it and the result is "u@d". It returns false and leaves the
        /// string unchanged when "SF:" is missing or at index 0, or when the text after it has no
        /// slash past its first character.
        /// </summary>
        private bool sfMapTpSmtp(ref String sfmap)
        {
            int pos = sfmap.IndexOf("SF:");
            if (pos > 0)
            {
                String o = sfmap.Substring(pos + "SF:".Length);
                o = o.Replace("[", String.Empty).Replace("]", String.Empty).Trim();
                pos = o.IndexOf('/');
                if (pos > 0)
                {
                    sfmap = o.Substring(pos + 1) + '@' + o.Substring(0, pos);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Two passes share AccountMng: first every login becomes an account if a mailbox exists
        /// for it, then every postoffice contributes its groups and lists. A failure inside one
        /// mailbox, group or list backup is logged and handled without stopping the pass. Any other
        /// failure is wrapped in MailSrvProviderException.
        /// </summary>
        protected override void DoBackupAccounts(CAccountMng AccountMng)
        {
            try
            {
                Object login = Activator.CreateInstance(loginClass);
                // One mailbox object is reused as the lookup template for every login.
                Object mailboxTmpl = Activator.CreateInstance(mailboxClass);

                resetLoginClass(login);
                int res = (int)loginClass.InvokeMember("FindFirstLogin", BindingFlags.InvokeMethod, null, login, null);

                while (res == 1)
                {
                    // Arguments are the login's UserName, Password and Account, the last holding
                    // the postoffice name that setMailboxClass uses next.
                    CMailAccount account = new CMailAccount((string)loginClass.InvokeMember("UserName", BindingFlags.GetProperty, null, login, null),
                                                            (string)loginClass.InvokeMember("Password", BindingFlags.GetProperty, null, login, null),
                                                            (string)loginClass.InvokeMember("Account", BindingFlags.GetProperty, null, login, null));
                    resetMailboxClass(mailboxTmpl);
                    setMailboxClass(mailboxTmpl, account);
                    // Logins without a mailbox are skipped entirely. When the mailbox exists, the
                    // account is added even if reading its details throws.
                    if ((int)mailboxClass.InvokeMember("GetMailbox", BindingFlags.InvokeMethod, null, mailboxTmpl, null) == 1)
                    {
                        try
                        {
                            backupMailBox(account, mailboxTmpl);
                        }
                        catch (Exception e)
                        {
                            MailLogger.Error("MailEnableSrvProvider::DoBackupAccounts backupMailBox", e.Message);
                            Msc.HandleException(e, false, true);
                        }
                        AccountMng.Add(account);
                    }
                    resetLoginClass(login);
                    res = (int)loginClass.InvokeMember("FindNextLogin", BindingFlags.InvokeMethod, null, login, null);

                }
                Object postoffice = Activator.CreateInstance(postofficeClass);
                resetPostofficeClass(postoffice);
                res = (int)postofficeClass.InvokeMember("FindFirstPostoffice", BindingFlags.InvokeMethod, null, postoffice, null);

                while (res == 1)
                {
                    // A null name skips group and list backup for this postoffice, but the
                    // enumeration still advances.
                    String doaminName = (String)postofficeClass.InvokeMember("Name", BindingFlags.GetProperty, null, postoffice, null);
                    if (doaminName != null)
                    {
                        try
                        {
                            backupMailGroups(AccountMng, doaminName);
                        }
                        catch (Exception e)
                        {
                            MailLogger.Error("MailEnableSrvProvider::DoBackupAccounts backupMailGroups", e.Message);
                            Msc.HandleException(e, false, true);
                        }
                        try
                        {
                            backupMailLists(AccountMng, doaminName);
                        }
                        catch (Exception e)
                        {
                            MailLogger.Error("MailEnableSrvProvider::DoBackupAccounts backupMailLists", e.Message);
                            Msc.HandleException(e, false, true);
                        }
                    }
                    resetPostofficeClass(postoffice);
                    res = (int)postofficeClass.InvokeMember("FindNextPostoffice", BindingFlags.InvokeMethod, null, postoffice, null);
                }

            }
            catch (Exception e)
            {
                throw new MailSrvProviderException("MailEnableSrvProvider::LoadAccounts failed", e);
            }
        }
        /// <summary>
        /// Copies forward, quota, autoresponder and aliases from the found mailbox into the
        /// account. The mailbox object must already hold the result of GetMailbox for this account.
        /// </summary>
        private void backupMailBox(CMailAccount account, object mailbox)
        {
            //backup forward

            object am = Activator.CreateInstance(addressMapClass);

            String tmpFwd = (String)mailboxClass.InvokeMember("RedirectAddress", BindingFlags.GetProperty, null, mailbox, null);
            if (tmpFwd != null && tmpFwd != String.Empty)
            {
                // Strips the brackets and SMTP prefix, so "[SMTP:a@b]" becomes "a@b".
                tmpFwd = tmpFwd.Replace("[", String.Empty).Replace("]", String.Empty).Replace("SMTP:", String.Empty);
                account.Forward = tmpFwd;
            }
            // Forwarding counts as enabled for any nonzero RedirectStatus, whether or not an
            // address was stored.
            account.ForwardEnabled = 0 != (int)mailboxClass.InvokeMember("RedirectStatus", BindingFlags.GetProperty, null, mailbox, null);
            account.MailQuota = ((int)mailboxClass.InvokeMember("Limit", BindingFlags.GetProperty, null, mailbox, null));

            // responder
            int res = 0;
            // The autoresponder is detected by file. AUTORESPOND.CFG in the mailbox folder means
            // enabled (1), the same name with extension .CF_ means disabled (2), and neither means
            // none (0).
            String path = getMailAccountFolder2(account);
            path = Path.Combine(path, "AUTORESPOND.CFG");
            if (File.Exists(path))
            {
                res = 1;
            }
            else
            {
                // ChangeExtension swaps ".CFG" for ".CF_" on the combined path, so the second
                // probe looks in the same folder.
                path = Path.ChangeExtension(path, ".CF_");
                if (File.Exists(path))
                {
                    res = 2;
                }
            }
            if (res > 0)
            {
                try
                {
                    // The responder file is parsed as an RFC 822 message only to read its subject
                    // and body. A parse failure leaves the responder untouched and does not stop
                    // the alias scan.
                    CRfc822MailMessage tmpMsg = new CRfc822MailMessage(null);
                    tmpMsg.LoadBodyFromFile(path);
                    CRfc822Reader rd = new CRfc822Reader();
                    rd.MailMessage = tmpMsg;

                    account.Responder.Enable = res == 1 ? true : false;
                    account.Responder.Subject = rd.Subject;
                    account.Responder.TextBody = rd.Body;

                }
                catch (Exception e)
                {
                    Msc.HandleException(e, false, true);
                }

            }

            // get aliases

            resetAddressMap(am, account);
            // Scans address maps with this mailbox as destination. Each SMTP source other than the
            // user's own address, compared case-insensitively, is recorded as an alias; entries in
            // other forms are ignored.
            if (1 == (int)addressMapClass.InvokeMember("FindFirstAddressMap", BindingFlags.InvokeMethod, null, am, null))
            {
                do
                {

                    String tmp = (String)addressMapClass.InvokeMember("SourceAddress", BindingFlags.GetProperty, null, am, null);
                    if (smptMapTpSmtp(ref tmp))
                        if (tmp.ToLower() != account.UserNameWithDomain.ToLower())
                        {
                            account.AddMailAlias(tmp);
                        }
                    // The reset restores the destination before FindNextAddressMap.
                    resetAddressMap(am, account);

                } while (1 == (int)addressMapClass.InvokeMember("FindNextAddressMap", BindingFlags.InvokeMethod, null, am, null));

            }
        }
        /// <summary>
        /// For each group in the postoffice, the group's RecipientAddress is used as the
        /// address-map destination, and every SMTP source found becomes a group account whose
        /// members are added as forwards. A group with two SMTP sources therefore yields two
        /// accounts, each given the full member list.
        /// </summary>
        private void backupMailGroups(CAccountMng AccountMng, String domainname)
        {

            Object grp = Activator.CreateInstance(groupClass);
            Object grpmb = Activator.CreateInstance(groupMemberClass);
            Object am = Activator.CreateInstance(addressMapClass);
            resetGroup(grp);
            int res;
            // Postoffice is set after resetGroup, which would otherwise clear it.
            groupClass.InvokeMember("Postoffice", BindingFlags.SetProperty, null, grp, new Object[1] { domainname });
            res = (int)groupClass.InvokeMember("FindFirstGroup", BindingFlags.InvokeMethod, null, grp, null);

            while (res == 1)
            {
                String recaddr = (String)groupClass.InvokeMember("RecipientAddress", BindingFlags.GetProperty, null, grp, null);
                String grpname = (String)groupClass.InvokeMember("GroupName", BindingFlags.GetProperty, null, grp, null);
                // Only a GroupStatus of exactly 1 counts as active here.
                bool grpstatus = 1 == (int)groupClass.InvokeMember("GroupStatus", BindingFlags.GetProperty, null, grp, null);

                if (recaddr != null)
                {
                    resetAddressMap(am, recaddr);
                    
                    // res is shared by the group, address-map and member loops. Each inner loop
                    // exits with res not equal to 1, and FindNextGroup assigns it again at the end
                    // of the outer loop.
                    res = (int)addressMapClass.InvokeMember("FindFirstAddressMap", BindingFlags.InvokeMethod, null, am, null);
                    while (res == 1)
                    {
                        String addr = (String)addressMapClass.InvokeMember("SourceAddress", BindingFlags.GetProperty, null, am, null);
                        if (smptMapTpSmtp(ref addr))
                        {
                            CMailAccount MailAccount = new CMailAccount(addr, String.Empty, domainname);
                            // UserName is rebuilt from UserNameWithoutDomain and the postoffice
                            // name before the AccountMng lookup. An existing account found there
                            // is reused and marked as a group instead of being duplicated.
                            MailAccount.UserName = MailAccount.UserNameWithoutDomain + '@' + domainname;
                            if (AccountMng.Find(MailAccount.UserName, domainname) != null)
                                MailAccount = AccountMng.Find(MailAccount.UserName, domainname);
                            else
                                AccountMng.Add(MailAccount);
                            MailAccount.IsGroup = true;

                            if (grpstatus)
                                MailAccount.ForwardEnabled = true;

                            // get members
                            resetGroupMember(grpmb, domainname, grpname);
                            res = (int)groupMemberClass.InvokeMember("FindFirstGroupMember", BindingFlags.InvokeMethod, null, grpmb, null);
                            while (res == 1)
                            {
                                String grpaddr = (String)groupMemberClass.InvokeMember("Address", BindingFlags.GetProperty, null, grpmb, null);
                                if (grpaddr != null)
                                {
                                    // Members may be stored as SMTP entries or as store entries
                                    // such as "[SF:d/u]". SMTP conversion is tried first, and
                                    // members in neither form are skipped.
                                    if (smptMapTpSmtp(ref grpaddr) || sfMapTpSmtp(ref grpaddr))
                                    {
                                        MailAccount.AddForward(grpaddr);
                                    }
                                }

                                resetGroupMember(grpmb, domainname, grpname);
                                res = (int)groupMemberClass.InvokeMember("FindNextGroupMember", BindingFlags.InvokeMethod, null, grpmb, null);
                            }
                        }
                        // The reset restores RecipientAddress as the destination, since the member
                        // loop leaves the address-map object untouched.
                        resetAddressMap(am, recaddr);
                        res = (int)addressMapClass.InvokeMember("FindNextAddressMap", BindingFlags.InvokeMethod, null, am, null);
                    }



                }

                // The group object is reset and scoped to the postoffice again before
                // FindNextGroup, as for the first search.
                resetGroup(grp);
                groupClass.InvokeMember("Postoffice", BindingFlags.SetProperty, null, grp, new Object[1] { domainname });
                res = (int)groupClass.InvokeMember("FindNextGroup", BindingFlags.InvokeMethod, null, grp, null);

            }
        }
        /// <summary>
        /// Each list in the postoffice becomes an account named after the list. The moderator
        /// becomes list admin, ListStatus gives the enabled state, and members become list
        /// addresses.
        /// </summary>
        private void backupMailLists(CAccountMng AccountMng, String domainname)
        {

            Object list = Activator.CreateInstance(listClass);
            Object listmb = Activator.CreateInstance(listMemberClass);
            resetList(list, domainname);
            int res = (int)listClass.InvokeMember("FindFirstList", BindingFlags.InvokeMethod, null, list, null);

            while (res == 1)
            {

                String listname = (String)listClass.InvokeMember("ListName", BindingFlags.GetProperty, null, list, null);
                String moderator = (String)listClass.InvokeMember("ModeratorAddress", BindingFlags.GetProperty, null, list, null);
                int status = (int)listClass.InvokeMember("ListStatus", BindingFlags.GetProperty, null, list, null);

                if (listname != null)
                {
                    CMailAccount MailAccount = new CMailAccount(listname, String.Empty, domainname);

                    // Both conversions run in turn. For example, "[SF:d/m]" fails the SMTP test
                    // and becomes "m@d". A moderator in neither form is passed on as stored.
                    smptMapTpSmtp(ref moderator);
                    sfMapTpSmtp(ref moderator);

                    MailAccount.SetMailListAdminMail(moderator);
                    // Any nonzero ListStatus counts as enabled, unlike groups, where only 1 does.
                    MailAccount.MailListEnabled = (status != 0);

                    // The account is added before its members are read, and AddMailListAddress
                    // then fills that same instance.
                    AccountMng.Add(MailAccount);


                    // get members
                    resetListMember(listmb, domainname, listname);
                    res = (int)listMemberClass.InvokeMember("FindFirstListMember", BindingFlags.InvokeMethod, null, listmb, null);
                    while (res == 1)
                    {
                        String listaddr = (String)listMemberClass.InvokeMember("Address", BindingFlags.GetProperty, null, listmb, null);
                        if (listaddr != null)
                        {
                            if (smptMapTpSmtp(ref listaddr) || sfMapTpSmtp(ref listaddr))
                            {
                                MailAccount.AddMailListAddress(listaddr);
                            }
                        }

                        resetListMember(listmb, domainname, listname);
                        res = (int)listMemberClass.InvokeMember("FindNextListMember", BindingFlags.InvokeMethod, null, listmb, null);
                    }
                }

                resetList(list, domainname);
                res = (int)listClass.InvokeMember("FindNextList", BindingFlags.InvokeMethod, null, list, null);
            }
        }
        /// <summary>
        /// Returns true only when the server's mailbox lookup for the account's postoffice and
        /// UserNameWithoutDomain reports 1.
        /// </summary>
        protected override bool DoCheckAccount(CMailAccount MailAccount)
        {
            Object mailbox = Activator.CreateInstance(mailboxClass);
            resetMailboxClass(mailbox);
            setMailboxClass(mailbox, MailAccount);

            return ((int)mailboxClass.InvokeMember("GetMailBox", BindingFlags.InvokeMethod, null, mailbox, null)) == 1;
        }
        /// <summary>
        /// Reads the mail root from the connector key's "Mail Root Directory" value, falling back
        /// to "Mail Root" under the main key. When neither key exists it throws
        /// MailSrvProviderConnectException; when a key exists but lacks the value, null is
        /// returned.
        /// </summary>
        protected string MainEnableMailRootPath()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(MAIL_ENABLE_MAIL_ROOT))
            {
                if (key != null)
                    return (String)key.GetValue("Mail Root Directory");
                else
                {
                    // key2 is disposed in the finally block, so it is released on both the return
                    // path and the throw path.
                    RegistryKey key2 = Registry.LocalMachine.OpenSubKey(MAIL_ENABLE_PATH);

                    try
                    {
                        if (key2 != null)
                            return (String)key2.GetValue("Mail Root");
                        else
                            throw new MailSrvProviderConnectException("Can not get Mail root path");
                    }
                    finally
                    {
                        if (key2 != null)
                            key2.Dispose();
                    }

                }

            }
        }
        /// <summary>
        /// Returns the "Data Directory" value, or null when the main key is absent.
        /// getMailAccountFolder2 uses it to anchor relative mail roots.
        /// </summary>
        protected string MainEnableDataPath()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(MAIL_ENABLE_PATH))
            {
                if (key != null)
                    return (String)key.GetValue("Data Directory");
                else return null;
            }
        }
        /// <summary>
        /// Restore target is the Inbox under the account's mailbox folder. That folder must already
        /// exist, otherwise MailSrvProviderAccounException is thrown.
        /// </summary>
        private String getMailAccountFolder(CMailAccount MailAccount)
        {
            string folder = getMailAccountFolder2(MailAccount);
            folder = Path.Combine(folder, "Inbox");
            if (!Directory.Exists(folder))
                throw new MailSrvProviderAccounException(String.Format("Mail account folder {0} for mailbox {1} not found", folder, MailAccount.DisplayName));
            return folder;

        }
        /// <summary>
        /// Builds root\domain\MAILROOT\UserNameWithoutDomain. A root that is relative or starts
        /// with a single backslash is placed under the data directory, so root "\P" and data
        /// "D:\Data" give "D:\Data\P". A root starting with two backslashes is kept, and if no data
        /// directory is registered the root stays as read.
        /// </summary>
        private String getMailAccountFolder2(CMailAccount MailAccount)
        {
            string rootdir = MainEnableMailRootPath();
            if ((rootdir.StartsWith("\\") && !rootdir.StartsWith("\\\\")) || !Path.IsPathRooted(rootdir))
            {
                string data = MainEnableDataPath();
                if (data != null)
                {
                    // The leading backslash is removed because Path.Combine would otherwise treat
                    // "\P" as rooted and drop the data directory.
                    if (rootdir.StartsWith("\\"))
                        rootdir = rootdir.Substring(1);
                    rootdir = Path.Combine(data, rootdir);
                }
            }
            rootdir = Path.Combine(rootdir, MailAccount.DomainName);
            rootdir = Path.Combine(rootdir, "MAILROOT");
            rootdir = Path.Combine(rootdir, MailAccount.UserNameWithoutDomain);

            return rootdir;
        }
        /// <summary>
        /// Parses _index.xml into a map from message file name to flag text. Every element start
        /// clears hasFlags, so only text directly inside a FLAGSTATUS element counts, and it is
        /// attributed to the ID of the enclosing ELEMENT. Several FLAGSTATUS texts for one ID are
        /// joined with spaces.
        /// </summary>
        private StringDictionary loadMessageFlags(String path)
        {
            StringDictionary res = new StringDictionary();
            path = Path.Combine(path, "_index.xml");
            if (File.Exists(path))
            {
                try
                {

                    using (StreamReader fd = new StreamReader(path))
                    {
                        XmlTextReader reader = new XmlTextReader(fd);
                        // A null resolver stops the reader from fetching external resources
                        // referenced by the index file.
                        reader.XmlResolver = null;

                        String fileName = null;
                        bool hasFlags = false;
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                hasFlags = false;

                                if (reader.Name == "ELEMENT")
                                {
                                    fileName = reader.GetAttribute("ID");
                                }

                                if (reader.Name == "FLAGSTATUS")
                                    hasFlags = true;
                            }
                            else
                                if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                if (reader.Name == "ELEMENT")
                                    fileName = null;
                            }

                            else

                                if (reader.NodeType == XmlNodeType.Text)
                            {
                                if (hasFlags && fileName != null)
                                {
                                    // StringDictionary keys are compared case-insensitively, so
                                    // IDs differing only in case share one entry.
                                    if (res.ContainsKey(fileName))
                                        res[fileName] = (String)res[fileName] + ' ' + reader.Value;
                                    else
                                        res.Add(fileName, reader.Value);
                                }
                            }
                        }


                    }



                }
                catch (Exception e)
                {
                    // A malformed index is ignored, and flags parsed before the error are still
                    // returned. An absent file gives an empty map.
                    MailLogger.IgnoreError(e);
                }
            }

            return res;
        }
        /// <summary>
        /// Dumps every .mai file in the folder, then recurses into subfolders depth-first,
        /// appending each subfolder's name to the IMAP folder name. msgCount and errCount are
        /// shared across the whole recursion for one account.
        /// </summary>
        private void backupMessageFolder(CMailAccount MailAccount, CDumper Dumper, String path, String imapPath, ref int msgCount, ref int errCount)
        {
            MailLogger.Debug("Read folder content", path);
            StringDictionary flags = loadMessageFlags(path);

            foreach (string fileName in Directory.GetFiles(path, "*.mai"))
            {
                // The count rises before the break check and the read, so failed messages are also
                // counted and numbered.
                msgCount++;
                CheckBreak();
                try
                {
                    // The file name without extension goes to the message constructor, while flags
                    // are keyed by the full file name including ".mai".
                    CIMAP4MailMessage MailMessage = new CIMAP4MailMessage(Path.GetFileNameWithoutExtension(fileName));
                    MailMessage.LoadBodyFromFile(fileName);
                    MailMessage.SetFolderName(imapPath);
                    if (flags.ContainsKey(Path.GetFileName(fileName)))
                        MailMessage.MailMessageFlagsFromString(flags[Path.GetFileName(fileName)]);

                    Dumper.DumpMessage(MailMessage);
                    LogMessageReaded(msgCount, MailAccount);
                }
                catch (Exception e)
                {
                    // A failing message is logged and counted but does not stop the folder;
                    // DoBackupMessages throws after all folders are read.
                    LogReadMessageFailed(msgCount, MailAccount);
                    MailLogger.Error("MailEnableSrvProvider::DoBackupMessages", e.Message);
                    errCount++;

                }
            }

            foreach (string folder in Directory.GetDirectories(path))
                backupMessageFolder(MailAccount, Dumper, folder, Path.Combine(imapPath, Path.GetFileName(folder)), ref msgCount, ref errCount);
        }
        /// <summary>
        /// Walks only the top-level folders of the mailbox and maps their names to IMAP folders
        /// after lowercasing: "contacts" is skipped, "deleted items" becomes Trash, "sent items"
        /// becomes Outbox, and any other name stays lowercase, e.g. "Inbox" becomes "inbox".
        /// Subfolder names below that keep their case.
        /// </summary>
        protected override void DoBackupMessages(CMailAccount MailAccount, CDumper Dumper)
        {
            int msgCount = 0;
            int errCount = 0;

            string mailroot = getMailAccountFolder2(MailAccount);
            foreach (string folder in Directory.GetDirectories(mailroot))
            {

                string folderName = Path.GetFileName(folder).ToLower();

                if (folderName == "contacts")
                    folderName = null;
                else
                    if (folderName == "deleted items")
                        folderName = "Trash";
                    else
                        if (folderName == "sent items")
                            folderName = "Outbox";

                if (folderName != null)
                    backupMessageFolder(MailAccount, Dumper, folder, folderName, ref msgCount, ref errCount);
            };
            LogMessageCount(msgCount, MailAccount);
            // Once all folders are dumped, any failed message makes the whole account report an
            // error.
            if (errCount > 0)
                throw new MailSrvProviderException(Translator.Format("ERR_ACOUNT_HAS_ERROR", MailAccount));

        }
        /// <summary>
        /// Writes the message as a new .mai file in the account's Inbox. A message with a UID first
        /// targets "&lt;uid&gt;.mai", and if CompareMessages reports a match with the file at that
        /// name, the message is logged as a duplicate and skipped.
        /// </summary>
        protected override void DoRestoreMessage(CMailAccount MailAccount, CMailMessage MailMessage)
        {
            string folder = getMailAccountFolder(MailAccount);
            String fileName = null;

            if (MailMessage.HasUID)
            {
                fileName = Path.Combine(folder, MailMessage.GetValidFileNameUID())+".mai";
                if (MailMessage.CompareMessages(fileName))
                {
                    MailMessage.LogDuplicateMessage(MailAccount);
                    return;
                }
            }

            // Messages without a UID start from "import<n>.mai" with the current counter.
            if(fileName == null)
                fileName = Path.Combine(folder, getMessageFileName());
            // When the chosen name exists, either a UID name with different content or an earlier
            // import, the shared counter advances until an unused name is found. For example, with
            // import1 and import2 present the message becomes import3.mai.
            while (File.Exists(fileName))
            {
                m_messageCount++;
                fileName = Path.Combine(folder, getMessageFileName());
            }

            // FileMode.CreateNew throws rather than overwrite if the file appears between the
            // existence check and the write.
            using (FileStream fd = new FileStream(fileName, FileMode.CreateNew))
            {
                byte[] rfc = MailMessage.AsRfc822;
                fd.Write(rfc, 0, rfc.Length);
            }
        }
        /// <summary>
        /// Name comes from the static counter, which is shared by all instances and is not advanced
        /// here; DoRestoreMessage advances it only on a clash.
        /// </summary>
        private  String getMessageFileName()
        {
            return "import" + m_messageCount.ToString() + ".mai";
        }  
        /// <summary>
        /// For each account, its postoffice must exist; the login and mailbox are then created only
        /// when missing. A failure for one account is logged and the loop moves on, so per-account
        /// errors never leave this method.
        /// </summary>
        protected override void DoRestoreAccounts(CAccountMng AccountMng)
        {

            Object postoffice = Activator.CreateInstance(postofficeClass);
            Object login = Activator.CreateInstance(loginClass);
            Object mailbox = Activator.CreateInstance(mailboxClass);

            for (int n = 0; n < AccountMng.Count; n++)
            {
                try
                {
                    resetPostofficeClass(postoffice);
                    postofficeClass.InvokeMember("Name", BindingFlags.SetProperty, null, postoffice, new Object[1] { AccountMng[n].DomainName });
                    if ((int)postofficeClass.InvokeMember("GetPostoffice", BindingFlags.InvokeMethod, null, postoffice, null) == 1)
                    {
                        resetLoginClass(login);
                        // The login is looked up by UserNameWithDomain.
                        loginClass.InvokeMember("UserName", BindingFlags.SetProperty, null, login, new Object[1] { AccountMng[n].UserNameWithDomain });

                        if ((int)loginClass.InvokeMember("GetLogin", BindingFlags.InvokeMethod, null, login, null) != 1)
                        {
                            loginClass.InvokeMember("Password", BindingFlags.SetProperty, null, login, new Object[1] { AccountMng[n].UserPassword });
                            loginClass.InvokeMember("Account", BindingFlags.SetProperty, null, login, new Object[1] { AccountMng[n].DomainName });
                            // New logins get USER rights and status 1. Existing logins are left as
                            // found, password included.
                            loginClass.InvokeMember("Rights", BindingFlags.SetProperty, null, login, new Object[1] { "USER" });
                            loginClass.InvokeMember("Status", BindingFlags.SetProperty, null, login, new Object[1] { 1 });
                            if ((int)loginClass.InvokeMember("AddLogin", BindingFlags.InvokeMethod, null, login, null) != 1)
                                throw new MailSrvProviderException(String.Format("Failed to create {0} login", AccountMng[n].DisplayName));
                            else
                                MailLogger.Info(String.Format("Login {0} was created", AccountMng[n].DisplayName));
                        }
                        resetMailboxClass(mailbox);
                        setMailboxClass(mailbox, AccountMng[n].DomainName, AccountMng[n].UserNameWithoutDomain);

                        // A new mailbox starts with status 1, redirect off, size 0 and the
                        // account's quota as Limit.
                        if ((int)mailboxClass.InvokeMember("GetMailbox", BindingFlags.InvokeMethod, null, mailbox, null) != 1)
                        {
                            mailboxClass.InvokeMember("Status", BindingFlags.SetProperty, null, mailbox, new Object[1] { 1 });
                            mailboxClass.InvokeMember("RedirectStatus", BindingFlags.SetProperty, null, mailbox, new Object[1] { 0 });
                            mailboxClass.InvokeMember("Size", BindingFlags.SetProperty, null, mailbox, new Object[1] { 0 });
                            mailboxClass.InvokeMember("Limit", BindingFlags.SetProperty, null, mailbox, new Object[1] { (int)AccountMng[n].MailQuota });
                            if ((int)mailboxClass.InvokeMember("AddMailbox", BindingFlags.InvokeMethod, null, mailbox, null) != 1)
                                throw new MailSrvProviderException(String.Format("Failed to create {0} mailbox", AccountMng[n].DisplayName));
                            else
                                MailLogger.Info(String.Format("Mailbox {0} was created", AccountMng[n].DisplayName));


                        }
                        else
                            MailLogger.Info(String.Format("Mailbox {0} already exists", AccountMng[n].DisplayName));


                    }
                    else
                        throw new MailSrvProviderException(String.Format("Postoffice {0} for mailbox {1} not found", AccountMng[n].DomainName, AccountMng[n].DisplayName));
                }
                catch (Exception e)
                {
                    MailLogger.Error("MailEnableSrvProvider::DoRestoreAccounts", e.Message);
                }

            }

        }

        /// <summary>
        /// Nothing to release here: each operation creates its own COM objects, and the fields hold
        /// only Type handles.
        /// </summary>
        public override void CloseObjects()
        {

        }

        protected override void doStopMailServer()
        {
            // Stops the list, transfer, POP, postoffice and SMTP services in this order via
            // stopMailServerService.
            stopMailServerService("MailEnable List Connector");
            stopMailServerService("MailEnable Mail Transfer Agent");
            stopMailServerService("MailEnable POP Service");
            stopMailServerService("MailEnable Postoffice Connector");
            stopMailServerService("MailEnable SMTP Connector");
        }

        /// <summary>
        /// Type handles resolved from ProgIDs in the constructor; null when the ProgID is not
        /// registered.
        /// </summary>
        private Type mailboxClass;
        private Type loginClass;
        private Type postofficeClass;
        private Type addressMapClass;
        private Type groupClass;
        private Type groupMemberClass;
        private Type listClass;
        private Type listMemberClass;

        /// <summary>
        /// Static, so numbering of imported file names continues across instances and restores;
        /// starts at 1.
        /// </summary>
        private static int m_messageCount = 1;
        /// <summary>
        /// Registry paths under HKEY_LOCAL_MACHINE, read for the version, mail root and data
        /// directory.
        /// </summary>
        private const String MAIL_ENABLE_PATH = "SOFTWARE\\Mail Enable\\Mail Enable";
        private const String MAIL_ENABLE_MAIL_ROOT = "SOFTWARE\\Mail Enable\\Mail Enable\\connectors\\sf";


    }
}
