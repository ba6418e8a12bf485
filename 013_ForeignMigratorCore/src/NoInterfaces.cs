/*
 * Declares the contracts of the migration pipeline. Platforms detect themselves and hand out an
 * agent. Normalizers and transformers rewrite a DumpDescription, and restorers load it. Scouts
 * deploy agents and open sessions on a host, and a remote file system fetches dump files. In-place
 * platforms extend local platforms with steps around uninstalling, which InplaceMigrationInfo
 * flags describe. The template migration interfaces receive their source list through
 * SetTmplSource. The trailing delegates and enums fix the logging callbacks and modes.
 */
using System;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Runtime.InteropServices;
using ICSharpCode.SharpZipLib.Zip;
using ForeignMigratorCore.Logger;
 

using ForeignMigratorCore.Replication;
using ForeignMigratorCore.ZalnotorData;
using System.Management;

namespace ForeignMigratorCore
{
    /// <summary>
    /// Summary description for IDumpTransformer
    /// </summary>
    public interface IDumpTransformer
    {
        string TransformerDescription { get; } 

        /// <summary>
        /// Support is declared on three axes: target product versions, dump format IDs, and the
        /// versions accepted for each format ID.
        /// </summary>
        Version[] GetSupportedZalnotorVersions();
        string[] GetSupportedFormats();
        Version[] GetSupportedVersion(string formatID);

        string GetAccountsInfo(DumpDescription desc);
        string AccountsInfoToNativeFormat(DumpDescription desc);
        void TransformDump(DumpDescription desc);
        void TransformHosting(DumpDescription desc);
    }

    public interface IMigratorRestore
    {
        /// <summary>
        /// Lets a caller choose a restorer by format ID and version before asking it to Restore.
        /// </summary>
        bool IsDumpFormatSupported(string dumpFormatId, Version dumpVersion);
        int Restore(string clientLogin, DumpDescription dumpDesc);
    }

    public interface IDumpNormalizer
    {
        void Normalize(DumpDescription desc);
        /// <summary>
        /// Support depends on the source platform as well as on the dump format and its version.
        /// </summary>
        bool Support(string platformId, string formatId, Version formatVersion);
    }

    public interface IMigratorPlatform
    {
        string PlatformID { get; }
        string PlatformName { get; }
        string PlatformDescription { get; }
        bool PlatformDetected { get; }
        Version AgentVersion { get; }

        IAgent GetAgent();
    }

    /// <summary>
    /// Extends ILocalMigratorPlatform, so every in-place platform is also a local platform.
    /// </summary>
    public interface IInplaceMigratorPlatform : ILocalMigratorPlatform
    {
        InplaceMigrationInfo InplaceMigrationInfo { get; }
        bool HasInplaceMigration { get; }

        /// <summary>
        /// Like the scout's in-place steps, each call returns a DumpDescription for the following
        /// step.
        /// </summary>
        DumpDescription PrepareInplaceMigration(DumpDescription dumpDesc);
        DumpDescription AfterSuccessfulBackup(DumpDescription dumpDesc);
        DumpDescription BeforeRestoreToZalnotor(DumpDescription dumpDesc);

        void UnInstall();
    }
    
    /// <summary>
    /// Values combine as bits; for example, CanUninstall | BackupBeforeUninstall gives 0x05.
    /// </summary>
    [Flags]
    public enum InplaceMigrationInfo
    {
        None = 0x00,
        CanUninstall = 0x01,
        MustUninstall = 0x02,
        BackupBeforeUninstall = 0x04,
        HostingPanelPlatform = 0x10,
        ComponentPlatform = 0x20
    }

    public interface ITmplSrc
    {
        string GetName();
    }

    public interface ITmplSrcs
    {
        ITmplSrc GetTmplSrcData(int index);
    }

    /// <summary>
    /// Summary description for domainTemplatesMigration.
    /// </summary>
	public interface IDomTmplsMigr
	{
		void SetTmplSource(ITmplSrcs source);
	}

	public interface IDomTmplMigr
	{
		void DoMigrDomTmpl();
	}
	
    /// <summary>
    /// Summary description for clientTemplatesMigration.
    /// </summary>
	public interface IClTmplsMigr
	{
		void SetTmplSource(ITmplSrcs source);
	}

	public interface IClTmplMigr
	{
		void DoMigrClTmpl();
	}
    
	/// <summary>
	/// Inherits IDisposable, so instances are to be disposed once their downloads and deletions are
	/// finished.
	/// </summary>
	public interface IRemoteFileSystem: IDisposable
	{
		void DownloadFile(string remotePath, string localPath, bool overwrite);
		void DownloadDirectory(string remotePath, string localPath, bool overwrite);
		void DeleteDirectory(string remotePath, bool recursive);
	}

	public interface IScoutBase
	{
		Version CoreVersion { get; }

		bool CheckConnection();

		IAgent SelectAgent(string platformID);

		bool PlatformDetected(string platformID);
		
		string GetHostInfo();
		
		LogData[] ExtractLogText(LogCategory category);

		/// <summary>
		/// Sessions are identified by a Guid, so OpenSession and EndSession pair up through the
		/// same key.
		/// </summary>
		void OpenSession(Guid sessionKey);
		void EndSession(Guid sessionKey);
	}

	/// <summary>
	/// Adds agent deployment, agent removal and remote file access to the connection, detection and
	/// logging members of IScoutBase.
	/// </summary>
	public interface IScout: IScoutBase
	{
		bool DeployAgent(string platformID);
		void RemoveAgent(string platformID);

		IRemoteFileSystem GetRemoteFileSystem();
	}

    ///<summary>
    ///  Migration log mode
    ///</summary>
    public enum MigrLogType 
	{ 
		MemoryLog, 
		AppendToLog, 
		CreateLog 
	}
    
    ///<summary>
    /// log String delegate
    ///</summary>
	public delegate void AddMigrLogDelegate(string logStr);
    
    ///<summary>
    /// log String delegate
    ///</summary>
	public delegate void AddDbgMigrLogDelegate(string lodStr);
    
    ///<summary>
    /// log String delegate
    ///</summary>
	public delegate void AddLogDelegate(string logStr);

    /// <summary>
    /// Marks the two points at which ReadCallback is invoked for an object.
    /// </summary>
    public enum ReadStage { Begin, End };
}
