using Microsoft.Win32;


namespace ForeignMigratorCore
{
	public enum MigrLogType
	{
		/// <summary>
		/// The log mode picks between memory only, appending to an existing log and creating a new
		/// one.
		/// </summary>
		MemoryLog, AppendToLog, CreateLog
	}

	/// <summary>
	/// Structure that defines Netwoek resource for establishing connection to remote shared 
	/// folder
	/// </summary>
	struct NETRESOURCE
	{
		public uint dwScope; 
		public uint dwType; 
		public uint dwDisplayType; 
		public uint dwUsage; 
		public string lpLocalName;
		public string lpRemoteName; 
		public string lpComment; 
		public string lpProvider; 
	}
}
