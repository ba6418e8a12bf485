using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Reflection;

using ForeignMigratorCore;
namespace ForeignMigratorCore
{
	///<summary>
	///</summary>
	public class MigratorRestoreManager
	{
		/// <summary>
		/// Имя постфикса в имени загружаемых библиотек
		/// </summary>
		public const string MigratorRestorePostfix = "Restore";

		/// <summary>
		/// Получает список ресторов для заданной версии плесковских таблиц
		/// </summary>
		/// <param name="restoreVersion">Версии поиска</param>
		/// <returns>Массив ресторов</returns>
		public static IMigratorRestore[] GetRestoreManagers (Version restoreVersion)
		{
			// Each call rescans the work directory and loads the matching assemblies again, so
			// callers that need several managers should keep the returned array rather than call
			// again.
			if (restoreVersion == null)
				throw new ArgumentNullException ("restoreVersion");

			// Create a new Restore Managers
			ArrayList restores = new ArrayList();
			IMigratorRestore restore;
			// One instance is created for every type implementing IMigratorRestore, so a single
			// assembly may contribute several managers; an empty array comes back when nothing
			// matches.
			foreach(Assembly restoreAssembly in GetRestoreAssemblies(restoreVersion))
			{
				// A failure in one assembly is logged and skipped, but managers already created
				// from that assembly before the failure stay in the list.
				try {
					foreach(Type trnType in restoreAssembly.GetTypes())
					{
						// Check whether our class implements IMigratorRestore interface.
						if (trnType.GetInterface("IMigratorRestore") != null && !trnType.IsAbstract)
						{
							// Implementing types need a public parameterless constructor; an
							// abstract class or an interface that inherits IMigratorRestore is
							// skipped.
							restore = (IMigratorRestore)Activator.CreateInstance(trnType);
							restores.Add(restore);
						}
					}
				} catch(Exception err)
				{Logger.Logger.Error("MigratorRestoreManager::GetRestoreManagers Error:" + err.ToString());}
			}
			// ToArray with an element type yields a typed array, so the cast to IMigratorRestore[]
			// holds.
			return (IMigratorRestore[])restores.ToArray(typeof(IMigratorRestore));
		}

		/// <summary>
		/// Получает Рестор для заданных Идентификатора формата дампа и Версии плесковских таблиц
		/// </summary>
		/// <param name="restoreVersion">Версии плесковских таблиц используемые системой</param>
		/// <param name="dumpFormatId">Идентификатор формата дампа</param>
		/// <param name="dumpFormatVersion">Версия формата дампа</param>
		/// <returns>Рестор</returns>
		public static IMigratorRestore GetRestoreManager (Version restoreVersion, string dumpFormatId, Version dumpFormatVersion)
		{
			// All three arguments are required; the search never treats null as a wildcard.
			if (restoreVersion == null)
				throw new ArgumentNullException ("restoreVersion");
			if (dumpFormatId == null)
				throw new ArgumentNullException ("dumpFormatId");
			if (dumpFormatVersion == null)
				throw new ArgumentNullException ("dumpFormatVersion");

            ForeignMigratorCore.Logger.Logger.Info(string.Format("MigratorRestoreManager::GetRestoreManager start seek Restore Manager for DumpFormatId ({0}), Version ({1})", dumpFormatId, dumpFormatVersion));
			// The first manager whose IsDumpFormatSupported returns true wins, so the order of
			// assemblies from GetRestoreAssemblies and of types within each assembly decides
			// between overlapping managers.
			foreach(Assembly restoreAssembly in GetRestoreAssemblies(restoreVersion))
			{
                ForeignMigratorCore.Logger.Logger.Info(string.Format("MigratorRestoreManager::GetRestoreManager lookup assembly ({0})", restoreAssembly.FullName));

				try {
					foreach(Type trnType in restoreAssembly.GetTypes())
					{
						// Check whether our class implements IMigratorRestore interface.
						if (trnType.GetInterface("IMigratorRestore") != null && !trnType.IsAbstract)
						{
							// Managers rejected by IsDumpFormatSupported are created and then
							// dropped, so constructors should have no side effects.
							IMigratorRestore restore = (IMigratorRestore)Activator.CreateInstance(trnType);

							if (restore.IsDumpFormatSupported(dumpFormatId, dumpFormatVersion))
							{
                                ForeignMigratorCore.Logger.Logger.Info(string.Format("MigratorRestoreManager::GetRestoreManager got Restore Manager for DumpFormatId ({0}), Version ({1}) : ({2})", dumpFormatId, dumpFormatVersion, restoreAssembly.FullName));
								return restore;
							}
						}
					}
				} catch(Exception err)
				{Logger.Logger.Error("MigratorRestoreManager::GetRestoreManager Error:" + err.ToString());}
			}
			// Null means no loaded manager accepted the format and version, including the case
			// where every assembly failed to load.
			return null;
		}
		
