using System;
using ForeignMigratorCore;

namespace MailMsgMigrMng
{
	/// <summary>
	/// Помощник в работе с библиотекой MailContentMigratorManager
	/// <![CDATA[
	/// 1) Init - загрузка провайдеров и прочее
	/// 2) SelectDefaultMailProvider - выбор провайдера почты
	/// 3) SetMailProviderParameters - установка его параметров
	/// 4) AddMailAccoun - добавление почтового аккаунта
	/// 5) BackupMailContent - запуск бэкапа...
	/// ]]>
	/// </summary>
	public class MailContentMigrMngHelper
	{
		// This object to work with
		static	MailMigratorMng	m_mailMng					= null;

		// New provider could be selected
		static	string			m_providerIdString			= null;
				
		#region ПОЛУЧЕНИЕ СПИСКА ПРОВАЙДЕРОВ
		/// <summary>
		/// Получает объект Migration помощника
		/// </summary>
		/// <returns>Объект Migration помощника</returns>
		static MailMigratorMng	getMailMng()
		{
			// Every public method except Init and Release passes through this check. Calling them
			// before Init, or after Release, throws ApplicationException.
			if( m_mailMng == null)
				throw new System.ApplicationException( "mailMng is null. Call MailContentMigrMngHelper.Init first!");

			return m_mailMng;
		}
		#endregion

		#region  внешние функции
		/// <summary>
		/// Запуск программы
		///  1) Получение списка провайдеров
		/// 
		/// </summary>
		public static void	Init()
		{
			// Load providers list
			MailMigratorMng.ReloadProviders();
			
			// A repeated Init replaces the manager, dropping its account list, and clears any
			// selected provider.
			m_mailMng = new MailMigratorMng();
			m_providerIdString		= null;
		}

		/// <summary>
		/// Освобождение ресурсов
		/// </summary>
		public static void	Release()
		{
			// After this, every call except Init throws until Init runs again.
			m_mailMng				= null;
			m_providerIdString		= null;
			return;
		}
		
		/// <summary>
		/// Очищает список почтовых аккаунтов
		/// </summary>
		public static void	Clear()
		{
			getMailMng().Clear();
			return;
		}

		/// <summary>
		/// Добавляет почтовый аккаунт в список мигрируемых
		/// </summary>
		/// <param name="MailName">Имя почтового ящика или рассылки</param>
		/// <param name="Password">Пароль почтового ящика или рассылки</param>
		public static void	AddMailAccount( string MailName, string Password)
		{
			getMailMng().AddMailAccount( MailName, Password);
			return;
		}
		
		/// <summary>
		/// Запускает процесс бэкапа с установленными параметрами
		///		 1) удалиние всех ресурсов бэкапа
		///		 2) создание задания бэкапа
		///		 3) запуск процесса бэкапа для выбранного провайдера
		///		 4) запуск процесса бэкапа для всех провайдеров
		/// </summary>
		/// <param name="dumpDesc">Параметры дампа получаются из DumpManagerProject.DumpDiscription.OperationDump</param>
		public static void	BackupMailContent( ForeignMigratorCore.DumpDescription dumpDesc)
		{
			// Uses the provider set by SelectDefaultMailProvider. This is null if none was chosen
			// since Init.
			BackupMailContent( dumpDesc, m_providerIdString);
		}

		/// <summary>
		/// Запускает процесс бэкапа с установленными параметрами
		///		 1) удалиние всех ресурсов бэкапа
		///		 2) создание задания бэкапа
		///		 3) запуск процесса бэкапа для выбранного провайдера
		///		 4) запуск процесса бэкапа для всех провайдеров
		/// </summary>
		/// <param name="dumpDesc">Параметры дампа получаются из DumpManagerProject.DumpDiscription.OperationDump</param>
		/// <param name="ProviderIdString">Id-строка провайдера бэкапа</param>
		public static void	BackupMailContent( ForeignMigratorCore.DumpDescription dumpDesc, string ProviderIdString)
		{
			getMailMng().BackupMessages( dumpDesc, ProviderIdString);
			return;
		}

		public static void	SelectDefaultMailProvider( string ProviderIdString)
		{
			// Get mng object
			getMailMng();

			// The getMailMng call above is kept only for its Init check. The id itself is stored
			// without validation.
			m_providerIdString = ProviderIdString;
			return;
		}

		public static bool	SetMailProviderParameters( string ProviderName, string[] ParameterNames, string[] ParameterValues)
		{
			// Get mng object
			getMailMng();

			// The parameters go through a static member, not the manager instance. The getMailMng
			// call above only enforces calling Init first.
			return MailMigratorMng.SetMailProviderParameters( ProviderName, ParameterNames, ParameterValues);
		}
		#endregion
	}
}
