/*
 * Root of the SMTP side of the object model, giving access to the collection of SMTP servers.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;
using IISMigrTool.MigrationCore.ManagerCore.SmtpCore.SmtpServers;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.SmtpCore
{
	public interface IISSmtpService : IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		IISSmtpServers GetSmtpServers();
	}
}
