using System;
using MailMsgMigrMng;

namespace MailMigratorCommon
{
	public class MailActivator : IMailActivator
	{
		private const string mailMigratorBackupAssemblyFileName = "MailMigratorBackup.dll";
		private const string mailMigratorRestoreAssemblyFileName = "MailMigratorRestore.dll";
        
		private IMailBackupMng m_backupMng = null;
		private IMailRestoreMng m_restoreMng = null;


        private string m_providerName = null;
        private string m_dumper = null;
        private string[] m_parameterNames = null;
        private string[] m_parameterValues = null;

		private bool m_backupAccounts = false;
		private bool m_restoreAccounts = false;

        private CAccountMng m_accountMng = null;


		/// <summary>
		/// Runs once, before any member of this type is first used, so the provider queries below
		/// already have the providers loaded.
		/// </summary>
		static MailActivator()
		{
			// Find and initialize MailSrv backup/restore providers
			MailSrvProvider.LoadMailProviders(null, false);
		}//static MailActivator()
			

        #region Properties

        /// <summary>
        /// Менеджер резервного копирования
        /// </summary>
		public IMailBackupMng MailBackupMng
		{
			get
			{
				// Created on first access and cached. The first type in the assembly that
				// implements IMailBackupMng is used.
				if (m_backupMng==null)
				{
					System.Reflection.Assembly MailMigratorAssembly = MailMigratorMng.LoadAssembly(mailMigratorBackupAssemblyFileName);
					Type[] types = MailMigratorAssembly.GetTypes();
					foreach (Type Type in types)
					{
						// The interface is matched by its simple name, not by type identity. The
						// cast below relies on the found interface being this IMailBackupMng.
						if (Type.GetInterface(typeof(IMailBackupMng).Name)!=null)
						{
							m_backupMng = (IMailBackupMng)Activator.CreateInstance(Type);
							break;
						}
					}
				}

				// A failed lookup is not cached, so every access while no type matches reloads the
				// assembly and throws again.
				if (m_backupMng==null)
					throw new NullReferenceException("Can not create MailBackup Manager");

				return m_backupMng;
			}//get
		}//public IMailBackupMng MailBackupMng

        /// <summary>
        /// Менеджер востановления данных
        /// </summary>
		public IMailRestoreMng MailRestoreMng
		{
			get
			{
				// Created on first access and cached. The first type in the assembly that
				// implements IMailRestoreMng is used, matched by interface name.
				if (m_restoreMng==null)
				{
					System.Reflection.Assembly MailMigratorAssembly = MailMigratorMng.LoadAssembly(mailMigratorRestoreAssemblyFileName);
					Type[] types = MailMigratorAssembly.GetTypes();
					foreach (Type Type in types)
					{
						if (Type.GetInterface(typeof(IMailRestoreMng).Name)!=null)
						{
							m_restoreMng = (IMailRestoreMng)Activator.CreateInstance(Type);
							break;
						}
					}
				}

				// A failed lookup is not cached, so every access while no type matches reloads the
				// assembly and throws again.
				if (m_restoreMng==null)
					throw new NullReferenceException("Can not create MailRestore Manager");

				return m_restoreMng;
			}//get
		}//public IMailRestoreMng MailRestoreMng

		#endregion

		#region private functions

		private void processStartDocument(System.Xml.XmlWriter writer)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("root");
		}// private void processStartDocument(System.Xml.XmlWriter writer)

		private void processEndDocument(System.Xml.XmlWriter writer)
		{
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();
			writer.Close();
		}// private void processEndDocument(System.Xml.XmlWriter writer)

		#endregion

		#region Public functions

        /// <summary>
        /// Есть ли в список поддерживаемых платформ платформы, из которых можно делать скачивание?
        /// </summary>
        /// <returns></returns>
        public bool HasBackupPlatform()
        {
            return MailSrvProvider.HasBackupProviders;
        }// public bool HasBackupPlatform()
        /// <summary>
        /// Есть ли в список поддерживаемых платформ платформы, в которым можно делать выгрузку?
        /// </summary>
        /// <returns></returns>
        public bool HasRestorePtatform()
        {
            return MailSrvProvider.HasRestoreProviders;
        }// public bool HasRestorePtatform()