		/// <summary>
		/// Returns only assemblies that contain at least one IMigratorRestore type; files that fail
		/// to load are logged and left out.
		/// </summary>
		public static Assembly [] GetRestoreAssemblies(Version restoreVersion)
		{
			if(restoreVersion == null)
				throw new ArgumentNullException("restoreVersion");

			ArrayList restoreAssemblies = new ArrayList();

			// Load all Restore DLLs
			string workDir = MigratorConfig.WorkDirectory;
			// MigratorConfig must be initialised before any restore lookup, otherwise this throws
			// instead of searching the current directory.
			if (workDir == null)
				throw new InvalidOperationException("Migrator configuration does not initialized");

			if (!Directory.Exists(workDir))
				throw new DirectoryNotFoundException(String.Format("Migrator work directory '{0}' does not exist.", workDir));
			
			// The {0} placeholder is kept in the pattern and is left for
			// AssemblyLoader.GetAsseblyFilesByVersion to fill from restoreVersion, so the name
			// must contain the "Restore" postfix followed by the version text.
			string restoreFilePattern = "*" + MigratorRestorePostfix + "{0}*.dll";
			string [] files = AssemblyLoader.GetAsseblyFilesByVersion(workDir, restoreFilePattern, restoreVersion);

			foreach (string file in files)
			{
				try {
					Assembly restoreAssembly = AssemblyLoader.LoadAssembly(file);
                    Logger.Logger.Info(string.Format("MigratorRestoreManager::GetRestoreAssemblies assembly ({0})", restoreAssembly.FullName));
					foreach(Type trnType in restoreAssembly.GetTypes())
					{
						if (trnType.GetInterface("IMigratorRestore") != null)
						{
							restoreAssemblies.Add(restoreAssembly);
							// One matching type is enough to keep the assembly; the break stops it
							// being added twice.
							break;
						}
					}
				} catch(Exception err)
				{Logger.Logger.Error("MigratorRestoreManager::GetRestoreAssemblies Error:" + err.ToString());}
			}
			
			return (Assembly[])restoreAssemblies.ToArray(typeof(Assembly));
		}

    }
}

namespace ForeignMigratorCore
{
	/// <summary>
	/// Summary description for MigratorTransformersManager.
	/// </summary>
	public class MigratorTransformersManager
	{
		/// <summary>
		/// Постфикс трансформера.
		/// </summary>
		public const string MigratorTransformerSuffix = "Transform";
		
		/// <summary>
		/// Загружает трансформеры в таблицу из директории, указанной в конфигурации, по маске имени.
		/// Ключ - идентификатор формата, значение - список трансформеров, поддерживающих формат.
		/// </summary>
		private static void ReadTransformers()
		{
			// Unlike restore lookup, transformers come from a separate directory and a missing
			// directory yields an empty map rather than an exception.
			string transfoDir = MigratorConfig.TransformersDirectory;
			if (transfoDir == null)
				throw new InvalidOperationException("Migrator configuration does not initialized");
			
			// The map is reused and cleared on reload, so references held to it by callers see the
			// reset.
			if (m_transformersMap == null)
				m_transformersMap = new Hashtable();
			else
				m_transformersMap.Clear();

			if (!Directory.Exists(transfoDir))
				return;

			string trnPattern = String.Format("*{0}*.dll", MigratorTransformerSuffix);
			// A transformer assembly that fails to load is logged and skipped, so the rest of the
			// scan continues.
			string[] transformers = Directory.GetFiles(transfoDir, trnPattern);

			foreach (string transformerFile in transformers)
			{
				try {
				Assembly transformerAssembly = AssemblyLoader.LoadAssembly(transformerFile);
				Logger.Logger.Info(string.Format("MigratorTransformersManager::ReadTransformers assembly=({0})", transformerAssembly.FullName));
				foreach(Type trnType in transformerAssembly.GetTypes())
				{
					// Check whether our class implements IDumpTransformer interface.
					if (trnType.GetInterface("IDumpTransformer") != null)
					{
						//Instantiate the trnType class
                        IDumpTransformer transformer = (IDumpTransformer) Activator.CreateInstance(trnType);
						// A null format list skips the transformer; it is registered once under
						// every format it reports, sharing one instance.
						string[] formats = transformer.GetSupportedFormats();
						if (formats != null)
						{
							foreach(string formatID in formats)
							{
								// Hashtable.Add throws on a duplicate key, hence the Contains
								// check before creating a format's list.
								if (!m_transformersMap.Contains(formatID))
								{
									Logger.Logger.Info(string.Format("MigratorTransformersManager::ReadTransformers found transformer for format ({0})", formatID));
									m_transformersMap.Add(formatID, new ArrayList());
								}
								
								ArrayList transformersList = (ArrayList)m_transformersMap[formatID];
								transformersList.Add(transformer);
							}
						}
					} //if IDumpTransformer
				} //foreach trnType
				} catch(Exception err)
				{Logger.Logger.Error("MigratorTransformersManager::ReadTransformers Error:" + err.ToString());}
			} //end /foreach assembly.dll
		}
		
