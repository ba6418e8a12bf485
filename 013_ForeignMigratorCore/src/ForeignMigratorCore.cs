/*
 * Declares contracts that the migration core codes against: reading remote files and directories,
 * naming the commands and files a Unix agent uses to produce quick-info and dump output, stepping
 * a platform through in-place migration, and converting a dump between formats. Each in-place step
 * receives the current DumpDescription and returns one, so an updated description can be passed to
 * the next step.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Management;
using System.Security.Cryptography;
using System.IO;
using ForeignMigratorCore.Logger;
using ForeignMigratorCore.ZalnotorData;
using ForeignMigratorCore.Replication;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Diagnostics;


namespace ForeignMigratorCore
{
    /// <summary>
    /// Summary description for AgentFileSender.
    /// </summary>
    public interface IFileSender
    {
        bool ExistsFile(string remoteFileName);
        bool ExistsDirectory(string remoteDirectoryName);
        string DirectoryShortName(string remoteDirectoryName);
        FileStream GetStream(string remoteFileName);
        string[] GetFiles(string remoteDirectoryName);
        string[] GetDirectories(string remoteDirectoryName);
    }

    public interface IUnixMigratorPlatform
    {
        string[] GetAgentFileNames();

        string AgentSourceFolder { get; }
        string AgentTargetFolder { get; }

        string QuickInfoCmd { get; }
        string AgentQuickInfoFile { get; }

        /// <summary>
        /// The selective dump command is built from the chosen client and domain lists, while
        /// DumpAllCmd takes no selection.
        /// </summary>
        string DumpSelectedCmd(ArrayList selectedClients, ArrayList selectedDomains);
        string DumpAllCmd();
        string AgentDumpFile { get; }
        string AgentDumpStatusFile { get; }

        string AgentXsltFile { get; }
    }

    public interface IInplaceMigrationScout
    {
        DumpDescription PreparePlatformForInplaceMigration(string platformID, DumpDescription dumpDesc);
        void UnInstallPlatform(string platformID);
        DumpDescription AfterSuccessfulBackup(string platformID, DumpDescription dumpDesc);
        DumpDescription BeforeRestoreToZalnotor(string platformID, DumpDescription dumpDesc);
    }

    /// <summary>
    /// Summary description for DumpConverter
    /// </summary>    
    public interface IDumpConverter
    {
        /// <summary>
        /// ConvertToFormat changes the given description in place and returns nothing.
        /// </summary>
        ListDictionary GetConversions();
        void ConvertToFormat(DumpDescription desc, DumpFormat targetFormat);
    }

    public enum LogCategory
    {
        /// <summary>
        /// The enum has no Flags attribute, so Trace (0) and Admin (1) are plain categories rather
        /// than combinable bits.
        /// </summary>
        Trace = 0x0000,
        Admin = 0x0001
    }
}