        /// <summary>
        /// Получить список поддерживаемых платформ, в которым можно делать скачивание?
        /// </summary>
        /// <returns></returns>
		public string[] GetMailMsgBackupProviders()
		{
			return MailSrvProvider.GetMailSrvBackupProviders();
		}// public string[] GetMailMsgBackupProviders()
        /// <summary>
        /// Получить список поддерживаемых платформ, в которым можно делать выгрузку?
        /// </summary>
        /// <returns></returns>
		public string[] GetMailMsgRestoreProviders()
		{
			return MailSrvProvider.GetMailSrvRestoreProviders();
		}// public string[] GetMailMsgRestoreProviders()

        /// <summary>
        /// Есть ли в списке носителей почты те, для которых нужно делать скачивание аккаунтов?
        /// </summary>
		public bool HasBackupProvidersWithBackupAccount()
		{
			return MailSrvProvider.HasBackupProvidersWithBackupAccount;
		}// public bool HasBackupProvidersWithBackupAccount()

        /// <summary>
        /// Сбрасывает все параметры, установленные на данный момент
        /// </summary>
        public void ResetInfo()
        {
            // The dumper type and both account flags are kept; only accounts and provider settings
            // are cleared.
            m_accountMng = null;
            m_providerName = null;
            m_parameterNames = null;
            m_parameterValues = null;
        }// public void ResetInfo()

        /// <summary>
        /// Устанавливает информацию о мейл аккаунтах
        /// </summary>
        /// <param name="AccountInfo">XML описание мейл аккаунтов в тегах Accounts</param>
		public void AddMailAccountInfo(string AccountInfo)
		{
			// Accounts from repeated calls accumulate in one manager until ResetInfo drops it.
			if (m_accountMng==null)
				m_accountMng = new CAccountMng();
			m_accountMng.LoadFrom(AccountInfo);
		}// public void AddMailAccountInfo(string AccountInfo)
        /// <summary>
        /// Добвить информацию об аккаунте
        /// </summary>
        /// <param name="UserName">Имя пользователя</param>
        /// <param name="UserPassword">Его пароль</param>
		public void AddMailAccountInfo(string UserName, string UserPassword)
		{
			if (m_accountMng==null)
				m_accountMng = new CAccountMng();

			// A null domain adds the account without a domain.
			m_accountMng.Add(new CMailAccount(UserName, UserPassword, null));
		}// public void AddMailAccountInfo(string UserName, string UserPassword)

		public void AddMailAccountInfo(string UserName, string UserPassword, string Domain)
		{
			if (m_accountMng==null)
				m_accountMng = new CAccountMng();

			m_accountMng.Add(new CMailAccount(UserName, UserPassword, Domain));
		}// public void AddMailAccountInfo(string UserName, string UserPassword, string Domain)

		public void AddMailAccountInfoFromZalnotorDump(string DumpFile)
		{
			if (m_accountMng==null)
				m_accountMng = new CAccountMng();

			m_accountMng.AddFromZalnotorDump(DumpFile);
		}// public void AddMailAccountInfoFromZalnotorDump(string DumpFile)

        /// <summary>
        /// Получить информацию об аккаунтах
        /// </summary>
        /// <returns>XML описание мейл аккаунтов в тегах Accounts</returns>
        public string GetCurrentMailAccountInfo()
        {
            // Returns an empty string, not null, when no accounts were ever set.
            if (m_accountMng==null)
                return String.Empty;
            else
                return m_accountMng.SaveToString();
        }// public String GetCurrentMailAccountInfo()

		public bool SaveCurrentMailAccountInfoAsBackupCommand()
		{
			// An empty manager is created if needed, so the file is written even with no accounts.
			if (m_accountMng==null)
				m_accountMng = new CAccountMng();

			// The suffix is the local date as yyyyMMdd. StreamWriter overwrites, so a second save
			// on the same day replaces the earlier file.
			string FileName = System.IO.Path.Combine(MailMigratorConfig.MailMigratorConfigDirectory, "backupcommand.xml."+DateTime.Now.ToString("yyyyMMdd"));
			System.IO.StreamWriter XmlWriter = new System.IO.StreamWriter(FileName);
			try
			{
				XmlWriter.Write(m_accountMng.SaveToString());
			}
			finally
			{
				if (XmlWriter!=null)
					XmlWriter.Dispose();
			}
			MailMsgMigrMng.MailLogger.Info(String.Format("Mail accounts info saved to file '{0}'.", FileName));

			// Always true here; write failures reach the caller as exceptions instead.
			return true;
		}