		/// <summary>
		/// Загружает трансформер, соответствующтй формату дампа и версии плесковских таблиц
		/// </summary>
		/// <param name="formatID">Идентификатор формата, для которого нужно получить трансфлормер</param>
		/// <param name="formatVersion">Версия формата</param>
		/// <returns></returns>
		public static IDumpTransformer GetTransformer(string formatID, Version formatVersion)
		{
			if (formatID == null)
				throw new ArgumentNullException("formatID");
			if (formatVersion == null)
				throw new ArgumentNullException("formatVersion");
			
			Logger.Logger.Info(string.Format("MigratorTransformersManager::GetTransformer try to get transformer for format ({0}), version ({1})", formatID, formatVersion));
			
			// The map is built once on first use and cached in a static field; later changes to
			// the transformers directory are not picked up, and concurrent first calls are not
			// synchronised.
			if(m_transformersMap == null)
				ReadTransformers();

			// A format never reported by any transformer returns null immediately, while a
			// reported format with no version match also returns null further down.
			if(!m_transformersMap.Contains(formatID))
			{
				Logger.Logger.Error(string.Format("MigratorTransformersManager::GetTransformer could not find transformer for format ({0})", formatID));
				return null;
			}

			Logger.Logger.Info(string.Format("MigratorTransformersManager::GetTransformer. DefaultZalnotorVersion is ({0})", MigratorConfig.DefaultZalnotorVersion));

			ArrayList trns = (ArrayList)m_transformersMap[formatID];
			foreach (IDumpTransformer trn in trns)
			{
				Logger.Logger.Info(string.Format("MigratorTransformersManager::GetTransformer. Lookup transformer ({0}) in assembly ({1})", trn.GetType().FullName, trn.GetType().Assembly.FullName));

				// GetSupportedZalnotorVersions is called before the null check of supportedVersions,
				// and only supportedVersions is checked for null.
				Version[] supportedVersions = trn.GetSupportedVersion(formatID);
				Version[] supportedZalnotorVersions = trn.GetSupportedZalnotorVersions();
				if(supportedVersions != null)
				{
					foreach (Version ver in supportedVersions)
					{
						// Version defines ==, so this compares all components by value; 1.0 and
						// 1.0.0 are unequal because the unset build component is -1.
						if (formatVersion == ver)
						{
							foreach(Version zalnotorVer in supportedZalnotorVersions)
							{
								Logger.Logger.Debug(string.Format("MigratorTransformersManager::GetTransformer. Transformer supports ZalnotorVersion ({0})", zalnotorVer));
								// Only major and minor are compared, so a transformer declaring
								// 8.1 matches a default version of 8.1.2; ToString(2) needs both
								// components set.
								if (zalnotorVer.ToString(2) ==
									MigratorConfig.DefaultZalnotorVersion.ToString(2))
								{
									Logger.Logger.Debug("Transformer selected", trn.GetType().ToString());
									return trn;
								}
							}
						}
					}
				}
			}
			// Null here means transformers for the format exist but none matches both the format
			// version and the configured Zalnotor version.
			return null;
		}

		// key = format id, value = array list of transformers
		private static Hashtable m_transformersMap = null;
	}
}

namespace ForeignMigratorCore
{
	public class mime_type
	{
		public mime_type() {}
		public string extension = null;
		public string content_type = null;
	}
}

namespace ForeignMigratorCore
{
	/// <summary>
	/// Summary description for ResString.
	/// </summary>
	public class ResString
	{
		protected ResString() {}

		/// <summary>
		/// The manager is stored statically, so switching it affects every ResString instance; the
		/// ref modifier only passes the reference in.
		/// </summary>
		public static void SwitchResManager (ref System.Resources.ResourceManager mng)
		{
			m_rs = mng;
		}
		public string LoadString(string resId)
		{
			// Without a resource manager the identifier itself is returned as the text, so lookups
			// never fail at this point.
			if (m_rs == null)
				return resId;

			return m_rs.GetString(resId);
		}

		static private System.Resources.ResourceManager m_rs = null;
				
	}
}

namespace ForeignMigratorCore
{
	public class virtual_directory
	{
		public virtual_directory() {}
	
		public string name = null;
		public string path = null;
		public string virtPath = null;
		/// <summary>
		/// Flags are kept as the strings "true" and "false" rather than bool, and the defaults
		/// allow read, script and execute but not write or directory browsing.
		/// </summary>
		public string accessRead = "true";
		public string accessWrite = "false";
		public string accessScript = "true";
		public string accessExecute = "true";
		public string accessSource = "false";
		public string enableDirBrowsing = "false";
		public string dontLog = "false";
		public string appCreate = "true";
		public string enableDefaultDoc = "true";
		/// <summary>
		/// Default documents form one comma-separated list in this order.
		/// </summary>
		public string defaultDoc = "at_domains_index.html,Index.html,Index.htm,Index.cfm,Index.shtml,Index.php,Index.php3,Index.asp,Index.aspx,Default.htm,Default.asp,Default.aspx";
		public string aspEnableParentPaths = "false";
		public string aspExecuteInMTA = "false";
		public string authAnonimous = "true";
		public string requireSSL = "false";
		public string scriptMaps = "";
		public string editable = "true";
		public string redirect = null;
		public string redirectToExactURL = null;
	}
}
