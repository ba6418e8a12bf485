/*
 * Object that adds Start, Stop, Continue, Pause and Recycle operations; the web server, FTP server
 * and application pool interfaces extend it.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.ProviderCore;

#endregion

namespace IISMigrTool.MigrationCore.BaseCore
{
	public interface IISControl : IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		// Methods
		void Start();
		void Stop();
		void Continue();
		void Pause();
		void Recycle();
	}
}
