/*
 * Container of SMTP servers with typed access to each child by index.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.SmtpCore.SmtpServers
{
	public interface IISSmtpServers : IISContainer, IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		IISSmtpServer GetSmtpServer(int index);
	}
}
