/*
 * Reads a web directory's settings from its properties. These are raw flag words and booleans
 * decoded from them by bit mask, application and redirect strings, custom errors, MIME mappings,
 * and the ASP.NET version found through its script maps. As a container it counts and enumerates
 * nested children whose KeyType is IISWebDirectory. It also builds the virtual directory, dummy
 * directory and web directory collections on its own provider and path. Each getter reads its
 * property anew on every access, and nothing is cached.
 */
namespace IISMigrTool.MigrationManagement.WebService.WebDirectory
{
	using System;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Diagnostics;
	using System.IO;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Summary description for CIISWebDirectory.
	/// </summary>
	public class CIISWebDirectory : BaseObjects.CIISContainer, MigrationCore.ManagerCore.WebCore.WebDirectory.IISWebDirectory
	{
		#region Constants

		/// <summary>
		/// Child key type for the public constructor; subclasses may supply another through the
		/// protected constructor.
		/// </summary>
		private const string c_iisWebDirectory = "IISWebDirectory";

		private const string m_dirBrowseFlags   = "DirBrowseFlags";
		private const string m_accessFlags      = "AccessFlags";
		private const string m_accessSSLFlags   = "AccessSSLFlags";
		private const string m_authFlags		= "AuthFlags";
		private const string m_dontLog			= "DontLog";
		private const string m_appPoolId		= "AppPoolId";
		private const string m_scriptMaps		= "ScriptMaps";
		private const string m_mimeMap			= "MIMEMap";
		private const string m_appRootAttr		= "AppRoot";
		private const string m_httpErrors       = "HttpErrors";
		private const string m_httpRedirect     = "HttpRedirect";

		/// <summary>
		/// Masks used by the boolean getters. The two browse bits apply to DirBrowseFlags,
		/// AccessSSL applies to AccessSSLFlags, AuthAnonymous applies to AuthFlags, and the rest
		/// apply to AccessFlags.
		/// </summary>
		private const uint m_bmEnableDirBrowsing = 0x80000000;
		private const uint m_bmEnableDefaultDoc  = 0x40000000;
		private const uint m_bmAccessWrite       = 0x00000002;
		private const uint m_bmAccessRead        = 0x00000001;
		private const uint m_bmAccessSource      = 0x00000010;
		private const uint m_bmAccessExecute     = 0x00000004;
		private const uint m_bmAccessScript      = 0x00000200;
		private const uint m_bmAccessSSL		 = 0x00000008;
		private const uint m_bmAuthAnonymous     = 0x00000001;

		#endregion COnstants

		/// <summary>
		/// Dispatch interface to which each MIMEMap entry is cast, so Extension and MimeType can be
		/// read by DispId.
		/// </summary>
		[System.Runtime.InteropServices.GuidAttribute("9036B027-A780-11D0-9B3D-0080C710EF95")]
		[System.Runtime.InteropServices.TypeLibTypeAttribute((short)(System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable | System.Runtime.InteropServices.TypeLibTypeFlags.FDual))]
		[ComImport]
		private interface IISMimeType	{
            [DispId(4)]
            string MimeType
            {
                [DispId(4)]
                [return: MarshalAs(UnmanagedType.BStr)]
                get;
                [DispId(4)]
                [param: In, MarshalAs(UnmanagedType.BStr)]
                set;
            }
            [DispId(5)]
            string Extension
            {
                [DispId(5)]
                [return: MarshalAs(UnmanagedType.BStr)]
                get;
                [DispId(5)]
                [param: In, MarshalAs(UnmanagedType.BStr)]
                set;
            }
		}

		public CIISWebDirectory(MigrationCore.ProviderCore.IISProvider provider, string path) : base(provider, path, c_iisWebDirectory)
		{
		}

		protected CIISWebDirectory(MigrationCore.ProviderCore.IISProvider provider, string path, string childKeyType) : base(provider, path, childKeyType)
		{
		}
		#region IISWebDirectory Members

		public int DirBrowseFlags
		{
			get
			{
				return (int)GetPropertyValue(m_dirBrowseFlags, 0);
			}
		}

		public int AccessFlags
		{
			get
			{
				return (int)GetPropertyValue(m_accessFlags, 0);
			}
		}

		public int AccessSSLFlags
		{
			get
			{
				return (int)GetPropertyValue(m_accessSSLFlags, 0);
			}
		}

		public int AuthFlags
		{
			get
			{
				return (int)GetPropertyValue(m_authFlags, 0);
			}
		}
		public bool DontLog
		{
			get
			{
				// Returns false when the DontLog property is absent instead of reading it.
				return this.IsPropertyExists(m_dontLog) ? ((bool)this.GetPropertyValue(m_dontLog, 0)) : false;
			}
		}
		public bool AccessRead
		{
			get
			{
				return ((this.AccessFlags & m_bmAccessRead) != 0);
			}
		}

		public bool AccessSource
		{
			get
			{
				return ((this.AccessFlags & m_bmAccessSource) != 0);
			}
		}

		public bool AccessWrite
		{
			get
			{
				return ((this.AccessFlags & m_bmAccessWrite) != 0);
			}
		}

		public bool AccessScript
		{
			get
			{
				return ((this.AccessFlags & m_bmAccessScript) != 0);
			}
		}

