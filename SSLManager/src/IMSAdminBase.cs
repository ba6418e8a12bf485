/*
 * Declares a managed view of an unmanaged COM interface for a hierarchical metadata store. Keys
 * are addressed by a handle plus a wide-string path, and values travel in METADATA_RECORD structs.
 * A caller gets a handle from OpenKey, passes it with paths to the key and data methods, and
 * releases it with CloseKey. Every method is marked PreserveSig, so each returns its raw HRESULT
 * as Int32, and callers must check failures themselves because none are thrown as exceptions.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SSLManager
{
    /// <summary>
    /// ComImport with InterfaceIsIUnknown binds calls by vtable slot rather than by name, so the
    /// members below must keep exactly this order, and adding or removing one shifts every later
    /// call. The Guid is the interface ID the runtime asks the COM object for.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("70B51430-B6CA-11d0-B9B9-00A0C922E750")]
    internal interface IMSAdminBase
    {
        /// <summary>
        /// A negative return value is a failure HRESULT; zero or positive means success.
        /// </summary>
        [PreserveSig]
        Int32 AddKey([In] IntPtr hMDHandle, [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDPath);

        [PreserveSig]
        Int32 DeleteKey([In] IntPtr hMDHandle, [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDPath);

        [PreserveSig]
        Int32 DeleteChildKeys([In] IntPtr hMDHandle, [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDPath);

        /// <summary>
        /// The marshaler copies the native string back into the StringBuilder, so it needs enough
        /// capacity before the call.
        /// </summary>
        [PreserveSig]
        Int32 EnumKeys(
            [In] IntPtr hMDHandle,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDPath,
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszMDName,
            [In] Int32 dwMDEnumObjectIndex);

        [PreserveSig]
        Int32 CopyKey(
            [In] IntPtr hMDSourceHandle,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDSourcePath,
            [In] IntPtr hMDDestHandle,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDDestPath,
            [In] Boolean bMDOverwriteFlag,
            [In] Boolean bMDCopyFlag);

        [PreserveSig]
        Int32 RenameKey(
            [In] IntPtr hMDHandle,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDPath,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDNewName);

        /// <summary>
        /// pbMDData is a raw IntPtr, so the bytes it points to are not marshaled; the caller must
        /// keep that unmanaged memory allocated for the whole call.
        /// </summary>
        [PreserveSig]
        Int32 SetData(
            [In] IntPtr hMDHandle,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDPath,
            [In, Out] ref METADATA_RECORD pmdrMDData);

        /// <summary>
        /// The record goes by reference and is copied back after the call. The out length needs no
        /// value beforehand and holds only what the native side writes.
        /// </summary>
        [PreserveSig]
        Int32 GetData(
            [In] IntPtr hMDHandle,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDPath,
            [In, Out] ref METADATA_RECORD pmdrMDData,
            [Out] out Int32 pdwMDRequiredDataLen);

        [PreserveSig]
        Int32 DeleteData(
            [In] IntPtr hMDHandle,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDPath,
            [In] Int32 dwMDIdentifier,
            [In] Int32 dwMDDataType);

        /// <summary>
        /// Here the length is ref rather than out, so callers must assign it before the call and
        /// read it afterwards.
        /// </summary>
        [PreserveSig]
        Int32 EnumData(
            [In] IntPtr hMDHandle,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDPath,
            [In, Out] ref METADATA_RECORD pmdrMDData,
            [In] Int32 dwMDEnumDataIndex,
            [In, Out] ref Int32 pdwMDRequiredDataLen);

        /// <summary>
        /// The marshaler sizes the native buffer for pbMDBuffer from the StringBuilder's capacity,
        /// so that capacity bounds what dwMDBufferSize may describe.
        /// </summary>
        [PreserveSig]
        Int32 GetAllData(
            [In] IntPtr hMDHandle,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDPath,
            [In] Int32 dwMDAttributes,
            [In] Int32 dwMDUserType,
            [In] Int32 dwMDDataType,
            [In, Out] ref Int32 pdwMDNumDataEntries,
            [In, Out] ref Int32 pdwMDDataSetNumber,
            [In] Int32 dwMDBufferSize,
            [Out] StringBuilder pbMDBuffer,
            [In, Out] ref Int32 pdwMDRequiredBufferSize);

        [PreserveSig]
        Int32 DeleteAllData(
            [In] IntPtr hMDHandle,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDPath,
            [In] Int32 dwMDUserType,
            [In] Int32 dwMDDataType);

        [PreserveSig]
        Int32 CopyData(
            [In] IntPtr hMDSourceHandle,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDSourcePath,
            [In] IntPtr hMDDestHandle,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDDestPath,
            [In] Int32 dwMDAttributes,
            [In] Int32 dwMDUserType,
            [In] Int32 dwMDDataType,
            [In] Boolean bMDCopyFlag);

        /// <summary>
        /// Uses the same buffer pattern as GetAllData: a preset StringBuilder capacity with a ref
        /// required size.
        /// </summary>
        [PreserveSig]
        Int32 GetDataPaths(
            [In] IntPtr hMDHandle,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDPath,
            [In] Int32 dwMDIdentifier,
            [In] Int32 dwMDDataType,
            [In] Int32 dwMDBufferSize,
            [Out] StringBuilder pszBuffer,
            [In, Out] ref Int32 pdwMDRequiredBufferSize);

        /// <summary>
        /// The handle written to phMDNewHandle is an unmanaged value that nothing frees
        /// automatically, so it has to be passed to CloseKey.
        /// </summary>
        [PreserveSig]
        Int32 OpenKey(
            [In] IntPtr hMDHandle,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDPath,
            [In] Int32 dwMDAccessRequested,
            [In] Int32 dwMDTimeOut,
            [Out] out IntPtr phMDNewHandle);

        /// <summary>
        /// Takes a handle obtained from OpenKey.
        /// </summary>
        [PreserveSig]
        Int32 CloseKey([In] IntPtr hMDHandle);

        [PreserveSig]
        Int32 ChangePermissions([In] IntPtr hMDHandle, [In] Int32 dwMDTimeOut, [In] Int32 dwMDAccessRequested);

        [PreserveSig]
        Int32 SaveData();

        /// <summary>
        /// pmdhiInfo is a raw pointer, so the caller supplies unmanaged memory for whatever the
        /// callee writes.
        /// </summary>
        [PreserveSig]
        Int32 GetHandleInfo([In] IntPtr hMDHandle, IntPtr pmdhiInfo);

        [PreserveSig]
        Int32 GetSystemChangeNumber([In, Out] ref Int32 pdwSystemChangeNumber);

        [PreserveSig]
        Int32 GetDataSetNumber(
            [In] IntPtr hMDHandle,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDPath,
            [In, Out] ref Int32 pdwMDDataSetNumber);

        /// <summary>
        /// The time value is passed as a raw pointer to memory the caller allocates and owns.
        /// </summary>
        [PreserveSig]
        Int32 SetLastChangeTime(
            [In] IntPtr hMDHandle,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDPath,
            [In] IntPtr pftMDLastChangeTime,
            [In] Boolean bLocalTime);

        [PreserveSig]
        Int32 GetLastChangeTime(
            [In] IntPtr hMDHandle,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDPath,
            [Out] IntPtr pftMDLastChangeTime,
            [In] Boolean bLocalTime);

        /// <summary>
        /// These parameterless members must stay in place because each one fixes the vtable slot of
        /// every member after it.
        /// </summary>
        [PreserveSig]
        Int32 KeyExchangePhase1();

        [PreserveSig]
        Int32 KeyExchangePhase2();

        [PreserveSig]
        Int32 Backup(
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDBackupLocation,
            [In] Int32 dwMDVersion,
            [In] Int32 dwMDFlags);

        [PreserveSig]
        Int32 Restore(
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDBackupLocation,
            [In] Int32 dwMDVersion,
            [In] Int32 dwMDFlags);

        /// <summary>
        /// pszMDBackupLocation is marshaled both ways: its current text is sent in, and its
        /// capacity limits what comes back. pftMDBackupTime points to caller-owned memory.
        /// </summary>
        [PreserveSig]
        Int32 EnumBackups(
            [In, MarshalAs(UnmanagedType.LPWStr), Out] StringBuilder pszMDBackupLocation,
            [In, Out] ref Int32 pdwMDVersion,
            [In] IntPtr pftMDBackupTime,
            [In] Int32 dwMDEnumIndex);

        [PreserveSig]
        Int32 DeleteBackup(
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszMDBackupLocation,
            [In] Int32 dwMDVersion);

        [PreserveSig]
        Int32 UnmarshalInterface([In] IntPtr piadmbwInterface);

        [PreserveSig]
        Int32 GetServerGuid();
    }
}
