using System;
using System.IO;
using System.Reflection;
using System.Collections;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Caches the migrator platforms by PlatformID after the first lookup. LocalMode must be set
	/// before that first lookup, because it only filters while loading.
	/// </summary>
	public class MigratorPlatformsManager
	{
		public const string MigratorPlatformPostfix = "MigratorPlatform";

		/// <summary>
		/// Map of migrator platforms by platform id: platform name, version, etc
		/// </summary>
		private static Hashtable m_platformMap = null;

		/// <summary>
		/// Runtime mode: when set, only platforms that support local work are loaded.
		/// </summary>
		public static bool m_OnlyLocalPlatform = false;

		public static bool LocalMode 
		{ 
			get { return m_OnlyLocalPlatform; } 
		}

		#region Initialization functions
		
		private static void InitMigratorPlatforms()
		{
			// get directory to platform dlls
			string platformDirectory = MigratorConfig.PlatformsDirectory;
			if ( platformDirectory == null )
			{
				throw new InvalidOperationException("Migrator configuration does not initialized");
			}

			// check is arrays is initialized
			if (m_platformMap == null)
			{
				m_platformMap = new Hashtable();
			}
			else
			{
				m_platformMap.Clear();
			}

			if (! Directory.Exists(platformDirectory))
				return;

			// Unlike the other masks, the suffix must end the file name, for example
			// "XMigratorPlatform.dll".
			string zalnotorMigratorLibraryMask = String.Format("*{0}.dll", MigratorPlatformsManager.MigratorPlatformPostfix);

			// platforms directory can contain only one level subdirectories with migrator plug-ins
			// get list of subdirectories
			try
			{
			string[] subDirectiories = Directory.GetDirectories(platformDirectory);
			foreach (string dir in subDirectiories)
			{
				// get migrator platform library hasing migrator postfix
				string[] platformLibraries = Directory.GetFiles(dir, zalnotorMigratorLibraryMask);
				foreach (string platformLibrary in platformLibraries)
				{
                    // An assembly that cannot be loaded makes the exception escape to the caller;
                    // the map is reset first so the next lookup loads again.
                    Assembly platformAssembly = Assembly.LoadFrom(platformLibrary);
					// check is IMigratorPlatform interface supported by assembly types
					Type[] types = platformAssembly.GetTypes();
					foreach (Type type in types)
					{
						if ( type.GetInterface("IMigratorPlatform") != null )
						{
							IMigratorPlatform platform = (IMigratorPlatform) Activator.CreateInstance(type);
							// In local mode, only platforms that implement ILocalMigratorPlatform
							// are kept.
							if ( !MigratorPlatformsManager.m_OnlyLocalPlatform 
								 || platform == null 
								 || platform is ILocalMigratorPlatform)
							{
                                // When two platforms report the same PlatformID, the first one
                                // loaded is kept and the later ones are dropped without notice.
                                if ( !m_platformMap.Contains(platform.PlatformID) )
								{
									m_platformMap.Add(platform.PlatformID,platform);
								}
							}
						}
					}
				}
			}
			}
			catch
			{
				m_platformMap = null;
				throw;
			}
		}

		#endregion

		/// <summary>
		/// Get list of all migrator platforms
		/// </summary>
		/// <param name="platformList"> list of platform objects </param>
		/// <returns>number of platform</returns>
		public static int GetMigratorPlatforms(ArrayList platformList)
		{
			if ( m_platformMap == null )
			{
				InitMigratorPlatforms();
			}

			foreach (DictionaryEntry item in m_platformMap)
			{
				platformList.Add(item.Value);
			}

			return m_platformMap.Count;
		}

		/// <summary>
		/// Get platform object by platform id
		/// </summary>
		/// <param name="platformID"> platform id </param>
		/// <returns> migrator platform object </returns>
		public static IMigratorPlatform GetPlatformByID(string platformID)
		{
			if ( m_platformMap == null )
			{
				InitMigratorPlatforms();
			}

			// An unknown id returns null. A null id makes Hashtable throw ArgumentNullException.
			return (IMigratorPlatform) m_platformMap[platformID];
		}

		/// <summary>
		/// Get platform directory by platform id
		/// </summary>
		/// <param name="platformID"> platform id </param>
		/// <returns> platform directory </returns>
		public static string GetPlatformDirectoryByID(string platformID)
		{
			if ( m_platformMap == null )
			{
				InitMigratorPlatforms();
			}

			IMigratorPlatform platform = (IMigratorPlatform)m_platformMap[platformID];
			if (platform != null)
			{
                // The folder of the assembly that defines the platform's type.
                return Path.GetDirectoryName(platform.GetType().Assembly.Location);
			}

			return null;
		}
	}
}
