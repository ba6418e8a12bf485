/*
 * Subclasses MailAccountRestoreEngine76 without adding members, so behaves as its base.
 */
using MailAccountRestore76;
using MailAccountRestore80;

namespace MailAccountRestore80
{
	public class MailAccountRestoreEngine80 : MailAccountRestoreEngine76
	{
		/// <summary>
		/// Only runs the base parameterless constructor.
		/// </summary>
		public MailAccountRestoreEngine80()
		{
		}


	}
}
