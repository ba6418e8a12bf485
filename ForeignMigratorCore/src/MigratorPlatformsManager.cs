using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;
using System.Reflection;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Loads platform plug-ins once per process and keeps them keyed by platform ID in XML GUID
	/// format.
	/// </summary>
	public class MigratorPlatformsManager
	{
		public const		String MigratorPlatformPostfix = "MigratorPlatform";
		private static		Hashtable m_platformMap;
		private static		Hashtable m_platformsLocation;
		/// <summary>
		/// Set this before the first lookup; the map is built once and not rebuilt when the flag
		/// changes.
		/// </summary>
		public static bool m_OnlyLocalPlatform = false;
		
		public static bool LocalMode
		{
			get{
				return m_OnlyLocalPlatform;
			}
		}

		/// <summary>
		/// Filling ArrayList with available platforms
		/// </summary>
		/// <param name="platformList">you need to pass ArrayList object as second parameter</param>
		/// <returns>Return count of available platforms</returns>
		public static int GetMigratorPlatforms (ArrayList platformList)
		{
			if (platformList == null)
				throw new ArgumentNullException ("platformList");

			if (m_platformMap == null)
				InitMigratorPlatforms ();

			// Appends to whatever the list already holds; the count returned is of platforms, not
			// of list items.
			foreach (DictionaryEntry platform in m_platformMap) {
				platformList.Add (platform.Value);
			}
			return m_platformMap.Count;
		}


		/// <summary>
		/// Gets the platform by ID.
		/// </summary>
		/// <param name="platformID">The platform identifier</param>
		/// <returns>Return the platform or null if it is not found</returns> 
		public static IMigratorPlatform GetPlatformByID (string platformID)
		{
			if (platformID == null || platformID == String.Empty)
				throw new ArgumentException ("platformID");
			
			//I believe all inner proccessing should be in XML format:
			platformID = GuidFormatConverter.ToXMLFormat (platformID);
			
			if (m_platformMap == null)
				InitMigratorPlatforms ();

			return (IMigratorPlatform) m_platformMap[platformID];
		}


		public static string GetPlatformDirectoryByID (string platformID)
		{
			if (platformID == null || platformID == String.Empty)
				throw new ArgumentException ("platformID");
			
			//I believe all inner proccessing should be in XML format:
			platformID = GuidFormatConverter.ToXMLFormat (platformID);
			
			// Both maps are filled together, so checking m_platformMap also ensures
			// m_platformsLocation exists.
			if (m_platformMap == null)
				InitMigratorPlatforms ();

			//return platform location
			if (m_platformsLocation.ContainsKey (platformID)) {
				return (String) m_platformsLocation[platformID];
			}
			return null;
		}


		/// <summary>
		/// This fuction initialize plug-in manafer and find all hapropriate make strings
		/// For MigratorPlatformPostfix assemblies
		/// </summary>
		private static void InitMigratorPlatforms ()
		{
			String platformsPath = MigratorConfig.PlatformsDirectory;
			if(platformsPath == null)
			{
				throw new InvalidOperationException("Migrator configuration does not initialized");
			}

			if (m_platformMap == null) {
				m_platformMap = new Hashtable ();
				m_platformsLocation = new Hashtable ();
			} else {
				m_platformMap.Clear ();
				m_platformsLocation.Clear ();
			}

			// A missing platforms folder leaves an empty map rather than throwing.
			if (!Directory.Exists (platformsPath)) {
				return;
			}

			// enum subdirectories and load MigratorPlatform dll, we have subdirectory for every dll, because we
			// could have some of them with external dependency 
			String dllPattern = String.Format ("*{0}.dll", MigratorPlatformPostfix);
			// Only DLLs one folder level below Platforms are scanned; DLLs placed directly in
			// Platforms are ignored.
			try {
			String[] subdirectories = Directory.GetDirectories (platformsPath);
			foreach (String subDirectory in subdirectories) {
				// find all platform dll in subdirectory
				String[] dlls = Directory.GetFiles (subDirectory, dllPattern);

				// load every dll and enum platform classes
				foreach (String fileName in dlls) {
					// A DLL that fails to load or whose types cannot be listed throws out of this
					// method and stops the scan.
					Assembly PlatformAssembly = AppDomain.CurrentDomain.Load (AssemblyName.GetAssemblyName (fileName));
					// Teake only IMigratorPlatform implementations
					foreach (Type entry_type in PlatformAssembly.GetTypes ())
						if (entry_type.GetInterface ("IMigratorPlatform") != null) {
							// Craate instance of platform class and add it to platform map
							IMigratorPlatform platform = null;
							try {
								platform = (IMigratorPlatform) Activator.CreateInstance (entry_type);
							} catch (MissingMethodException) {
								// Types without a public parameterless constructor are skipped.
								continue;
							}
							String platformId = GuidFormatConverter.ToXMLFormat (platform.PlatformID);
							if (m_OnlyLocalPlatform == false || platform == null || platform is ILocalMigratorPlatform)
								if (!m_platformMap.ContainsKey (platformId)) {
									m_platformMap.Add (platformId, platform);
									//add platform location
									m_platformsLocation.Add (platformId, subDirectory);
								}
						}
				}
			}
			} catch {
				m_platformMap = null;
				m_platformsLocation = null;
				throw;
			}
		}
	}
}
