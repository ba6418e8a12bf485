/*
 * Wraps an external migrator for in-place migration behind static entry points that take installer
 * handles and native UTF-16 strings. Each migration step is a private helper that builds a fixed
 * set of command-line switches, usually keeping the dump in a caller-given folder. The helpers
 * hand those switches through fixed-arity overloads to a single runMigrator(string[]) call and
 * return its integer code. Platform lookups read the shared static m_platfomList of PlatformInfo
 * entries, calling initMigrator first. InitMigratinonEngine stores the installer handle and
 * initializes; ReleaseMigrationEngine tears everything down through terminate. Yes/no answers from
 * hasPlatform, isMailPlatform and the uninstall methods are 1 or 0 ints.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;

namespace InplaceMigratorProxy
{
    /// <summary>
    /// Основные методы мигратора
    /// </summary>
    public partial class InplaceMigrator
    {
        private static unsafe vmsi* m_pmsi;

        
        /// <summary>
        /// Holds PlatformInfo entries, since getPlatfomInfo casts each item to that type; lookups
        /// compare each entry's ToString(), which is its platform ID. While it is null,
        /// GetPlatformCount reports zero platforms.
        /// </summary>
        private static System.Collections.ArrayList m_platfomList;

        /// <summary>
        /// Cleared to 0 by terminate; no other shown code writes it.
        /// </summary>
        private static int   wasInit;

        private static System.Collections.ArrayList m_assemblies;

        private static object m_inplaceLogger;

        private static Assembly m_migrmng;
        

        private static AppDomain getDomain()
        {
            return AppDomain.CurrentDomain;
        }
       

        private static string getPMMInstallDir()
        {
            return MigratorConfig.PMMInstallDir;
        }

        

        /// <summary>
        /// Запускаем мигратор
        /// </summary>
        /// <param name="dumpFolder">Путь к папке куда будет складиваться dump SMB</param>
        private static int runDeployScout(string dumpFolder)
        {
            // A null folder drops both --preserve-dump and --dump-directory. The later step
            // helpers, except runRemoveScout and runUnistallPlatfrom, always append
            // --dump-directory=. With a null folder that becomes the switch with an empty value,
            // because C# string concatenation treats null as empty.
            if (dumpFolder != null)
            {
                return runMigrator("--deploy-scout", 
                    "--system-type=inplace", 
                    "--preserve-dump", "--dump-directory=" + dumpFolder); 
            }
            else
            {
                return runMigrator("--deploy-scout", "--system-type=inplace");
            }
        }

        /// <summary>
        /// Удаляет агента
        /// </summary>
        private static int runRemoveScout()
        {
            return runMigrator("--remove-scout");
        }


        private static int runSelectPlatform(string PlatformId, string dumpFolder)
        {
            return runMigrator("--select-platform",
                "--platform=" + PlatformId,
                "--preserve-dump", 
                "--dump-directory=" + dumpFolder);
                
        }

        private static int runGetAccounts(string dumpFolder)
        {
            // getOutput is called only after a zero return code, and its value is discarded here;
            // a failing run skips it and its code is returned unchanged.
            int rc = runMigrator("--get-accounts",
                "--preserve-dump",
                "--dump-directory=" + dumpFolder);
            if (rc == 0)
            {
                getOutput();
            }
            return rc;
        }
        private static int runSelectAccounts(string dumpFolder)
        {
            return runMigrator("--select-accounts", 
                "--preserve-dump",
                "--dump-directory=" + dumpFolder);
        }

        private static int runBackup(string dumpFolder)
        {
            // --nodownload is sent only by this step and runAfterBackupSuccess.
            return runMigrator(
                "--backup",
                "--preserve-dump",
                "--dump-directory=" + dumpFolder,
                "--nodownload");          
        }

        private static int runAfterBackupSuccess(string dumpFolder)
        {
            return runMigrator(
                "--afterbackupsuccess",
                "--preserve-dump",
                "--dump-directory=" + dumpFolder,
                "--nodownload");
        }

        /// <summary>
        /// Выясняем что нужно удалять и что нужно сохранять
        /// </summary>
        private static int runPrepareInplaceMigration(string dumpFolder)
        {
            return runMigrator(
                "--prepare-inplace-migration",
                "--preserve-dump",
                "--dump-directory=" + dumpFolder);
        }       

        /// <summary>
        /// Удаление платформы
        /// </summary>
        private static int runUnistallPlatfrom(string dumpFolder)
        {
            // Only the --uninstallplatform switch is sent, with no dump options.
            return runMigrator(
                "--uninstallplatform");
        }      

        /// <summary>
        /// Останавливаем сервисы после успешного uninstall, но перед restore
        /// </summary>
        private static int runBeforeRestore(string dumpFolder)
        {
            return runMigrator(
                "--beforerestoretoplesk",
                "--preserve-dump",
                "--dump-directory=" + dumpFolder);
        }

        private static int runRestore(string dumpFolder)
        {
            return runMigrator(
                "--restore",
                "--preserve-dump",
                "--dump-directory=" + dumpFolder);        
        }

        private static int runConfigurePlatform(string dumpFolder)
        {
            return runMigrator(
                "--configure-platform-in-zalnotor",
                "--preserve-dump",
                "--dump-directory=" + dumpFolder);
        }

        private static int runDownload(string dumpFolder)
        {
            return runMigrator(
                    "--download",
                    "--preserve-dump",
                    "--dump-directory=" + dumpFolder);
                
        }

        private static int runTransform(string dumpFolder)
        {
            return runMigrator(
                    "--transform",
                    "--preserve-dump",
                    "--dump-directory=" + dumpFolder);

        }

        /// <summary>
        /// Each fixed-arity overload packs its arguments, in the given order, into one array for
        /// runMigrator(string[]), so the switch order the migrator sees matches the call.
        /// </summary>
        private static int runMigrator(string arg1,
                                       string arg2,
                                       string arg3,
                                       string arg4,
                                       string arg5,
                                       string arg6,
                                       string arg7)
        {
            return runMigrator(
                new string[] { arg1,
                               arg2,
                               arg3,
                               arg4,
                               arg5,
                               arg6,
                               arg7 
                });
        }

        private static int runMigrator(string arg1,
                                       string arg2,
                                       string arg3,
                                       string arg4,
                                       string arg5)
        {
            return runMigrator(
                new string[] { arg1, 
                               arg2,
                               arg3,
                               arg4,
                               arg5
                });
        }

        private static int runMigrator(string arg1,
                                       string arg2,
                                       string arg3,
                                       string arg4)
        {
            return runMigrator(new string[] { arg1, arg2, arg3, arg4 });
        }

        private static int runMigrator(string arg1,
                                       string arg2,
                                       string arg3)
        {
            return runMigrator(new string[] { arg1, arg2, arg3 });
        }

        private static int runMigrator(string arg1,
                                       string arg2)
        {
            return runMigrator(new string[] { arg1, arg2 });
        }

        private static int runMigrator(string arg1)
        {
            return runMigrator(new string[] { arg1 });
        }

        #region app domain
        private static void terminate()
        {
            // Platform info is saved first, then the MSI state is deleted and the Module values
            // are closed and overwritten (-1, -1, 0). After that wasInit is cleared, and the
            // logger is deleted as the very last step.
            savePlatformInfo();
            deleteMsi();
            Module.CloseHandle(Module.lp);
            Module.CloseHandle(Module.lq);
            Module.RegCloseKey(Module.lo);
            Module.lp = -1;
            Module.lq = -1;
            Module.lo = 0;
            wasInit = 0;
            deletelogger();
        }     

        #endregion

        #region platformInfo
        /// <summary>
        /// Linear search returning the first index whose entry's ToString() equals PlatformId under
        /// case-sensitive ordinal comparison, or -1 if none. For example, with entries [A, B], id
        /// "B" gives 1 while "b" or null gives -1. initMigrator runs before the list is read.
        /// </summary>
        private static int getPlatformIndex(string PlatformId)
        {
            int rc = -1;
            initMigrator();

            int index = 0;
            while (index < m_platfomList.Count)
            {
                if (m_platfomList[index].ToString().Equals(PlatformId))
                {
                    rc = index;
                    break;
                }
                index = (index + 1);
            }
            return rc;
        }

        private static PlatformInfo getPlatfomInfo(int Index)
        {
            initMigrator();
            // An index outside 0..Count-1, including the -1 from a failed lookup, makes the
            // ArrayList indexer throw ArgumentOutOfRangeException; no range check is done here.
            return (PlatformInfo)m_platfomList[Index];
        }
        #endregion

        #region misc
        private static unsafe void freememory(void* memory)
        {
            // A null pointer is ignored; otherwise the block must be global memory, since
            // GlobalHandle has to map the pointer back to its handle before unlock and free.
            if (null != memory)
            {
                //View the handle for the object.
                //This value is passed to the GlobalUnlock and GlobalLock functions.
                void* p1 = Module.GlobalHandle(memory);
                //Memory objects are allocated as unlocked.
                //The memory must be unlocked if the object is to be freed.
                //Unlock the object by using the GlobalUnlock function.
                Module.GlobalUnlock(p1);
                // Free the allocated memory.
                Module.GlobalFree(p1);
            }
        }        

        private static int isMailPlatform(string PlatformId)
        {
            if (PlatformId != null)
            {
                // Returns 1 only for an exact, case-sensitive match of this one GUID string. Null
                // or any other value gives 0, including the same GUID in lower case or without
                // braces.
                if ("{10FB3A3D-BBCC-4270-9B67-28024D279180}".Equals(PlatformId))
                {
                    return 1;
                }
            }
            return 0;
        }        

        private static void doLog(string value)
        {
            // Every message goes out at Debug level with the "--Inplace-- " prefix.
            Logger.Debug("--Inplace-- " + value);
            return;
        }    
    

        private static int checkScoutDeployed(string dumpFolder)
        {
            // The check helpers differ only in the MigratorManagerState value they pass along with
            // the dump folder; each returns whatever checkMigratorState returns.
            return checkMigratorState(dumpFolder,
                MigratorManagerState.SMB_IS_DEPLOYED);        
        }

        private static int checkPlatformSelected(string dumpFolder)
        {
            return checkMigratorState(dumpFolder,           
                MigratorManagerState.PLATFORM_IS_SELECTED);       
        }

        private static int checkAccountsSelected(string dumpFolder)
        {
            return checkMigratorState(dumpFolder,          
                MigratorManagerState.ACCOUNT_IS_SELECTED);        
        }

        private static int checkIPAddressesMapped(string dumpFolder)
        {
            return checkMigratorState(dumpFolder,           
                MigratorManagerState.IPADDRESS_IS_MAPPED);
        }

        private static int checkDumpCreated(string dumpFolder)
        {
            return checkMigratorState(dumpFolder,        
                MigratorManagerState.DUMP_IS_CREATED);   
        }

        private static int hasPlatform(string platfortmID)
        {
            // A null ID answers 0 without touching the platform list; otherwise any non-negative
            // index from getPlatformIndex counts as present.
            if (null == platfortmID)
            {
                return 0;
            }
            else
            {
                if (0 <= getPlatformIndex(platfortmID))
                {
                    return 1;
                }
                return 0;
            }
        }
        #endregion

        #region exports
        /// <summary>
        /// Пишет в лог строку, переданную указателем
        /// </summary>
        /// <param name="value"></param>
        public static unsafe void Log(ushort* value)
        {
            IntPtr to_phdr = default(IntPtr);
            // The raw pointer is wrapped in an IntPtr so Marshal.PtrToStringAuto can read a
            // null-terminated string from it. On Windows, Auto means UTF-16, matching the ushort*
            // element type, and a null pointer yields a null string.
            to_phdr = new IntPtr(value);
            Log(Marshal.PtrToStringAuto(to_phdr));           
        }

        /// <summary>
        /// Возвращает информацию о хосте
        /// </summary>
        public static string GetHostInfo()
        {
            // The migrator's return code is ignored; the result is whatever getOutput yields after
            // the --get-host-info run.
            runMigrator("--get-host-info");
            return getOutput();
        }

        /// <summary>
        /// Возвращает информацию о платформах
        /// </summary>
        public static int GetPlatformCount()
        {
            // Unlike the other lookups this does not call initMigrator, so it reports 0 until the
            // list exists.
            if (null == m_platfomList)
            {
                return 0;
            }
            else
            {
                return m_platfomList.Count;
            }
        }

        /// <summary>
        /// Возвращает PlatformID
        /// </summary>
        public static string GetPlatformID(int PlatformIndex)
        {
            // An index out of range makes getPlatfomInfo throw rather than return null.
            return getPlatfomInfo(PlatformIndex).m_PlatformID;
        }

        /// <summary>
        /// Возвращает описание платформы
        /// </summary>
        public static string GetPlatformDesription(string PlatformId)
        {            
            // An unknown ID gives index -1, so getPlatfomInfo throws instead of returning a
            // description.
            return getPlatfomInfo(getPlatformIndex(PlatformId)).m_PlatformName;      
        }


        public static unsafe void AddInfoLog(ushort* lpLogData)
        {
            // Info messages use level 0 and errors level 3; the overloads without a code pass 0 as
            // the error code.
            AddLog(0, lpLogData);             
        }

        public static unsafe void AddErrorLog(ushort* lpLogData,uint errCode)
        {
            AddLog(3, lpLogData, errCode);             
        }

        public static unsafe void AddErrorLog(ushort* lpLogData)
        {
            AddErrorLog(lpLogData, 0);            
        }

        public static unsafe void AddLog(int level, ushort* lpLogData)
        {
            AddLog(level, lpLogData, 0);             
        }

        

        public static void InitMigratinonEngine(uint hInstall)
        {
            // The MSI handle is stored before initMigrator runs; SetMsiHandle stores it without
            // initializing.
            setMsi(hInstall);
            initMigrator();            
        }

                        
        public static void ReleaseMigrationEngine()
        {
            terminate();            
        }

        public static void SetMsiHandle(uint hInstall)
        {            
            setMsi(hInstall);           
        }

        public static int UnInstallForeignPlatforms()
        {
            // Visits platforms from index 0 in order and stops at the first one that fails,
            // returning 0, so later platforms are not attempted. A null or empty list returns 1.
            // The count is re-read on every pass. For example, with three platforms where the
            // second fails, the third is never reached.
            int index = 0;
            if (0 < GetPlatformCount())
            {
                do 
                {
                    if (0 == UnInstallForeignPlatforms(index))
                    {
                        return 0;
                    }
                    index = (index + 1);
                } while (index < GetPlatformCount());
            }
            return 1;           
        }

        public static int UnInstallForeignPlatforms(int PlatformIndex)
        {
            PlatformInfo navInfo = getPlatfomInfo(PlatformIndex);

            // Must-uninstall clear means nothing is done and 1 is returned. Must set and can set
            // runs the uninstall step, which fails only on a non-zero code. Must set but can clear
            // is reported as an error without running anything. So m_Info 3 runs the uninstall, 2
            // fails at once, and 1 or 0 succeed with no action.
            if (0 != navInfo.MustUninstall())
            {
                if (0 != navInfo.CanUninstall())
                {
                    if (0 != runUnistallPlatfrom(null))
                    {
                        uninstallPlatformError(navInfo);
                        return 0;
                    }                  
                }
                else
                {
                    uninstallPlatformError(navInfo);
                    return 0;
                }
            }
            return 1;          
        }
        #endregion
    }
}
