using System;
using System.Collections;
using System.IO;

namespace ForeignMigratorCore
{
    /// <summary>
    /// Сообщение для статистики о мигрировании, отсылаемое провайдеру.
    /// </summary>
    [Serializable]
    public class PkPmigrationInfo : Hashtable, System.Runtime.Serialization.ISerializable
	{
		/// <summary>
		/// Конструктор класса.
		/// </summary>
		public PkPmigrationInfo() : base()
		{
			// These defaults guarantee that every key DumpToLog reads exists. Removing one makes
			// its ToString call throw.
			Add( "mipVersion", "pmm7.5" );
			Add( "sourcePlatform", "unknown" );
			Add( "sourceOs", "unknown" );
			Add( "domainsMigrated", 0 );
			Add( "transferredData", 0 );
			Add( "migrationTime", 0 );
			Add( "sourceIp", "unknown" );
			Add( "destinationIp", "unknown" );
			Add( "finishedStep", "unknown" );
			Add( "success", false );
		}

		/// <summary>
		/// Записывает информацию о миграции в лог
		/// </summary>
		public void DumpToLog()
		{
			FileLog.AddLog( "Following migration report was sent:" );
			FileLog.AddLog( "{" );
			FileLog.AddLog( "mipVersion: " + this["mipVersion"].ToString() );
			FileLog.AddLog( "sourcePlatform: " + this["sourcePlatform"].ToString() );
			FileLog.AddLog( "sourceOs: " + this["sourceOs"].ToString() );
			FileLog.AddLog( "domainsMigrated: " + this["domainsMigrated"].ToString() );
			FileLog.AddLog( "transferredData: " + this["transferredData"].ToString() );
			FileLog.AddLog( "migrationTime: " + this["migrationTime"].ToString() );
			FileLog.AddLog( "sourceIp: " + this["sourceIp"].ToString() );
			FileLog.AddLog( "destinationIp: " + this["destinationIp"].ToString() );
			FileLog.AddLog( "finishedStep: " + this["finishedStep"].ToString() );
			FileLog.AddLog( "success: " + this["success"].ToString() );
			FileLog.AddLog( "}" );
		}

		#region construction for serialization

