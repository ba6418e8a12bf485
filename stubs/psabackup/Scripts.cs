// Stand-in for the target panel's psabackup library: what the panel does for a committed client,
// domain, server setting or ODBC data source (createUtilsScript queues it as actions of the commit).
using System;
using System.IO;
using psaobsolete;

namespace psabackup
{
	public partial class domain
	{
		/// <summary>
		/// A domain with physical hosting gets its virtual host folders under the panel's
		/// HTTPD_VHOSTS_D when its domain is committed.
		/// </summary>
		public void createUtilsScript(CommonEnv env, ObjectDesc desc, client owner)
		{
			if (m_htype != "vrt_hst")
				return;
			string vhostDir = Path.Combine(psa.getInstance()["HTTPD_VHOSTS_D"], m_name);
			env.addCustomAction(new CreateDirectoryAction(CustomActionPhase.PreDomainCommit, Path.Combine(vhostDir, "httpdocs")));
			env.addCustomAction(new CreateDirectoryAction(CustomActionPhase.PreDomainCommit, Path.Combine(vhostDir, "httpsdocs")));
		}
	}

	/// <summary>
	/// The panel stand-in has nothing to set up for a client, a server setting or a data source
	/// beyond their rows.
	/// </summary>
	public partial class client
	{
		public void createUtilsScript(CommonEnv env, ObjectDesc desc)
		{
		}
	}

	public partial class misc
	{
		public void createUtilsScript(CommonEnv env, ObjectDesc desc)
		{
		}
	}

	public partial class dsn
	{
		public void createUtilsScript(CommonEnv env, ObjectDesc desc)
		{
		}
	}
}
