namespace IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs
{
	/// <summary>
	/// A web vdir: directory settings plus a physical path, with application management calls.
	/// </summary>
	public interface IISWebVirtualDir : IISWebVirtualDirs,
										IISMigrTool.MigrationCore.ManagerCore.WebCore.WebDirectory.IISWebDirectory,
										IISVirtualDir
	{
		/// <summary>
		/// Create new valid application in the web virtual directory
		/// </summary>
		/// <param name="InProcFlag">Flag for create in IIS (true) or Out-of-Process (false)</param>
		void appCreate(bool InProcFlag);

		/// <summary>
		/// Create new valid application in the web virtual directory
		/// </summary>
		/// <param name="AppMode">0, 1 or 2: 0，IIS 5.1 or IIS 6.0 in IIS 5.1 isolation mode - a low isolated application<br></br>
		/// 1，- A medium isolated application<br></br>
		/// 2，IIS 6.0 - A highly isolated application</param>
		void appCreate2(long AppMode);

		/// <summary>
		/// Creates an application with the given isolation mode in the named pool. bCreate is
		/// passed through to IIS.
		/// </summary>
		void AppCreate3(long appMode, string	AppPoolName, bool bCreate);

		/// <summary>
		/// Recursive also applies the call to child applications.
		/// </summary>
		void AppDelete(bool Recursive);

		void AppUnload(bool Recursive);

		void AppDisable(bool Recursive);

		void AppEnable(bool Recursive);

		/// <summary>
		/// Returns the raw application status code reported by IIS.
		/// </summary>
		uint AppGetStatus();

		void AspAppRestart();
	}
}
