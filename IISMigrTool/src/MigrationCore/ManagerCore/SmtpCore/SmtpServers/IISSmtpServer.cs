#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.SmtpCore.SmtpServers
{
	/// <summary>
	/// One SMTP virtual server.
	/// </summary>
	public interface IISSmtpServer : IISControl, IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
	}
}
