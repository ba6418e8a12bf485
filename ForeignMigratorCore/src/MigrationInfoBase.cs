/*
 * Reports migration statistics to a remote XML-RPC service. Send first asks Validate whether the
 * final state calls for a report, then getAssembly builds, once per process, a proxy interface
 * with CodeDOM and compiles it to disk against the XML-RPC.NET library loaded from the work
 * directory. Send fills two XmlRpcStruct objects through reflection, one from GetServerInfo and
 * one from the migration info, makes a proxy with XmlRpcProxyGen, calls it, and logs what was sent
 * and the reply. The three static fields are set only inside getAssembly, so Send must call it
 * before it reads m_namespace or m_xmlRpcNET.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.CSharp;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Отсылает статистику о миграции по XML-RPC.
	/// </summary>
	public class MigrationInfoBase
	{
		/// <summary>
		/// Конструктор класса.
		/// </summary>
		public MigrationInfoBase()
		{
		}

		/// <summary>
		/// Возвращает сборку с интерфейсом XML-RPC прокси, при необходимости компилируя её.
		/// </summary>
		/// <returns>Сборка с интерфейсом IMigrationInfo.</returns>
		private Assembly getAssembly()
		{
			// The cache is static, so only the first successful call per process compiles. A
			// failed call leaves m_assembly null, so the next call tries again.
			if( null == m_assembly )
			{
				// ServicePointManager.CertificatePolicy applies to the whole process, not just
				// this service. MyPolicy accepts a certificate only when no problem is reported.
				ServicePointManager.CertificatePolicy = new MyPolicy();

				string xmlRpcPath = Path.Combine( MigratorConfig.WorkDirectory, "XmlRpcNET.dll" );
				string outputName = "migrationInfoDlld2050698-adac-49ea-8bd8-340e64339c3a.dll";
				string outputPath = Path.Combine( MigratorConfig.WorkDirectory, outputName );
				// A stale output file is removed before compiling. If that file is locked, Delete
				// throws, and Send's catch handles the error.
				if( File.Exists( outputPath ) )
					File.Delete( outputPath );

				// XML-RPC.NET is not referenced at build time, so its types are looked up by their
				// full names in the loaded assembly.
				m_xmlRpcNET = AppDomain.CurrentDomain.Load( AssemblyName.GetAssemblyName( xmlRpcPath ) );
				Type structType = m_xmlRpcNET.GetType( "CookComputing.XmlRpc.XmlRpcStruct" );

				CodeCompileUnit unit = new CodeCompileUnit();
				m_namespace = "IMigrationInfoNameSpace";
				CodeNamespace codeNamespace = new CodeNamespace( m_namespace );
				codeNamespace.Imports.Add( new CodeNamespaceImport( "System" ) );
				codeNamespace.Imports.Add( new CodeNamespaceImport( "CookComputing.XmlRpc" ) );

				CodeTypeDeclaration proxyInterface = new CodeTypeDeclaration( "IMigrationInfo" );
				proxyInterface.IsInterface = true;
				proxyInterface.TypeAttributes = TypeAttributes.Public | TypeAttributes.Interface;

				CodeAttributeDeclaration urlAttribute = new CodeAttributeDeclaration();
				urlAttribute.Name = "CookComputing.XmlRpc.XmlRpcUrl";
				// XmlRpcProxyGen reads the endpoint from this attribute on the interface. Changing
				// GetURL only takes effect at the next compile.
				urlAttribute.Arguments.Add( new CodeAttributeArgument( new CodePrimitiveExpression( GetURL() ) ) );
				proxyInterface.CustomAttributes.Add( urlAttribute );

				CodeMemberMethod reportMethod = new CodeMemberMethod();
				reportMethod.Name = "reportMigration";
				reportMethod.ReturnType = new CodeTypeReference( structType );
				reportMethod.Attributes = MemberAttributes.Public | MemberAttributes.Abstract;

				CodeAttributeDeclaration methodAttribute = new CodeAttributeDeclaration();
				methodAttribute.Name = "CookComputing.XmlRpc.XmlRpcMethod";
				methodAttribute.Arguments.Add( new CodeAttributeArgument( new CodePrimitiveExpression( "pkp13.reportMigration" ) ) );
				reportMethod.CustomAttributes.Add( methodAttribute );

				// The parameter order here must match the argument array in Send: login, password,
				// key number, server struct, migration struct.
				reportMethod.Parameters.Add( new CodeParameterDeclarationExpression( new CodeTypeReference( typeof( string ) ), "productLogin" ) );
				reportMethod.Parameters.Add( new CodeParameterDeclarationExpression( new CodeTypeReference( typeof( string ) ), "productPassword" ) );
				reportMethod.Parameters.Add( new CodeParameterDeclarationExpression( new CodeTypeReference( typeof( string ) ), "keyNumber" ) );
				reportMethod.Parameters.Add( new CodeParameterDeclarationExpression( new CodeTypeReference( structType ), "serverInfo" ) );
				reportMethod.Parameters.Add( new CodeParameterDeclarationExpression( new CodeTypeReference( structType ), "migrationInfo" ) );

				proxyInterface.Members.Add( reportMethod );
				codeNamespace.Types.Add( proxyInterface );
				unit.Namespaces.Add( codeNamespace );

				CodeDomProvider provider = new CSharpCodeProvider();
				CompilerParameters parameters = new CompilerParameters();
				parameters.GenerateExecutable = false;
				parameters.GenerateInMemory = false;
				parameters.OutputAssembly = outputPath;
				parameters.ReferencedAssemblies.Add( xmlRpcPath );
				// CodeBase is a URI, so GetFileName keeps only the file name. The compiler then
				// finds that file through its own search paths.
				parameters.ReferencedAssemblies.Add( Path.GetFileName( typeof( Uri ).Assembly.CodeBase ) );

				CompilerResults results = provider.CompileAssemblyFromDom( parameters, unit );
				if( 0 != results.NativeCompilerReturnValue )
				{
					// One message is built from all compiler errors. Each error is added with its
					// line number in the generated source.
					StringBuilder message = new StringBuilder( results.Errors.Count * 600 );
					message.Append( string.Format( "CompileErrors : error code [{0}]", results.NativeCompilerReturnValue ) );
					foreach( CompilerError error in results.Errors )
					{
						message.Append( string.Format( "line [{0}] : {1}", error.Line, error.ErrorText ) );
					}
					throw new ApplicationException( message.ToString() );
				}

				m_assembly = results.CompiledAssembly;
			}

			if( null == m_assembly )
				throw new NullReferenceException( "Can not get assembly" );

			return m_assembly;
		}

		/// <summary>
		/// Отсылает статистику о миграции.
		/// </summary>
		/// <param name="migrationInfo">Информация о миграции.</param>
		/// <param name="state">Состояние, на котором завершилось мигрирование.</param>
		public void Send( PkPmigrationInfo migrationInfo, MigratorManagerState state )
		{
			try
			{
				// This check sits inside the try, so a null argument is handed to
				// Msc.HandleException and is not thrown to the caller.
				if( null == migrationInfo )
					throw new ArgumentNullException( "PkPmigrationInfo" );

				if( !Validate( migrationInfo, state ) )
					return;

				Assembly assembly = getAssembly();
				Type proxyInterface = assembly.GetType( m_namespace + ".IMigrationInfo" );
				Type structType = m_xmlRpcNET.GetType( "CookComputing.XmlRpc.XmlRpcStruct" );
				MethodInfo addMethod = structType.GetMethod( "Add" );

				object serverInfo = Activator.CreateInstance( structType );
				foreach( DictionaryEntry entry in GetServerInfo() )
				{
					string key = entry.Key.ToString();
					object value = entry.Value;
					// PkPserverInfo stores these three keys as ArrayList, and they are sent as
					// plain arrays. An override that stores another type there makes the cast
					// throw, and the catch handles it. For example, an empty list becomes a
					// zero-length object array.
					if( "ips" == key || "macs" == key || "additionalKeyNumbers" == key )
						value = ( (ArrayList)entry.Value ).ToArray();

					addMethod.Invoke( serverInfo, new object[] { entry.Key, value } );
				}

				object info = Activator.CreateInstance( structType );
				foreach( DictionaryEntry entry in migrationInfo )
				{
					addMethod.Invoke( info, new object[] { entry.Key, entry.Value } );
				}

				Type proxyGenType = m_xmlRpcNET.GetType( "CookComputing.XmlRpc.XmlRpcProxyGen" );
				object proxyGen = Activator.CreateInstance( proxyGenType );
				object proxy = proxyGenType.GetMethod( "Create" ).Invoke( proxyGen, new object[] { proxyInterface } );

				Type protocolType = m_xmlRpcNET.GetType( "CookComputing.XmlRpc.XmlRpcClientProtocol" );
				// Таймаут 5 минут.
				protocolType.GetProperty( "Timeout" ).SetValue( proxy, 300000, null );

				object result = proxyInterface.GetMethod( "reportMigration" ).Invoke( proxy, new object[] {
					GetProductLogin(), GetProductPassword(), GetKeyNumber(), serverInfo, info } );

				// Both objects are logged only after the remote call returns. If the call throws,
				// nothing is logged here.
				PkPCommandResult commandResult = new PkPCommandResult( (Hashtable)result );
				migrationInfo.DumpToLog();
				commandResult.DumpToLog();
			}
			catch( Exception error )
			{
				// Every error in Send reaches this handler, including compile failures, reflection
				// faults and bad casts. Send itself never throws.
				Msc.HandleException( error, false, true );
			}
		}

		private string GetProductLogin()
		{
			return "ZalnotorLogin";
		}

		private string GetProductPassword()
		{
			return "ZalnotorPassword";
		}

		private string GetURL()
		{
			return "https://reports.vendor.example:5224";
		}

		/// <summary>
		/// Возвращает номер ключа.
		/// </summary>
		protected virtual string GetKeyNumber()
		{
			return "PLSK000000000000";
		}

		/// <summary>
		/// Возвращает информацию о сервере.
		/// </summary>
		protected virtual PkPserverInfo GetServerInfo()
		{
			return new PkPserverInfo();
		}

		/// <summary>
		/// Проверяет, нужно ли отсылать статистику.
		/// </summary>
		/// <param name="migrationInfo">Информация о миграции.</param>
		/// <param name="state">Состояние, на котором завершилось мигрирование.</param>
		/// <returns>true, если статистику нужно отослать.</returns>
		private bool Validate( PkPmigrationInfo migrationInfo, MigratorManagerState state )
		{
			// A state with the DumpRestored flag set is always reported, whatever the success
			// value.
			if( ( state & MigratorManagerState.DumpRestored ) == MigratorManagerState.DumpRestored )
				return true;

			// Otherwise only state 0 with success false is reported. For example, state 0 with
			// success true returns false, so nothing is sent. A non-bool value under "success"
			// makes the cast throw, which Send catches.
			if( state == 0 && null != migrationInfo["success"] && !(bool)migrationInfo["success"] )
				return true;

			return false;
		}

		/// <summary>
		/// Скомпилированная сборка с интерфейсом прокси.
		/// </summary>
		private static Assembly m_assembly = null;

		/// <summary>
		/// Пространство имен интерфейса прокси.
		/// </summary>
		private static string m_namespace = string.Empty;

		/// <summary>
		/// Сборка XML-RPC.NET.
		/// </summary>
		private static Assembly m_xmlRpcNET = null;
	}

	/// <summary>
	/// Информация о сервере, отсылаемая вместе со статистикой.
	/// </summary>
	public class PkPserverInfo : Hashtable
	{
		/// <summary>
		/// Конструктор класса.
		/// </summary>
		public PkPserverInfo() : base()
		{
			// These defaults are sent unless GetServerInfo is overridden to change them.
			Add( "sipVersion", "6" );
			Add( "hwid", "" );
			Add( "vz", false );
			Add( "adminEmail", "unknown" );
			Add( "clients", 0 );
			Add( "domains", 0 );
			Add( "resellers", 0 );
			Add( "subdomains", 0 );
			Add( "mailnames", 0 );
			Add( "mailboxes", 0 );
			Add( "os", "" );
			Add( "domainRegistration", false );
			Add( "certPurchasing", false );
			Add( "extras", false );
			Add( "receiveInfo", false );
			Add( "distribType", "std" );
			// These three entries must stay ArrayList, because Send casts them before turning them
			// into arrays.
			Add( "ips", new ArrayList() );
			Add( "macs", new ArrayList() );
			Add( "additionalKeyNumbers", new ArrayList() );
		}
	}

	/// <summary>
	/// Политика проверки сертификатов сервера статистики.
	/// </summary>
	internal class MyPolicy : ICertificatePolicy
	{
		public MyPolicy()
		{
		}

		public bool CheckValidationResult( ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem )
		{
			// Zero means the certificate check found no problem. Any nonzero code rejects the
			// connection.
			return 0 == certificateProblem;
		}
	}
}
