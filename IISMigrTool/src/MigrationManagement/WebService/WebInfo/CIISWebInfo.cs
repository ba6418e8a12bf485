/*
 * Reports the IIS version as a major.minor string from one of two sources: the properties at this
 * object's path, or the W3SVC Parameters key in the local machine registry. Both methods start
 * from the Undefined version text. Since every exception is swallowed, that text is kept whenever
 * any step fails.
 */
namespace IISMigrTool.MigrationManagement.WebService.WebInfo
{
	using System;
	using Microsoft.Win32;
	using IISMigrTool.MigrationCore.ProviderCore;
	using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebInfo;
	using IISMigrTool.MigrationManagement.BaseObjects;


	public class CIISWebInfo : CIISObject, IISWebInfo
	{
		private const string IIS_MAJOR_VERSION = "MajorIIsVersionNumber";
		private const string IIS_MINOR_VERSION = "MinorIIsVersionNumber";
		private const string UNDEFINED_VERSION = "Undefined version";
		private const string REG_W3SVC_PARAMS = @"SYSTEM\CurrentControlSet\Services\W3SVC\Parameters";
		private const string MAJOR_VERSION = "MajorVersion";
		private const string MINOR_VERSION = "MinorVersion";	

    public CIISWebInfo(IISProvider provider, String path):
		base(provider, path)		
		{
		}
		
		public string GetIISVersion()
		{
			string version = UNDEFINED_VERSION;
			try
			{
			    // Unboxing to int throws if the property is absent or stored as another type, and
			    // the empty catch then leaves the fallback. Values 6 and 0 give 6.0.
			    int major = (int) GetPropertyValue(IIS_MAJOR_VERSION,0);
			    int minor = (int) GetPropertyValue(IIS_MINOR_VERSION,0);
				Version ver = new Version(major, minor);
				version = ver.ToString();
			}
			catch{}
			
			return version;
		}
		public string GetIISVersionFromRegistry()
		{
			string version = UNDEFINED_VERSION;
			try
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(REG_W3SVC_PARAMS);
				// A missing key leaves the fallback without raising an exception.
				if( key != null )
				{
					// GetValue returns null for an absent value, and unboxing null to int throws,
					// which is caught below.
					int major = (int)key.GetValue(MAJOR_VERSION);
					int minor = (int)key.GetValue(MINOR_VERSION);
					Version ver = new Version(major, minor);
					version = ver.ToString();
				}
			}
			catch{}
			
			return version;
		}
	}
}