		/// <summary>
		/// The hashtable entries are restored by the base class. Only the two private fields are
		/// read here, and GetObjectData must write them under the same names.
		/// </summary>
		private PkPmigrationInfo( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
			: base( info, context )
		{
			m_hostInfo = ( string )info.GetValue( "m_hostInfo", typeof( string ) );
			m_stateTime = ( double )info.GetValue( "m_stateTime", typeof( double ) );
		}

		public override void GetObjectData( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
		{
			base.GetObjectData( info, context );

			info.AddValue( "m_hostInfo", m_hostInfo );
			info.AddValue( "m_stateTime", m_stateTime );
		}

		#endregion //construction for serialization

		/// <summary>
		/// Устанавливает информацию об исходной Os.
		/// </summary>
		/// <param name="hostInfo">Информация полученная при сканировании.</param>
		public void SetOsInfo( string hostInfo )
		{
			if( null == hostInfo )
				throw new ArgumentNullException( "PkPmigrationInfo" );

			try
			{
				// The scan result is stored before parsing, so SetPlatformInfo uses it even if
				// reading the OS fails.
				m_hostInfo = hostInfo;
				XmlDomAssistant xdoc = new XmlDomAssistant( hostInfo, false );

				string os = xdoc.GetNodeAttributeValue( "scout-result/os-detection", "os" );
				this["sourceOs"] = os;
			}
			catch( Exception error )
			{
				Msc.HandleException( error, false, true );
			}
		}

		/// <summary>
		/// Устанавливает идентификатор платформы.
		/// </summary>
		/// <param name="platformID">Идентификатор платформы.</param>
		public void SetPlatformInfo( string platformID )
		{
			// Without a scan result, the name comes from the registered platforms. A null or
			// unknown ID leaves "unknown" in place.
			if( null == m_hostInfo )
			{
				if( null != platformID )
				{
					try
					{
						IMigratorPlatform platform = MigratorPlatformsManager.GetPlatformByID( platformID );
						if( null != platform )
						{
							this["sourcePlatform"] = platform.PlatformName;
						}
					}
					catch( Exception error )
					{
						Msc.HandleException( error, false, true );
					}
				}
				return;
			}

			try
			{
				XmlDomAssistant xdoc = new XmlDomAssistant( m_hostInfo, false );

				// The ID is inserted into the XPath as is. An ID containing an apostrophe makes
				// the expression invalid, and that exception is only handled.
				string path = "scout-result/panel-detection/panel[@id='" + platformID + "']";
				string platformName = xdoc.GetNodeAttributeValue( path, "name" );

				this["sourcePlatform"] = platformName;
			}
			catch( Exception error )
			{
				Msc.HandleException( error, false, true );
			}
		}

		/// <summary>
		/// Устанавливает количество перенесенных доменов.
		/// </summary>
		/// <param name="count">Количество перенесенных доменов.</param>
		public void SetMigratedDomains( int count )
		{
			this["domainsMigrated"] = count;
		}

		/// <summary>
		/// Задает количество перенесенных данных.
		/// </summary>
		/// <param name="d">Каталог, в котором находится архив.</param>
		public void SetTransferredData( DirectoryInfo d )
		{
			double size = DirSize( d );
			// Bytes are converted to whole mebibytes, truncated. For example, 5,500,000 bytes
			// gives 5.
			size = size / ( 1024 * 1024 );
			this["transferredData"] = ( int )size;
		}

		/// <summary>
		/// Задает количество пройденного времени.
		/// </summary>
		public void SetMigrationTime()
		{
			// Ticks since year 1 are used as a seconds count, and only differences between calls
			// matter.
			long ticks = DateTime.Now.Ticks;
			TimeSpan ts = new TimeSpan( ticks );
			double seconds = ts.TotalSeconds;

			// If the clock went back, the call is logged and both the total and the mark stay
			// unchanged.
			if( seconds < m_stateTime )
			{
				FileLog.AddFormattedEntry(
					"SetMigrationTime error: previous state time {0} is greater than the input value {1}", m_stateTime, seconds );
				return;
			}

			// The first call only records the starting mark. Each later call adds the elapsed
			// whole seconds: marks 100.0 then 162.7 add 62.
			if( 0.0 != m_stateTime )
			{
				this["migrationTime"] = (int) this["migrationTime"] + ( int )( seconds - m_stateTime );
			}
			m_stateTime = seconds;
		}

		/// <summary>
		/// Задает ip адрес сервера, на который производилась миграция.
		/// </summary>
		public void SetDestinationIp()
		{
			// Only the first address is used. An empty list keeps "unknown".
			string[] ipList = NetworkAdapters.IPAddressStringList;
			foreach( string ip in ipList )
			{
				this["destinationIp"] = ip;
				break;
			}
		}

		/// <summary>
		/// Задает ip адрес сервера, с которого производилась миграция.
		/// </summary>
		/// <param name="ip">Ip адрес сервера, с которого производилась миграция.</param>
		public void SetSourceIp( string ip )
		{
			this["sourceIp"] = ip;
		}

		/// <summary>
		/// Задает шаг, на котором завершилось мигрирование.
		/// </summary>
		/// <param name="state">Состояние, на котором завершилось мигрирование.</param>
		public void SetFinishedStep( MigratorManagerState state )
		{
			this["finishedStep"] = ( ( MigratorManagerState )state ).ToString();
		}

		/// <summary>
		/// Задает результат мигрирования.
		/// </summary>
		/// <param name="success">true - мигрирование завершилось успешно.</param>
		public void SetSuccess( bool success )
		{
			this["success"] = success;
		}

		/// <summary>
		/// Вычисляет полный размер каталога:
		/// Суммирет размер всех файлов и подкаталогов
		/// </summary>
		/// <param name="d">Каталог</param>
		/// <returns>Размер каталога в байтах</returns>
		private long DirSize( DirectoryInfo d )
		{
			long size = 0L;
			
			// Add file sizes.
			FileInfo[] fis = d.GetFiles();
			foreach( FileInfo fi in fis )
			{
				size += fi.Length;
			}
			
			// Add subdirectory sizes.
			DirectoryInfo[] dis = d.GetDirectories();
			foreach( DirectoryInfo di in dis )
			{
				// The total is recursive over all subdirectories. Any unreadable directory makes
				// GetFiles or GetDirectories throw to the caller.
				size += DirSize( di );
			}
			
			return size;
		}

		/// <summary>
		/// Информация о хосте в строковом представлении
		/// </summary>
		private string m_hostInfo = null;

		/// <summary>
		/// Время начала текущего состояния ( в секундах )
		/// </summary>
		private double m_stateTime = 0.0;
	}

	/// <summary>
	/// Класс, хранящий результат отсылки статистики о миграции провайдеру.
	/// </summary>
	public class PkPCommandResult : Hashtable
	{
		/// <summary>
		/// Конструктор класса.
		/// </summary>
		public PkPCommandResult() : base()
		{
			Add( "resultCode", ( int )0 );
			Add( "resultDesc", "" );
			Add( "detailResultCode", ( int )0 );
		}

		/// <summary>
		/// Конструктор класса.
		/// </summary>
		/// <param name="result">Хеш таблица, содержащая результат отсылки статистики о миграции.</param>
		public PkPCommandResult( Hashtable result ) : base()
		{
			// Keys missing from the response are not added. DumpToLog logs a missing one as an
			// empty value.
			if( null != result["resultCode"] )
				Add( "resultCode", result["resultCode"] );
			if( null != result["resultDesc"] )
				Add( "resultDesc", result["resultDesc"] );
			if( null != result["detailResultCode"] )
				Add( "detailResultCode", result["detailResultCode"] );
		}

		/// <summary>
		/// Записывает результат миграции в лог.
		/// </summary>
		public void DumpToLog()
		{
			FileLog.AddLog( "Report migration result:" );
			FileLog.AddLog( "{" );
			FileLog.AddLog( "resultCode: " + this["resultCode"] );
			FileLog.AddLog( "resultDesc: " + this["resultDesc"] );
			FileLog.AddLog( "detailResultCode: " + this["detailResultCode"] );
			FileLog.AddLog( "}" );
		}
	}
}