        /// <summary>
        /// Установить информацию о провайдере
        /// </summary>
        /// <param name="ProviderName">Имя провайдера</param>
        /// <param name="ParameterNames">Имена параметров</param>
        /// <param name="ParameterValues">Значения параметров</param>
        public void SetMailProviderInfo(string ProviderName, string[] ParameterNames, string[] ParameterValues)
        {
            m_providerName = ProviderName;
            // If either array is null, previously stored parameters stay as they were. The
            // provider name is replaced in every case, even with null.
            if ((ParameterNames!=null)&&(ParameterValues!=null))
            {
                // The names and values are paired by index, so their lengths must match.
                if (ParameterNames.Length!=ParameterValues.Length)
                    throw new ArgumentException("ParameterNames.Lenght!=ParameterValues.Lenght");
                m_parameterNames = ParameterNames;
                m_parameterValues = ParameterValues;
            }
        }// public void SetMailProviderInfo(string ProviderName, string[] ParameterNames, string[] ParameterValues)
        /// <summary>
        /// Устанавливает тип дампера
        /// </summary>
        /// <param name="DumperType">Тип дампера</param>
        public void SetDumperInfo(string DumperType)
        {
            m_dumper = DumperType;
        }// public void SetDumperInfo(string DumperType)

        /// <summary>
        /// Выполняется ли бекап мейл аккаунов в первой фазе резервирования
        /// </summary>
        public void SetDoBackupAccountsFlag(bool Value)
        {
            m_backupAccounts = Value;
        }// public void SetDoBackupAccountsFlag(bool Value)

        public void SetDoRestoreAccountsFlag(bool Value)
        {
            m_restoreAccounts = Value;
        }// public void SetDoRestoreAccountsFlag(bool Value)


        private void setupBackupMng()
        {

            // All settings are pushed before every backup call, so the manager sees the current
            // state. Unset accounts are sent as null.
            MailBackupMng.SetDumperInfo (m_dumper);
            MailBackupMng.SetMailProviderInfo(m_providerName, m_parameterNames, m_parameterValues);
            if (m_accountMng!=null)
                MailBackupMng.SetAccountInfo(m_accountMng.SaveToString());
            else
                MailBackupMng.SetAccountInfo(null);

            MailBackupMng.SetDoBackupAccountsFlag(m_backupAccounts);
        }// private void setupBackupMng()

		public string ProcessBackupAccounts(ForeignMigratorCore.DumpDescription dumpDesc, string XmlCommand)
		{
			MailMsgMigrMng.MailLogger.Debug("MailActivator::ProcessBackupAccounts", XmlCommand);
			try
			{
				setupBackupMng();
				return MailBackupMng.ProcessBackupAccounts(dumpDesc, XmlCommand);
			}
			catch (Exception E)
			{
                // Errors are logged, registered and reported to the admin, then swallowed. The
                // caller gets an empty string instead of an exception.
                MailMsgMigrMng.MailLogger.Error("MailActivator::ProcessBackupAccounts", E);
                MailMsgMigrMng.MailLogger.RegisterError (E);
                MailMsgMigrMng.MailLogger.Admin(MailMsgMigrMng.Translator.GetString("ERR_BACKUP_HAS_ERRORS"), E.Message);
				return String.Empty;
			}
		}// public string ProcessBackupAccounts(ForeignMigratorCore.DumpDescription dumpDesc, string XmlCommand)


        /// <summary>
        /// Выполняет резервирование мейл почты в соответствии с параметрами
        /// </summary>
        /// <param name="XmlCommand">Команда</param>
        /// <returns>Успешно ли отработанно резервирование мейл аккаунтов</returns>
        public bool ProcessBackup (ForeignMigratorCore.DumpDescription dumpDesc, string XmlCommand)
        {
            MailMsgMigrMng.MailLogger.Debug("MailActivator::ProcessBackup XmlCommand=", XmlCommand);
            try
            {
                setupBackupMng();
                return MailBackupMng.ProcessBackup(dumpDesc, XmlCommand);
            }
            catch (Exception E)
            {
                // Errors are logged, registered and reported to the admin, then swallowed. The
                // caller only sees false.
                MailMsgMigrMng.MailLogger.Error("MailActivator::ProcessBackup", E);
                MailMsgMigrMng.MailLogger.RegisterError (E);
                MailMsgMigrMng.MailLogger.Admin(MailMsgMigrMng.Translator.GetString("ERR_BACKUP_HAS_ERRORS"), E.Message);
                return false;
            }
        }// public bool ProcessBackup (ForeignMigratorCore.DumpDescription dumpDesc, string XmlCommand)

