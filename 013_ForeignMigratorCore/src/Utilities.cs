using System;

namespace ForeignMigratorCore {
	/// <summary>
	/// Set of methods for working with framework structures.
	/// </summary>
	public sealed class Utilities {
		/// <summary>
		/// Gets instance of <see cref="Type"/> by assembly qualified name.
		/// </summary>
		/// <param name="asmQualifiedName">Assembly qualified name of type.</param>
		/// <returns>Instance of <see cref="Type"/> if assembly and type was loaded, otherwise null.</returns>
		public static Type GetTypeByAssemblyQualifiedName(string asmQualifiedName) {
			return GetTypeByAssemblyQualifiedName( asmQualifiedName, false );
		}
		/// <summary>
		/// Gets instance of <see cref="Type"/> by assembly qualified name.
		/// </summary>
		/// <param name="asmQualifiedName">Assembly qualified name of type.</param>
		/// <param name="throwOnError">Indicates thrown exception if instance of type was not founded.</param>
		/// <returns>Instance of <see cref="Type"/> if assembly and type was loaded, otherwise null or <see cref="Exception"/>.</returns>
		public static Type GetTypeByAssemblyQualifiedName( string asmQualifiedName, bool throwOnError ) {
			if (asmQualifiedName == null || asmQualifiedName == String.Empty ) {
				if ( throwOnError )
					throw new ArgumentNullException( "asmQualifiedName" );
				return null;
			}

			//Check existance for mscorlib types firstly then try to get another types.
			Type resultType = Type.GetType( asmQualifiedName, false );
			if ( resultType != null )
				return resultType;

			// The string is split on every comma: the first part is the type name and the second
			// the assembly simple name, so version and culture parts are ignored. Generic names
			// containing commas are split wrongly.
			string[] splitType = asmQualifiedName.Split( new char[] { ',' } );
			string typeName = splitType[0].Trim();

			if ( splitType.Length < 2) {
				if ( throwOnError )
					throw new ArgumentException("Invalid type qualified format.");
				return null;
			}

			string asmName = splitType[1].Trim();
			
			//Find aleready loaded asembly.
			System.Reflection.Assembly loadedAsm = null; 
			// Only assemblies already loaded are searched, matching simple names without regard to
			// case; nothing new is loaded.
			foreach( System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				if ( string.Compare( assembly.GetName().Name, asmName, true ) == 0 ) {
					loadedAsm = assembly;
					break;
				}
			}

			//Fail if assembly is not loaded
			if ( loadedAsm == null ) {
				if ( throwOnError )
					throw new ArgumentException( ":Cannot load '{0}' assembly.", splitType[1] );
				return resultType;
			}
			
			// With throwOnError false, a type missing from the found assembly gives null.
			resultType = loadedAsm.GetType( typeName, throwOnError );
			return resultType;
		}
	}
}
