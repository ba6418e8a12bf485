/*
 * Bit flags naming mail server provider capabilities, meant to be combined with bitwise OR.
 */
using System;

namespace MailMigratorCommon
{
	[Flags]
	public enum MailSrvProviderFlags
	{
		BackupMessages		= 0x0001,
		RestoreMessages		= 0x0002,
		BackupAccounts		= 0x0004,
		RestoreAccounts		= 0x0008,
		CheckAccount		= 0x0010,
		/// <summary>
		/// Equals 0x0007, leaving out RestoreAccounts and CheckAccount.
		/// </summary>
		OptimalFlags = (BackupMessages | RestoreMessages | BackupAccounts)
	}
}