        /// <summary>
        /// Unlike setupBackupMng, provider and account info are not sent when unset, so no null is
        /// pushed after ResetInfo. The dumper type is never sent to the restore manager.
        /// </summary>
        private void setupRestoreMng(bool reload)
        {
			// The reload argument is passed through. Only RestoreToZalnotor passes true, and only
			// for in-place dumps.
			MailSrvProvider.LoadMailProviders(null, reload);

            if (m_providerName!=null)
				MailRestoreMng.SetMailProviderInfo(m_providerName, m_parameterNames, m_parameterValues);
            if (m_accountMng!=null)
                MailRestoreMng.SetAccountInfo(m_accountMng.SaveToString());
            MailRestoreMng.SetDoRestoreAccountsFlag(m_restoreAccounts);

        }// private void setupRestoreMng(bool reload)
		public bool ProcessRestoreAccounts(ForeignMigratorCore.DumpDescription dumpDesc, string XmlCommand)
		{
			MailMsgMigrMng.MailLogger.Debug("MailActivator::ProcessRestoreAccounts", XmlCommand);
			try
			{
				setupRestoreMng(false);
				return MailRestoreMng.ProcessRestoreAccounts(dumpDesc, XmlCommand);
			}
			catch (Exception E)
			{
                MailMsgMigrMng.MailLogger.Error("MailActivator::ProcessRestoreAccounts", E);
                MailMsgMigrMng.MailLogger.RegisterError (E);
                MailMsgMigrMng.MailLogger.Admin(MailMsgMigrMng.Translator.GetString("ERR_RESTORE_HAS_ERRORS"), E.Message);
                return false;
			}
		}// public bool ProcessRestoreAccounts(ForeignMigratorCore.DumpDescription dumpDesc, string XmlCommand)


        /// <summary>
        /// Выгружает модель из носителя в файловую систему
        /// </summary>
        /// <param name="XmlCommand">Команда</param>
        /// <returns>Успешно ли отработанно выгрузка мейл спула</returns>
        public bool ProcessRestore (ForeignMigratorCore.DumpDescription dumpDesc, string XmlCommand)
        {
            MailMsgMigrMng.MailLogger.Debug("MailActivator::ProcessRestore", XmlCommand);
            try
            {
                setupRestoreMng(false);
				// With a dump, accounts are loaded from it first, so domains and accounts exist
				// before messages are restored. LoadAccountsFromDump runs setupRestoreMng a second
				// time.
				if (dumpDesc==null)
					return MailRestoreMng.ProcessRestore(dumpDesc, XmlCommand);
				else
				{
					LoadAccountsFromDump(dumpDesc);
					MailRestoreMng.RestoreMessagesToZalnotor(dumpDesc, XmlCommand);
					// This path reports success whenever nothing throws, whatever the restore call
					// did.
					return true;
				}
            }
            catch (Exception E)
            {
                MailMsgMigrMng.MailLogger.Error("MailActivator::ProcessRestore", E);
                MailMsgMigrMng.MailLogger.RegisterError (E);
                MailMsgMigrMng.MailLogger.Admin(MailMsgMigrMng.Translator.GetString("ERR_RESTORE_HAS_ERRORS"), E.Message);
                return false;
            }
        }// public bool ProcessRestore (ForeignMigratorCore.DumpDescription dumpDesc, string XmlCommand)


        #endregion

		#region BT 218 - fast restore

