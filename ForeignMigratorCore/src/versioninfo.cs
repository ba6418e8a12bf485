namespace ForeignMigratorCore
{
	/// <summary>
	/// These constants are meant for assembly attributes, so changing them changes the stamped
	/// version and company of every assembly that uses them.
	/// </summary>
	public class VersionInfo
	{
		// information about the vendor of the application
		public const string AssemblyCompany = "ValneRex";
		// copyright information
		public const string AssemblyCopyright = "Copyright © ValneRex 2007";
		// the overall title of the application
		public const string AssemblyProduct = "Zalnotor for Windows";
		// the build number and revision assembly versions
		public const string AssemblyVersion = "1.10.*";
	}
}
