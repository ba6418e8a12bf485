/*
 * Describes one virtual folder of a user: its virtual name, with an empty name marking the root,
 * its source path and its access bits.
 */
using System;

namespace FTPMigrMng
{
	[Flags]
	public enum FtpVirtuaFolderAccess
	{
		None =	0,
		ReadFile		= 0x00000001,
		WriteFile		= 0x00000002,
		ReadWriteFile	= 0x00000003,	
		AppendFile		= 0x00000004,
		DeleteFile		= 0x00000008,
		ExecuteFile		= 0x00000010,
		FullAccessFile	= 0x0000001F,

		ListDir			= 0x0000100,
		CreateDir		= 0x0000200,
		DeleteDir		= 0x0000400,
		InheritSubDirs	= 0x0000800,
		/// <summary>
		/// FullAccessFile sets all five file bits; FulLAccessDir covers list, create and delete but
		/// not InheritSubDirs (0x800).
		/// </summary>
		FulLAccessDir	= 0x0000700,
		}

	public class FtpVirtuaFolder
	{
		public FtpVirtuaFolder()
		{
		}

		public FtpVirtuaFolder(string VirtualName, string DumpPath, FtpVirtuaFolderAccess Access)
		{
			m_VirtualName = VirtualName;
			m_DumpPath = DumpPath;
			m_FolderAccess = Access;
		}

		public FtpVirtuaFolder(FtpVirtuaFolder folder)
			: this (folder.m_VirtualName,folder.m_DumpPath,folder.m_FolderAccess)
		{
		}

		public string m_VirtualName;
		/// <summary>
		/// Source folder path; FtpProvider.backupFtpDomainContent replaces it with the
		/// backup-relative copy name or null.
		/// </summary>
		public string m_DumpPath;
		public FtpVirtuaFolderAccess m_FolderAccess = FtpVirtuaFolderAccess.None;

		public bool IsRoot
		{
			get
			{
				return (string.Empty == m_VirtualName);
			}
		}
	}
}