		public bool AccessExecute
		{
			get
			{
				return ((this.AccessFlags & m_bmAccessExecute) != 0);
			}
		}

		public bool AccessSSL
		{
			get
			{
				return ((this.AccessSSLFlags & m_bmAccessSSL) != 0);
			}
		}

		public bool AuthAnonymous
		{
			get
			{
				return ((this.AuthFlags & m_bmAuthAnonymous) != 0);
			}
		}

		public bool EnableDirBrowsing
		{
			get
			{
				// The int flag word is widened to long for the uint mask, so a set high bit still
				// tests true: DirBrowseFlags -2147483648 (0x80000000) gives true here.
				return ((this.DirBrowseFlags & m_bmEnableDirBrowsing) != 0);
			}
		}

		public bool EnableDefaultDoc
		{
			get
			{
				return ((this.DirBrowseFlags & m_bmEnableDefaultDoc) != 0);
			}
		}

		public string AppRoot
		{
			get
			{
				return (string)this.GetPropertyValue(m_appRootAttr, 0);
			}
		}

		public string AppPoolId
		{
			get
			{
				return (string)this.GetPropertyValue(m_appPoolId, 0);
			}
		}

		public string HttpRedirect
		{
			get
			{
				return (string)this.GetPropertyValue(m_httpRedirect, 0);
			}
		}

		public Version AspNetVersion
		{
			get
			{
				// Walks ScriptMaps in order and returns the file version of the first processor
				// whose file name is exactly aspnet_isapi.dll, a case-sensitive match. Entries
				// whose cast, parsing or version read throws are skipped, and null means none
				// matched. Example: ".aspx,<dir>\aspnet_isapi.dll,1" yields the processor
				// "<dir>\aspnet_isapi.dll".
				int scriptMapsCount = GetPropertyValueCollectionCount(m_scriptMaps);
				string smValue = string.Empty;

                for (int i = 0; i < scriptMapsCount; i++)
				{
					try
					{
						smValue = String.Empty;
						smValue = (string)GetPropertyValue(m_scriptMaps, i);
						string processor = this.getScriptProcessor(smValue);
						
						if (System.IO.Path.GetFileName(processor) != "aspnet_isapi.dll")
						{
							continue;
						}

                        // GetVersionInfo throws if the file is missing, and the catch turns that
                        // into skipping this entry.
                        FileVersionInfo processorVersion = FileVersionInfo.GetVersionInfo(processor);
						return new Version(processorVersion.FileMajorPart, processorVersion.FileMinorPart, processorVersion.FileBuildPart, processorVersion.FilePrivatePart);
					}
					catch 
					{
						continue;
					}
				}

				return null;
			}
		}

		public string[] CustomErrors
		{
			get
			{
				ArrayList errors = new ArrayList();

				int customErrors = GetPropertyValueCollectionCount(m_httpErrors);
				for(int i = 0; i < customErrors; i++)
				{
					errors.Add(GetPropertyValue(m_httpErrors, i));
				}
			
				// ToArray(typeof(string)) requires every HttpErrors value to be a string; with no
				// values it returns an empty array.
				return (string[])errors.ToArray(typeof(string));;
			}
		}

		/// <summary>
		/// Получить информацию о MIME-типах, правила для которых описаны в 
		/// директории. 
		/// </summary>
		public StringDictionary MIMETypes
		{
			get
			{
				StringDictionary MIMETypes = new StringDictionary();
			
				int mimeCount = GetPropertyValueCollectionCount(m_mimeMap);

				for(int i = 0; i < mimeCount; i++)
				{
					// StringDictionary stores keys in lower case and Add throws on a repeated key,
					// so ".txt" and ".TXT" in one MIMEMap make this getter fail.
					IISMimeType mimeType = (IISMimeType)GetPropertyValue(m_mimeMap, i);
					MIMETypes.Add(mimeType.Extension, mimeType.MimeType);
				}

				return MIMETypes;
			}
		}

		#endregion

		#region IISVirtualDir Members

		public MigrationCore.ManagerCore.WebCore.WebVirtualDirs.IISWebVirtualDirs GetWebVirtualDirs()
		{
			// Each call builds a new collection over this directory's provider and path; none is
			// cached.
			return new IISMigrTool.MigrationManagement.WebService.VirtualDirs.CIISWebVirtualDirs(this.Provider, this.Path);
		}
		public MigrationCore.ManagerCore.WebCore.DummyVirtualDir.IISDummyVirtualDirs GetDummyVirtualDirs()
		{
			return new IISMigrTool.MigrationManagement.WebService.DummyVirtualDir.CIISDummyVirtualDirs(this.Provider, this.Path);
		}

		public MigrationCore.ManagerCore.WebCore.WebDirectory.IISWebDirectories GetWebDirectories()
		{
			return new CIISWebDirectories(this.Provider, this.Path);
		}

		private string getScriptProcessor(string scriptMap)
		{
			// The processor is the second comma-separated field. With fewer than two fields the
			// empty result has no file name, so AspNetVersion skips the entry.
			string[] chunks = scriptMap.Split(",".ToCharArray());
			if (chunks.Length < 2)
			{
				return String.Empty;
			}

			return chunks[1];
		}

		#endregion
	}
}
