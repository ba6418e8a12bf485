/*
 * Manages IIS on a named machine through a swappable metabase provider and removes chosen web and
 * FTP sites together with their content folders. The provider is chosen from the platform and, on
 * request, from the Windows version, and it is handed to every service object that the Get*Service
 * methods build. ClearIISDomains reloads the web, FTP and application pool trees, stops each
 * requested site and gathers its folders with the getWebDirs, getDummyDirs and getFtpDirs walkers.
 * deleteDirs then removes those folders, skipping system and drive-root folders. Last, the sites
 * and any application pools they leave empty are deleted, and each of the three trees is
 * committed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;

using ForeignMigratorCore;
using ForeignMigratorCore.Logger;

using IISMigrTool;
using IISMigrTool.Localization;
using IISMigrTool.DumpBuilder.DumpComposer75;

using IISMigrTool.MigrationCore.BaseCore;
using IISMigrTool.MigrationCore.ManagerCore.FtpCore;
using IISMigrTool.MigrationCore.ManagerCore.WebCore;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.ApplicationPools;
using IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpServers;
using IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpVirtualDirs;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebDirectory;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.DummyVirtualDir;

using Microsoft.Win32;
using Translator = IISMigrTool.Localization.Translator;

namespace IISMigrTool.MigrationManagement
{
    public class CIISManager : IISMigrTool.MigrationCore.ManagerCore.IISManager
    {
        /// <summary>
        /// Managed mirror of the native OSVERSIONINFOEX. Sequential layout keeps the native field
        /// order, and the field widths match DWORD, WORD and BYTE. ByValTStr with SizeConst 128
        /// stores the service pack text inline as 128 characters, in the character set chosen by
        /// CharSet.Auto.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct OSVERSIONINFOEX {
		    public int dwOSVersionInfoSize;
		    public int dwMajorVersion;
		    public int dwMinorVersion;
		    public int	dwBuildNumber;
		    public int dwPlatformId;
		    [MarshalAs( UnmanagedType.ByValTStr, SizeConst=128) ]
		    public string szCSDVersion;
		    public ushort wServicePackMajor;
		    public ushort wServicePackMinor;
		    public ushort wSuiteMask;
		    public byte wProductType;
		    public byte wReserved;
		}

        /// <summary>
        /// Byte-backed classification used only to pick a provider. Unknow is 100 and is returned
        /// for every version getOSVersion does not recognise.
        /// </summary>
        private enum OSVersion : byte {
            W2K,
            W2K3,
            W2K3SP1,
            Unknow = 100
        }

        /// <summary>
        /// SetLastError lets the Win32Exception thrown in getOSVersion pick up the error code of a
        /// failed call.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetVersionEx", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool getVersionEx(ref OSVERSIONINFOEX lpVersionInfo);

        const string IIS_PREFIX = "IIS://";
        const string IIS_WEB_SERVICE_PATH = "/W3SVC";
        const string IIS_FTP_SERVICE_PATH = "/MSFTPSVC";
        const string IIS_SMTP_SERVICE_PATH = "/SMTPSVC";

        const string MIME_MAP_PATH = "/MimeMap";

        /// <summary>
        /// m_currentProvider is read by every Get*Service and GetMimeMap call, so changing it
        /// affects only objects built afterwards.
        /// </summary>
        private string m_machineName = null;
        private IISMigrTool.MigrationCore.ProviderCore.IISProviderManager m_providerMng = null;
        private IISMigrTool.MigrationCore.ProviderCore.IISProvider m_currentProvider = null;

        /// <summary>
        /// The provider is chosen at the end, after the provider manager exists, because
        /// SetDefaultProvider asks that manager for its default on non-Unix platforms.
        /// </summary>
        public CIISManager( string machineName )
        {
            m_machineName = machineName;
            m_providerMng = new IISMigrTool.MetabaseProviders.CIISProviderManager();

            SetDefaultProvider();
        }

        /// <summary>
        /// Builds a fresh web service on each call and asks its info object for the version.
        /// </summary>
        public string GetIISVersion( )
        {
            IISMigrTool.MigrationCore.ManagerCore.WebCore.WebInfo.IISWebInfo webInfo = GetWebService().GetWebInfo();
            return webInfo.GetIISVersion();
        }

        public string GetIISVersionFromRegistry()
        {
            IISMigrTool.MigrationCore.ManagerCore.WebCore.WebInfo.IISWebInfo webInfo = GetWebService().GetWebInfo();
            return webInfo.GetIISVersionFromRegistry();
        }



        #region IIISManager Members

        public IISMigrTool.MigrationCore.ProviderCore.IISProviderManager GetProviderManager()
        {
            return m_providerMng;
        }

        /// <summary>
        /// Null is rejected, so m_currentProvider keeps the last valid provider.
        /// </summary>
        public void SetProvider(IISMigrTool.MigrationCore.ProviderCore.IISProvider provider)
        {
            if( provider == null )
            {
                throw new ArgumentNullException( "provider" );
            }

            m_currentProvider = provider;
        }

        
        public void SetDefaultProvider()
        {
            // Not on Windows: the metabase file stand-in (stubs/iis).
            m_currentProvider = Environment.OSVersion.Platform == PlatformID.Unix ? getIISProvider() : m_providerMng.GetDefaultProvider();    
        }

        public IISMigrTool.MigrationCore.ProviderCore.IISProvider GetCurrentProvider()
        {
            return m_currentProvider;
        }

        /// <summary>
        /// Returns a new service object bound to the current provider on every call. Callers that
        /// need one reloaded state, as ClearIISDomains does, must keep the returned instance.
        /// </summary>
        public IISMigrTool.MigrationCore.ManagerCore.WebCore.IISWebService GetWebService()
        {

            return new MigrationManagement.WebService.CIISWebService(
                m_currentProvider, IIS_PREFIX + m_machineName + IIS_WEB_SERVICE_PATH );
        }

        public IISMigrTool.MigrationCore.ManagerCore.FtpCore.IISFtpService GetFtpService()
        {
            return new MigrationManagement.FtpService.CIISFtpService(
                m_currentProvider, IIS_PREFIX + m_machineName + IIS_FTP_SERVICE_PATH );
        }

        public IISMigrTool.MigrationCore.ManagerCore.SmtpCore.IISSmtpService GetSmtpService()
        {
            return new MigrationManagement.SmtpService.CIISSmtpService(
                m_currentProvider, IIS_PREFIX + m_machineName + IIS_SMTP_SERVICE_PATH );
        }

        public IISMigrTool.MigrationCore.ManagerCore.MimeMap.IISMimeMap GetMimeMap()
        {
            return new IISMigrTool.MigrationManagement.MimeMap.CIISMimeMap( m_currentProvider, IIS_PREFIX + m_machineName + IIS_WEB_SERVICE_PATH + MIME_MAP_PATH );
        }

        /// <summary>
        /// Unlike SetDefaultProvider, this always applies the OS-based choice of getIISProvider and
        /// logs the type that was picked.
        /// </summary>
        public void AutoDetectProvider()
        {
            IISMigrTool.MigrationCore.ProviderCore.IISProvider provider = getIISProvider();
            Logger.Debug("AutoDetectProvider select provider", provider.GetType().ToString());
            SetProvider( provider );
        }

        #endregion

        /// <summary>
        /// Unix always gets the metabase file provider, with no version probe. On Windows only
        /// W2K3SP1 selects DSProvider, and W2K, W2K3 and Unknow all select ADSIProvider.
        /// </summary>
        private IISMigrTool.MigrationCore.ProviderCore.IISProvider getIISProvider()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return new IISMigrTool.MetabaseProviders.MetaBaseFileProvider();
            OSVersion osVer = getOSVersion();
            Logger.Debug("getOSVersion: "+ osVer);

            switch( osVer )
            {
                case OSVersion.W2K3SP1:
                    return new IISMigrTool.MetabaseProviders.DSProvider.DSProvider();
                //For NT box with IIS 4.0 or 2000 ADSI provider is OK.
                case OSVersion.W2K:
                case OSVersion.W2K3:
                    return new IISMigrTool.MetabaseProviders.ADSIProvider.ADSIProvider();
                
                default:
                    return new IISMigrTool.MetabaseProviders.ADSIProvider.ADSIProvider();
            }


        }

        /// <summary>
        /// Maps the version numbers to the enum. Major 5, minor 2 with service pack major 1 gives
        /// W2K3SP1. Major 5, minor 2 with any other service pack major (0 or 2) gives W2K3. Major
        /// 5, minor 0 gives W2K. Anything else, such as major 5 minor 1 or major 6, falls through
        /// to Unknow.
        /// </summary>
        private OSVersion getOSVersion()
        {

            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            // The API reads this size to learn which structure it was given, so it must be set
            // before the call. Marshal.SizeOf returns the size of the extended layout.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf( osVersionInfo );

            bool result = getVersionEx(ref osVersionInfo );
            if( result == false )
            {
                // The parameterless Win32Exception takes the last Win32 error recorded for the
                // failed call.
                throw new Win32Exception();
            }

            if( osVersionInfo.dwMajorVersion == (int)(5) )
            {

                if ( osVersionInfo.dwMinorVersion == 2 )
                {
                    if( osVersionInfo.wServicePackMajor == 1 )
                    {
                        return OSVersion.W2K3SP1;
                    }
                    else
                    {
                        return OSVersion.W2K3;
                    }
                }
                else
                {
                    if ( osVersionInfo.dwMinorVersion == 0 )
                    {
                        return OSVersion.W2K;
                    }
                }
            }

            return OSVersion.Unknow;
        }




        /// <summary>
        /// Sites are matched by lower-cased domain name. Failures on a single site, folder or pool
        /// are logged and the work goes on. Pools are deleted only when this call removed their
        /// last domain. Pools that already had no domains are pruned up front and are never
        /// touched.
        /// </summary>
        public void ClearIISDomains(string[] domains)
        {
            if (domains == null)
            {
                throw new ArgumentNullException("domains");
            }

            // All three trees are reloaded first so the lookups and deletions below act on current
            // metabase data, not on earlier cached objects.
            IISWebService    webService = GetWebService();
            webService.Reload();
            webService.GetWebServers().Reload();
            IISFtpService ftpService = GetFtpService();
            ftpService.Reload();
            ftpService.GetFtpServers().Reload();
            IISApplicationPools apppools = webService.GetApplicationPools();
            apppools.Reload();
            ArrayList serviceForDelete = new ArrayList();

            Hashtable webDomains = new Hashtable();
            Hashtable ftpDomains = new Hashtable();

            foreach (IISWebServer domain in webService.GetWebServers())
            {
                // When two sites share the same domain name after lower-casing and trimming,
                // the last one listed is kept.
                webDomains[domain.GetDomainName().ToLower().Trim()] = domain;
            }

            // Same keying as the web table, so a domain can appear in both tables and have both
            // sites removed.
            foreach (IISFtpServer domain in ftpService.GetFtpServers())
            {
                ftpDomains[domain.GetDomainName().ToLower().Trim()] = domain;
            }
            // appPools maps a pool key to an ArrayList of domains. A failure to fill the pool list
            // for one domain is ignored, and that domain is simply missing from the lists.
            Hashtable appPools = NativeDumpComposer.InitAppPoolsList(webService);
            foreach (string domain in webDomains.Keys)
            {
                try
                {
                    Logger.Debug("Fill app pool for " + domain);
                    NativeDumpComposer.FillAppPoolList(appPools, domain, ((IISWebServer)webDomains[domain]).GetWebVirtualDirs(), true);
                }
                catch (Exception _ex)
                {
                    Logger.IgnoreError(_ex);
                }
            }
            System.Collections.ArrayList excludes = new System.Collections.ArrayList();
            // Pools with no domain list, or an empty one, are gathered first and removed
            // afterwards, because a Hashtable cannot be changed while its keys are being
            // enumerated.
            foreach (object var in appPools.Keys)
            {
                ArrayList domList = appPools[var] as ArrayList;
                if (domList == null || domList.Count == 0)
                {
                    excludes.Add(var);
                }
            }
            for (int i = 0; i < excludes.Count; i++)
                appPools.Remove(excludes[i]);
            excludes.Clear();

            ArrayList dirsList = new ArrayList();
            // dirsList collects folders from every matched site, web and FTP alike, so deleteDirs
            // runs once after all sites are stopped.
            for (int i = 0; i < domains.Length; i++)
            {
                bool found = false;
                Logger.Debug("Process clear for domain " + domains[i]);
                if (webDomains.ContainsKey(domains[i].ToLower()))
                {
                    try
                    {
                        IISWebServer server = (IISWebServer)(webDomains[domains[i].ToLower()]);
                        string path = server.Path.Replace('/', '\\');
                        if (path.EndsWith("\\1") || path.EndsWith("\\1\\"))
                        {
                            Logger.Debug("Exclude default webdomain " + server.GetDomainName());
                            continue;
                        }
                        Logger.Debug("Found webdomain " + server.GetDomainName());
                        found = true;
                        Logger.Admin(Translator.GetString("STOPPING_WEB_SITE", domains[i]));
                        serviceForDelete.Add(server);
                        getWebDirs(dirsList, server.GetWebVirtualDirs(), null);
                        // Removing the domain from every pool list is what later marks a pool as
                        // empty. For example, pool P holding [a.com, b.com] keeps b.com when only
                        // a.com is cleared, so P survives. Clearing both leaves P empty, and P is
                        // deleted.
                        foreach (ArrayList doms in appPools.Values)
                        {
                            if (doms != null && doms.Contains(server.GetDomainName()))
                            {
                                doms.Remove(server.GetDomainName());
                            }
                        }

                        // The site is only stopped here. It is deleted from the metabase after its
                        // folders are gone.
                        server.Stop();
                    }
                    catch (Exception _ex)
                    {
                        Logger.IgnoreError(_ex);
                    }
                }

                if (ftpDomains.ContainsKey(domains[i].ToLower()))
                {
                    try
                    {
                        IISFtpServer server = (IISFtpServer)(ftpDomains[domains[i].ToLower()]);
                        string path = server.Path.Replace('/', '\\');
                        // Same default-site test as for web sites, applied to the FTP site path.
                        if (path.EndsWith("\\1") || path.EndsWith("\\1\\"))
                        {
                            Logger.Debug("Exclude default ftpdomain " + server.GetDomainName());
                            continue;
                        }
                        Logger.Debug("Found ftpdomain " + server.GetDomainName());
                        found = true;
                        Logger.Admin(Translator.GetString("STOPPING_FTP_SITE", domains[i]));
                        serviceForDelete.Add(server);
                        getFtpDirs(dirsList, server.GetFtpVirtualDirs());

                        server.Stop();
                    }
                    catch (Exception _ex)
                    {
                        Logger.IgnoreError(_ex);
                    }

                }

                // found stays false when neither table matched, or when each matched site threw
                // before being marked as found.
                if (found == false)
                {
                    Logger.Error(string.Format("Can not find backuped domain {0} in IIS!", domains[i]));
                }
            }

            // Folders are removed before the site objects are deleted, while the sites are already
            // stopped.
            deleteDirs(dirsList);

            foreach (object var in serviceForDelete)
            {
                // ObjName falls back to ToString so the error message still names the object if
                // building the domain[name] label throws.
                string ObjName = var.ToString();
                try
                {
                    if (var is IISWebServer)
                    {
                        IISWebServer serv = var as IISWebServer;
                        ObjName = serv.GetDomainName() + '[' + serv.Name + ']';
                        Logger.Debug(string.Format("Try delete web server '{0}'", ObjName));
                        // Sites are deleted by their metabase node name with the matching IIS
                        // class name. The change only takes effect at the Commit calls below.
                        webService.GetWebServers().DeleteObject("IIsWebServer", serv.Name);
                        Logger.Admin(Translator.GetString("DELETE_WEB_SITE", ObjName));
                    }
                    if (var is IISFtpServer)
                    {
                        IISFtpServer serv = var as IISFtpServer;
                        ObjName = serv.GetDomainName() + '[' + serv.Name + ']';
                        Logger.Debug(string.Format("Try delete ftp server '{0}'", ObjName));
                        ftpService.GetFtpServers().DeleteObject("IIsFtpServer", serv.Name);
                        Logger.Admin(Translator.GetString("DELETE_FTP_SITE", ObjName));
                    }
                }
                catch (Exception _ex)
                {
                    Msc.HandleException(_ex, false, true);
                    Logger.Error(string.Format("Cannot delete object '{0}' from IIS.", ObjName));
                }
            }

            // At this point only pools that held domains at the start remain. Any of them now at
            // zero held only cleared domains.
            foreach (object _var in appPools.Keys)
            {
                ArrayList doms = appPools[_var] as ArrayList;
                if (doms != null && doms.Count == 0)
                {
                    try
                    {
                        Logger.Debug(string.Format("Try delete application pool '{0}'", _var.ToString()));
                        apppools.DeleteObject("IIsApplicationPool", _var.ToString());
                        Logger.Info(string.Format("The application pool '{0}' was deleted.", _var.ToString()));
                    }
                    catch (Exception _ex)
                    {
                        Msc.HandleException(_ex, false, true);
                        //Something wrong with pool
                        Logger.Error(string.Format("Cannot delete applicatin pool '{0}'.", _var.ToString()));
                    }
                }
            }

            //Commit changes in IIS.
            try
            {
                // Each commit has its own try block, so a failure in the web tree does not stop
                // the FTP or pool commits.
                webService.Commit();
            }
            catch (Exception _ex)
            {
                Logger.IgnoreError(_ex);
            }
            try
            {
                ftpService.Commit();
            }
            catch (Exception _ex)
            {
                Logger.IgnoreError(_ex);
            }
            try
            {
                apppools.Commit();
            }
            catch (Exception _ex)
            {
                Logger.IgnoreError(_ex);
            }
        }
        

        /// <summary>
        /// Builds an exclusion list of system folders, removes duplicate candidates, then deletes
        /// each remaining local folder recursively unless it is a network path, lies under an
        /// excluded folder, or is a drive root.
        /// </summary>
        private void deleteDirs(ArrayList dirList)
        {
            ArrayList systemPaths = new ArrayList();
            // The config value and the registry lookup run inside the try, so an exception keeps
            // the folders added before it and still lets the deletion go ahead.
            try
            {
                systemPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
                systemPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                systemPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.System));
                systemPaths.Add(Environment.GetEnvironmentVariable("WINDIR"));
                string zalnotorInstallDir = MigratorConfig.ZalnotorInstallDir;
                if (zalnotorInstallDir != null && zalnotorInstallDir != String.Empty)
                    systemPaths.Add(zalnotorInstallDir);
                // When the registry key has a vhosts directory value, several of its subfolders
                // are added to the exclusions. A missing key or value adds none.
                using (RegistryKey psaConfig = Registry.LocalMachine.OpenSubKey("SOFTWARE\\ZALNOTOR\\PSA Config\\Config", false))
                {
                    if (psaConfig != null)
                    {
                        string vhostsD = psaConfig.GetValue("HTTPD_VHOSTS_D") as string;
                        if (vhostsD != null && vhostsD != String.Empty)
                        {
                            systemPaths.Add(Path.Combine(vhostsD, ".skel"));
                            systemPaths.Add(Path.Combine(vhostsD, "default"));
                            systemPaths.Add(Path.Combine(vhostsD, "Servers"));
                            systemPaths.Add(Path.Combine(vhostsD, "sitebuilder"));
                            systemPaths.Add(Path.Combine(vhostsD, "sqladmin"));
                            systemPaths.Add(Path.Combine(vhostsD, "webmail"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Msc.HandleException(ex, false, true);
            }
            // Folders this system lacks (null or empty, as WINDIR off Windows) exclude nothing.
            for (int i = systemPaths.Count - 1; i >= 0; i--)
                if (systemPaths[i] == null || systemPaths[i].ToString() == String.Empty)
                    systemPaths.RemoveAt(i);
            // Upper-casing and a single separator let the prefix test below compare without regard
            // to case or slash style.
            for (int i = 0; i < systemPaths.Count; i++)
            {
                systemPaths[i] = systemPaths[i].ToString().ToUpper().Replace(Path.AltDirectorySeparatorChar,
                    Path.DirectorySeparatorChar);
                Logger.Debug(string.Format("Exclude system directory '{0}'", systemPaths[i]));
            }
            // Keeps the first copy of each path and removes later exact, case-sensitive matches.
            // For example [A, B, A] has index 2 removed when i is 0, giving [A, B]. The bound
            // Count - 1 works because the last item has nothing after it.
            for (int i = 0; i < dirList.Count - 1; i++)
            {
                int dup;
                while ((dup = dirList.IndexOf(dirList[i], i + 1)) > i)
                {
                    dirList.RemoveAt(dup);
                }
            }

            foreach (string path in dirList)
            {
                try
                {
                    // UNC paths are refused and reported, never deleted.
                    if (isNetworkPath(path))
                    {
                        Logger.Admin(Translator.GetString("ERR_DELETE_NETWORK_FOLDER", path));
                    }
                    else
                        if (FileUtils.IsDirectoryExists(path))
                        {
                            string _path = path.ToUpper().Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                            bool denied = false;
                            for (int i = 0; i < systemPaths.Count; i++)
                            {
                                // A plain prefix test on the upper-cased path. "C:\PROGRAM FILES"
                                // excludes "C:\Program Files\site" and any other path that begins
                                // with those same characters.
                                if (_path.IndexOf(systemPaths[i].ToString()) == 0)
                                {
                                    Logger.Admin(Translator.GetString("ERR_DELETE_SYSTEM_FOLDER", path));
                                    denied = true;
                                    break;
                                }
                            }
                            string[] rootDrives = Directory.GetLogicalDrives();
                            for (int i = 0; i < rootDrives.Length; i++)
                            {
                                // GetLogicalDrives returns roots such as "C:\", so only a path
                                // equal to a whole drive root is refused here.
                                if (_path == rootDrives[i])
                                {
                                    Logger.Admin(Translator.GetString("ERR_ROOTDRIVE_FOLDER", path));
                                    denied = true;
                                    break;
                                }
                            }
                            
                            // The system-folder and drive-root checks both run before this test,
                            // and either one can block the deletion.
                            if (!denied)
                            {
                                Logger.Debug(string.Format("Try to delete folder {0}.", path));
                                FileUtils.RemoveDirectory(path, true);
                                Logger.Admin(Translator.GetString("DELETE_FOLDER", path));
                            }
                        }
                        else
                        {
                            Logger.Debug(string.Format("Cannot delete folder '{0}'. Folder does not exist", path));
                        }
                }
                catch (Exception ex)
                {
                    // A failed deletion is reported for that folder alone, and the loop goes on to
                    // the next path.
                    Msc.HandleException(ex, false, true);
                    Logger.Admin(Translator.GetString("ERR_DELETE_FOLDER", path), ex.Message);
                }
            }


        }

        /// <summary>
        /// Returns true when there is no root, when the config flag allows folders outside the
        /// domain root, or when path equals the root or lies beneath it, compared in lower case.
        /// For example, root "D:\Sites\a" accepts "D:\Sites\a\img" and "D:\Sites\a" but rejects
        /// "D:\Sites\ab", which is logged.
        /// </summary>
        private bool checkRootPath(string root, string path)
        {
            if (root == null || root.Length == 0)
            {
                return true;
            }
            string rootNoSlash = root.ToLower();
            string rootWithSlash = root.ToLower();

            // Both forms are kept so that "x\" and "x" behave the same. rootWithSlash stops a
            // sibling folder with a longer name from matching as a child.
            if (root[root.Length - 1] == Path.DirectorySeparatorChar)
            {
                rootNoSlash = rootNoSlash.Substring(0, root.Length - 1);
            }
            else
            {
                rootWithSlash += Path.DirectorySeparatorChar;
            }

            if (IISAgentConfig.MigrateVDirsPointingOutsideDomainRoot || path.ToLower().StartsWith(rootWithSlash) || path.ToLower() == rootNoSlash)
            {
                return true;
            }
            else
            {
                Logger.Admin(Translator.GetString("DELETE_OUTSIDE_FOLDER", path));
                return false;
            }
        }

        /// <summary>
        /// At the top level root is null, so the site's own folders pass checkRootPath. Their
        /// nested virtual folders take the first non-null path found on the way down as the root
        /// they must stay under.
        /// </summary>
        private void getWebDirs(ArrayList dirList, IISWebVirtualDirs webdirs, string root)
        {
            foreach (IISWebVirtualDir dir in webdirs)
            {
                string path = dir.DataPath;
                // Redirected virtual folders add no path of their own, but their children are
                // still walked.
                if (path != null && path != string.Empty)
                {
                    if (dir.HttpRedirect == null || dir.HttpRedirect.Trim() == string.Empty)
                    {
                        if (checkRootPath(root, path))
                            dirList.Insert(0, path);
                    }
                    Logger.Debug(string.Format("Found virtaul web directory '{0}':'{1}' to remove.", dir.Name, path));
                    IISWebVirtualDirs vdirs = dir.GetWebVirtualDirs();
                    if (vdirs != null && vdirs.GetCount() > 0)
                    {
                        if (root == null)
                            getWebDirs(dirList, vdirs, path);
                        else
                            getWebDirs(dirList, vdirs, root);
                    }
                    IISWebDirectories dirs = dir.GetWebDirectories();
                    if (dirs != null && dirs.GetCount() > 0)
                    {
                        getWebDirs(dirList, dirs, path);
                    }
                    IISDummyVirtualDirs DVDirs = dir.GetDummyVirtualDirs();
                    if (DVDirs != null && DVDirs.GetCount() > 0)
                    {
                        getDummyDirs(dirList, DVDirs, path);
                    }
                }
            }
        }

        /// <summary>
        /// Ordinary web folders have no path of their own. Each is the parent path joined with the
        /// folder name and is added without the root check. Nested virtual folders inherit the
        /// caller's root.
        /// </summary>
        private void getWebDirs(ArrayList dirList, IISWebDirectories webdirs, string root)
        {
            foreach (IISWebDirectory dir in webdirs)
            {
                string path = dir.Name;
                if (path != null && path != string.Empty)
                {
                    path = Path.Combine(root, path);
                    if (dir.HttpRedirect == null || dir.HttpRedirect.Trim() == string.Empty)
                    {
                        dirList.Insert(0, path);
                    }
                    Logger.Debug(string.Format("Found web directory '{0}':'{1}' to remove", dir.Name, path));
                    IISWebVirtualDirs vdirs = dir.GetWebVirtualDirs();
                    if (vdirs != null && vdirs.GetCount() > 0)
                    {
                        getWebDirs(dirList, vdirs, root);
                    }
                    IISWebDirectories dirs = dir.GetWebDirectories();
                    if (dirs != null && dirs.GetCount() > 0)
                    {
                        getWebDirs(dirList, dirs, path);
                    }
                    IISDummyVirtualDirs DVDirs = dir.GetDummyVirtualDirs();
                    if (DVDirs != null && DVDirs.GetCount() > 0)
                    {
                        getDummyDirs(dirList, DVDirs, path);
                    }
                }
            }
        }

        /// <summary>
        /// Handles dummy virtual folders, whose path is the parent path joined with the name and is
        /// always added, even without a redirect check. The dummy folder itself is passed as the
        /// collection in the final call, to walk its own children.
        /// </summary>
        private void getDummyDirs(ArrayList dirList, IISDummyVirtualDirs webdirs, string root)
        {

            foreach (IISDummyVirtualDir dir in webdirs)
            {
                string path = dir.Name;
                if (path != null && path != string.Empty)
                {
                    path = Path.Combine(root, path);
                    dirList.Insert(0, path);
                    Logger.Debug(string.Format("Found dummy directory '{0}':'{1}' to remove", dir.Name, path));
                    IISWebVirtualDirs vdirs = dir.GetWebVirtualDirs();
                    if (vdirs != null && vdirs.GetCount() > 0)
                    {
                        getWebDirs(dirList, vdirs, root);
                    }
                    IISWebDirectories dirs = dir.GetWebDirectories();
                    if (dirs != null && dirs.GetCount() > 0)
                    {
                        getWebDirs(dirList, dirs, path);
                    }
                    getDummyDirs(dirList, dir, path);
                }
            }
        }


        /// <summary>
        /// Walks FTP virtual folders by index, adding each non-empty DataPath with no root check. A
        /// folder with children is passed back in as the collection to recurse into.
        /// </summary>
        private void getFtpDirs(ArrayList dirList, IISFtpVirtualDirs ftpdirs)
        {
            for (int i = 0; i < ftpdirs.GetCount(); i++)
            {
                IISFtpVirtualDir dir = ftpdirs.GetFtpVirtualDir(i);
                string path = dir.DataPath;
                if (path != null && path != string.Empty)
                {
                    dirList.Insert(0, path);
                    Logger.Debug(string.Format("Found ftp directory '{0} to remove'", path));
                    if (dir.GetCount() > 0)
                    {
                        getFtpDirs(dirList, dir);
                    }
                }
            }
        }

        /// <summary>
        /// True only for paths that begin with two backslashes, as in "\\server\share".
        /// </summary>
        private bool isNetworkPath(string dataPath)
        {
            return (dataPath.IndexOf(@"\\") == 0);
        }

    }
}
