using System;

namespace ForeignMigratorCore
{
	public sealed class Utilities
	{
		/// <summary>
		/// Loads the specified type, based on the passed name.
		/// </summary>
		/// <param name="asmQualifiedName">
		/// String. The type to load. Must be in the form of
		/// "TypeName, AssemblyName", such as
		/// "SampleNamespace.SampleType, SampleAssembly". Typically
		/// assembly name is un-necessary.
		/// </param>
		/// <returns>A System.Type, based on the passed name type.</returns>
		public static Type GetTypeByAssemblyQualifiedName(string asmQualifiedName)
		{
			return GetTypeByAssemblyQualifiedName(asmQualifiedName, false);
		}

		/// <summary>
		/// Loads the specified type, based on the passed name.
		/// </summary>
		/// <param name="asmQualifiedName">
		/// String. The type to load. Must be in the form of
		/// "TypeName, AssemblyName", such as
		/// "SampleNamespace.SampleType, SampleAssembly". Typically
		/// assembly name is un-necessary.
		/// </param>
		/// <param name="throwOnError">Execption raises on error if true.</param>
		/// <returns>A System.Type, based on the passed name type.</returns>
		public static Type GetTypeByAssemblyQualifiedName(
			string asmQualifiedName, bool throwOnError)
		{
			// Pre condition(s)
			if (asmQualifiedName == null || asmQualifiedName == String.Empty)
			{
				if (throwOnError)
					throw new ArgumentNullException("asmQualifiedName");
				else
					return null;
			}

			// Attempt to load type using default assembly
			Type t = Type.GetType(asmQualifiedName, false, true);
			// The one-argument Type.GetType search covers the calling assembly and mscorlib,
			// ignoring case; failing that, the name is split by hand below.
			if (t != null)
				return t;

			// Failed to load using default assembly; try to load type
			// using provided assembly information
			string cpAsmQualifiedName = asmQualifiedName;
			// Only the first two comma-separated parts are used, so version and key tokens after
			// the assembly name are ignored; "A.B, Asm, Version=1.0" looks for assembly "Asm".
			string[] nmArray = cpAsmQualifiedName.Split(new char[] { ',' });
			string typeName = nmArray[0].Trim();
			if (nmArray.Length < 2)
			{
				if (throwOnError)
					throw new ArgumentException("Invalid type qualified format.");
				else
					return null;
			}
			string assemblyName = nmArray[1].Trim();

			// Search for assembly with specified name inside the
			// current application domain
			System.Reflection.Assembly targetAsm = null;
			System.Reflection.Assembly[] asmArray =
				System.AppDomain.CurrentDomain.GetAssemblies();
			foreach (System.Reflection.Assembly asm in asmArray)
			{
				// Only assemblies already loaded in the current domain are searched; nothing is
				// loaded from disk here.
				if (String.Compare(asm.GetName().Name, assemblyName, true) == 0)
				{
					targetAsm = asm;
					break;
				}
			}

			// When the assembly is missing and throwOnError is false, the result is still null
			// from the first lookup.
			if (targetAsm == null)
				if (throwOnError)
					throw new ArgumentException(
						":Cannot load '{0}' assembly.", nmArray[1]);

			// Consult asssambly for establishing desired type
			if (targetAsm != null)
				t = targetAsm.GetType(typeName, throwOnError);

			return t;
		}
	}
}