		public void RestoreToZalnotor(ForeignMigratorCore.DumpDescription dumpDesc, string XmlCommand)
		{
			MailMsgMigrMng.MailLogger.Debug("MailActivator::RestoreToZalnotor", XmlCommand);
			try
			{
				// A null dump or null connection parameters count as not in place, so no reload
				// happens.
				bool zalnotor8Dump = (dumpDesc!=null)&&(dumpDesc.m_ConnectionParameters!=null)&&(dumpDesc.m_ConnectionParameters.IsInplace);
				setupRestoreMng(zalnotor8Dump);
				MailRestoreMng.RestoreToZalnotor(dumpDesc, XmlCommand);
			}
			catch (Exception E)
			{
				MailMsgMigrMng.MailLogger.Error("MailActivator::RestoreToZalnotor", E);
                MailMsgMigrMng.MailLogger.RegisterError (E);
                MailMsgMigrMng.MailLogger.Admin(MailMsgMigrMng.Translator.GetString("ERR_RESTORE_HAS_ERRORS"), E.Message);
				// Unlike the other entry points, a failure is logged, then rethrown wrapped in
				// MigratorException.
				throw new ForeignMigratorCore.MigratorException(MailMsgMigrMng.Translator.GetString("ERR_RESTORE_HAS_ERRORS"), E);
			}
		}// public void RestoreToZalnotor(ForeignMigratorCore.DumpDescription dumpDesc, string XmlCommand)

		/// <summary>
		/// используется при восстановлении без выгрузки через Resource клиента/системы. 
		/// Сначала выгружаются аккаунта с помощью LoadAccountsFromDump (нужно для создания доменов/аккаунтов). 
		/// Затем восстанавливаются сообщения.
		/// </summary>
		/// <param name="dumpDesc"></param>
		public void LoadAccountsFromDump(ForeignMigratorCore.DumpDescription dumpDesc)
		{
			MailMsgMigrMng.MailLogger.Debug("MailActivator::LoadAccountsFromDump");
			// Settings are pushed again here because this method is public and can be called
			// without any earlier setup.
			setupRestoreMng(false);
			MailRestoreMng.LoadAccountsFromDump(dumpDesc);
		}// public void LoadAccountsFromDump(ForeignMigratorCore.DumpDescription dumpDesc)


        #endregion

		#region BT 620

		public bool ExcludeAccountInfoFromCommand(ref string XmlCommand, ref string AccountInfo)
		{
			// A null or empty command returns false and leaves both ref arguments unchanged.
			if ((XmlCommand==null)||(XmlCommand==String.Empty))
				return false;

			System.Xml.XmlDocument XDoc = new System.Xml.XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while the command is
			// parsed.
			XDoc.XmlResolver = null;
			// Malformed XML throws XmlException to the caller; nothing here catches it.
			XDoc.LoadXml(XmlCommand);
			// Only the first Accounts element anywhere in the document is moved out; any others
			// stay in the command.
			System.Xml.XmlNode AccountsNode = XDoc.SelectSingleNode ("//Accounts");
			if (AccountsNode!=null)
			{
				AccountInfo = AccountsNode.OuterXml;
				AccountsNode.ParentNode.RemoveChild (AccountsNode);
				XmlCommand = XDoc.OuterXml;
				
				return true;
			}
			// On false, AccountInfo keeps the value the caller passed in.
			return false;
		}// public bool ExcludeAccountInfoFromCommand(ref string XmlCommand, ref string AccountInfo)

		#endregion

        #region BT 753 (BT691)

        /// <summary>
        /// Выделяет из информации об аккаунтах информацию об доменах.
        /// </summary>
        /// <param name="ClientAccount">Аккаунт клиента или сервера</param>
        /// <param name="AccountInfo">Информация об аккаунтах</param>
        /// <returns>A string containig a domain info list if found; null otherwise.</returns>
        public string GetDomainInfoFromAccountInfo(string ClientAccount, string AccountInfo)
        {
            // A null client is written as an empty client attribute.
            if (ClientAccount==null)
                ClientAccount = String.Empty;
            if ((AccountInfo==null)||(AccountInfo==String.Empty))
                return null;

            CAccountMng MailAccList = new CAccountMng();
            MailAccList.LoadFrom(AccountInfo);

            System.IO.StringWriter Writer = new System.IO.StringWriter();
            System.Xml.XmlTextWriter TWriter = new System.Xml.XmlTextWriter (Writer);
            TWriter.WriteStartDocument();
            TWriter.WriteStartElement ("Accounts");
            TWriter.WriteAttributeString("client", ClientAccount);
            // If WriteDomainInfo reports zero or fewer domains, the result is null rather than an
            // Accounts element with no domains.
            if (MailAccList.WriteDomainInfo(TWriter) <= 0)
                return null;
            TWriter.WriteEndElement();
            TWriter.WriteEndDocument();
            TWriter.Flush();
            TWriter.Close();
            // The result is an XML declaration and an Accounts element with a client attribute
            // around the domain entries. Because the writer targets a StringWriter, the
            // declaration names UTF-16.
            return Writer.ToString();
        }// public string GetDomainInfoFromAccountInfo(string ClientAccount, string AccountInfo)

