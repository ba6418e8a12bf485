/*
 * Declares the bit-flag enums that select which administrator and database-server settings get
 * restored, which log a message goes to, and the state of a MySQL or MS SQL server.
 */
using System;

namespace Restore76Exp
{
	#region AdminRestoringFlags
	[Flags]
	public enum AdminRestoringFlags
	{
		shared_ssl_domain = 0x00000001,
		admin_password = 0x00000002,
		relay = 0x00000004,
		disable_smtp_auth = 0x00000008,
		disable_pop_auth = 0x00000010,
		admin_cname = 0x00000020,
		admin_pname = 0x00000040,
		admin_phone = 0x00000080,
		admin_fax = 0x00000100,
		admin_email = 0x00000200,
		admin_address = 0x00000400,
		admin_city = 0x00000800,
		admin_state = 0x00001000,
		admin_pcode = 0x00002000,
		admin_country = 0x00004000,

		mssql_admin_login = 0x00008000,
		mssql_admin_passwd = 0x00010000,
		mssql_data_source = 0x00020000,
		mssql_port = 0x00040000,

		mysql_admin_login = 0x00080000,
		mysql_admin_passwd = 0x00100000,
		mysql_data_source = 0x00200000,
		mysql_port = 0x00400000,

		/// <summary>
		/// Each group ORs together every setting bit of one area, so (flags &amp; restore_mssql) ==
		/// restore_mssql is true only when all four MS SQL bits are set.
		/// </summary>
		restore_mssql = mssql_admin_login | mssql_admin_passwd | 
			mssql_data_source | mssql_port,
		restore_mysql = mysql_admin_login | mysql_admin_passwd | 
			mysql_data_source | mysql_port,
		restore_admin = shared_ssl_domain | admin_password | 
			relay | disable_smtp_auth | 
			disable_pop_auth | admin_cname | admin_pname | admin_phone |
			admin_fax | admin_email | admin_address | admin_city | 
			admin_state | admin_pcode | admin_country,
		/// <summary>
		/// restore_all sets every bit from 0x1 through 0x400000; restore_nothing is zero.
		/// </summary>
		restore_all = restore_admin | restore_mssql | restore_mysql,
		restore_nothing = 0
	}
	#endregion

	#region types of log
	[Flags]
	internal enum LogType
	{
		TraceLog = 1,
		AdminLog = 2,
		Both = TraceLog | AdminLog
	}
	#endregion

	#region state of MySQL/MSSQL server
	[Flags]
	public enum DbConnectionState : byte
	{
		NotConfigured = 0x01,
		Configured = 0x02,
		/// <summary>
		/// Available equals 0x06, so an Available state also tests as Configured.
		/// </summary>
		Available = 0x04 | Configured,
		Local = 0x08,
		/// <summary>
		/// Same value as NotConfigured, 0x01.
		/// </summary>
		NOT_INSTALLED = NotConfigured
	}
	#endregion
}
