/*
 * Declares FTPProviderFlags, the capability bits FtpProvider tests in its Can* properties, and two
 * plain option enums.
 */
using System;

namespace FTPMigrMng
{
	[Flags]
	public enum FTPProviderFlags
	{
		CanDomainList = 0x00000001,
		CanBackup = 0x00000002,
		CanRestore = 0x00000004,
		CanCheckDomain = 0x00000008,
    }

	public enum AnonymousFTPMigration
	{
		Migrate,
		CreateUser,
		CreateFTPUser,
	}

	public enum ExistingContentMigration
	{
		Overwrite,
		Skip,
		NewFileName,
		NewFolderName,
	}
}