        /// <summary>
        /// Выделяет информацию о мейл аккаунтах.
        /// </summary>
        /// <param name="ClientAccount">Аккаунт клиента</param>
        /// <returns>A string containig a domain info list if found; null otherwise.</returns>
        public string GetAccountInfoFromZalnotor(string ClientAccount)
        {
            try
            {
                return MailRestoreMng.GetAccountInfoFromZalnotor(ClientAccount);
            }
            catch (Exception E)
            {
                // Errors are logged and registered, but not reported to the admin; the caller gets
                // null.
                MailMsgMigrMng.MailLogger.Error("MailActivator::GetAccountInfoFromZalnotor", E);
                MailMsgMigrMng.MailLogger.RegisterError (E);
                return null;
            }
        }// public string GetAccountInfoFromZalnotor(string ClientAccount)


        /// <summary>
        /// Составляет мап параметров IPов серверов переноса.
        /// </summary>
        /// <param name="dumpDesc">Описатель дампа</param>
        /// <param name="DomainInfo">Информация о доменах</param>
        /// <returns>A string containig a domain info list if found; null otherwise.</returns>
        public string GetIpMapFromDomainInfo(ForeignMigratorCore.DumpDescription dumpDesc, string DomainInfo)
        {
            try
            {
                return MailRestoreMng.GetIpMapFromDomainInfo(dumpDesc, DomainInfo);
            }
            catch (Exception E)
            {
                MailMsgMigrMng.MailLogger.Error("MailActivator::GetAccountInfoFromZalnotor", E);
                MailMsgMigrMng.MailLogger.RegisterError (E);
                return null;
            }
        }//public string GetIpMapFromDomainInfo(ForeignMigratorCore.DumpDescription dumpDesc, string DomainInfo)

        #endregion

		#region BT947
        /// <summary>
        /// Очистка MAIL_SPAM_SETTINGS и MAIL_PIDS
        /// </summary>
        public void ClearDomainsBeforeRestoreToZalnotor(ForeignMigratorCore.DumpDescription dumpDesc, string XmlCommand)
        {
            try
            {
                MailRestoreMng.ClearDomainsBeforeRestoreToZalnotor(dumpDesc, XmlCommand);
            }
            catch (Exception E)
            {
                MailMsgMigrMng.MailLogger.Error("MailActivator::ClearDomainsBeforeRestoreToZalnotor", E);
                MailMsgMigrMng.MailLogger.RegisterError(E);
            }
        }// public void ClearDomainsBeforeRestoreToZalnotor(ForeignMigratorCore.DumpDescription dumpDesc, string XmlCommand)

        /// <summary>
        /// Очистка MAIL_SPAM_SETTINGS и MAIL_PIDS
        /// </summary>
        public void ClearDomainsBeforeRestoreToZalnotor(ForeignMigratorCore.DumpDescription dumpDesc, string[] domains)
        {
            try
            {
                MailRestoreMng.ClearDomainsBeforeRestoreToZalnotor(dumpDesc, domains);
            }
            catch (Exception E)
            {
                MailMsgMigrMng.MailLogger.Error("MailActivator::ClearDomainsBeforeRestoreToZalnotor", E);
                MailMsgMigrMng.MailLogger.RegisterError(E);
            }
        }// public void ClearDomainsBeforeRestoreToZalnotor(ForeignMigratorCore.DumpDescription dumpDesc, string[] domains)

		#endregion

		public void StopMailServers()
		{
			MailSrvProvider.StopRegistedMailServers();
		}// public void StopMailServers()

	}//public class MailActivator : IMailActivator

}// namespace MailMigratorCommon
