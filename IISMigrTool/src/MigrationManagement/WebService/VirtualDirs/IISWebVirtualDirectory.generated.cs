/*
 * Exposes one virtual directory: it reads a few named properties and calls named methods on the
 * underlying node, and it can also act as a container of nested virtual directories. Property
 * getters read index 0 of the named property through GetPropertyValue. The app methods pack their
 * arguments into an object array in declared order and pass it with the method name to Invoke.
 * Path and provider come from CIISWebDirectory, which also receives the IIsWebVirtualDir key type
 * used to pick children.
 */
namespace IISMigrTool.MigrationManagement.WebService.VirtualDirs
{
  using System;
  using System.IO;
  using IISMigrTool.MigrationCore.BaseCore;
  using IISMigrTool.MigrationCore.ProviderCore;
  using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs;
  using IISMigrTool.MigrationManagement.WebService.WebDirectory;

	public  class CIISWebVirtualDir: IISMigrTool.MigrationManagement.WebService.WebDirectory.CIISWebDirectory,IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs.IISWebVirtualDir,IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs.IISWebVirtualDirs
  { 
    private const  string WEB_DIR_KEY_TYPE = "IIsWebVirtualDir";
	
    public CIISWebVirtualDir(IISProvider provider, String  path):base(provider, path, WEB_DIR_KEY_TYPE) {}
		/// <summary>
		/// Rewraps the base enumerator's current child, so enumerating this directory yields
		/// CIISWebVirtualDir objects.
		/// </summary>
		public object Current 
		 { get {
		 	IISObject iisObj = (IISObject)base.Current;
		 	return 	new CIISWebVirtualDir(iisObj.Provider,iisObj.Path);
		 }
		}

		/// <summary>
		/// Reads the property named Path, which is separate from the node Path this wrapper was
		/// built with.
		/// </summary>
		public  string DataPath  
		{  get {
         	// A null value passes through the cast, while a non-string value throws
         	// InvalidCastException.
         	return (string)GetPropertyValue("Path",0); 
        }  
		}

		public  string UNCPassword  
		{  get {
         	return (string)GetPropertyValue("UNCPassword",0); 
        }  
		}

		public  string UNCUserName  
		{  get {
         	return (string)GetPropertyValue("UNCUserName",0); 
        }  
		}

        public IISWebVirtualDir GetWebVirtualDir( int index)
		{ 
			IISObject iisObj = GetObject( index );
			return new CIISWebVirtualDir( iisObj.Provider, iisObj.Path );
		}

		public void appCreate ( bool InProcFlag ) 
		 {
			String methodName = "appCreate";
			// The array length and element order must match what the invoked method expects; the
			// bool is boxed as it is.
			Object [] parameters = new Object[1];
			parameters[0] = InProcFlag;
			Invoke ( methodName, parameters );
      }

		public void appCreate2 ( long AppMode ) 
		 {
			String methodName = "appCreate2";
			Object [] parameters = new Object[1];
			// The long is boxed as Int64, so the target receives a 64-bit value.
			parameters[0] = AppMode;
			Invoke ( methodName, parameters );
      }

		public void AppCreate3 ( long appMode,  string AppPoolName,  bool bCreate ) 
		 {
			String methodName = "AppCreate3";
			// Arguments go in signature order: mode, pool name, then the create flag.
			Object [] parameters = new Object[3];
			parameters[0] = appMode;
			parameters[1] = AppPoolName;
			parameters[2] = bCreate;
			Invoke ( methodName, parameters );
      }

		public void AppDelete ( bool Recursive ) 
		 {
			String methodName = "AppDelete";
			Object [] parameters = new Object[1];
			parameters[0] = Recursive;
			Invoke ( methodName, parameters );
      }

		public void AppUnload ( bool Recursive ) 
		 {
			String methodName = "AppUnload";
			Object [] parameters = new Object[1];
			parameters[0] = Recursive;
			Invoke ( methodName, parameters );
      }

		public void AppDisable ( bool Recursive ) 
		 {
			String methodName = "AppDisable";
			Object [] parameters = new Object[1];
			parameters[0] = Recursive;
			Invoke ( methodName, parameters );
      }

		public void AppEnable ( bool Recursive ) 
		 {
			String methodName = "AppEnable";
			Object [] parameters = new Object[1];
			parameters[0] = Recursive;
			Invoke ( methodName, parameters );
      }

		public uint AppGetStatus (  ) 
		 {
			String methodName = "AppGetStatus";
			Object [] parameters = new Object[0];
			// Unboxing needs Invoke to return a boxed uint exactly; any other numeric type or a
			// null result throws.
			return  (uint) Invoke ( methodName, parameters );
      }

		public void  AspAppRestart (  ) 
		 {
			String methodName = "AspAppRestart";
			// Methods without arguments still pass an empty array rather than null.
			Object [] parameters = new Object[0];
			Invoke ( methodName, parameters );
      }
  }
}
