using System;
using System.Collections;
using System.Collections.Specialized;

namespace RestoreCommon
{
	/// <summary>
	/// Runs the panel utilities of one restore. Each engine runs its utilities through the
	/// executor it gives to Init.
	/// </summary>
	public interface IZalnotorUtilsExecutor
	{
		void ExecWebSrvMng(IList domainNames);
		void ExecFtpMng(IList domainNames);
		void ExecDnsMng(IList domainNames);
		void ExecCFMng(IList domainIDs);
		void ExecMchk(IList domainNames);
	}

	/// <summary>
	/// Collects the domains the restore engines register for each panel utility, so that each
	/// utility runs once per restore (ExecAllUtils) and not once per engine.
	/// </summary>
	public class ZalnotorUtilsMonitor
	{
		private static readonly ZalnotorUtilsMonitor m_instance = new ZalnotorUtilsMonitor();

		private IZalnotorUtilsExecutor m_executor = null;
		private ArrayList m_dnsMng = new ArrayList();
		private ArrayList m_webSrvMng = new ArrayList();
		private ArrayList m_ftpMng = new ArrayList();
		private ArrayList m_cfMng = new ArrayList();
		private ArrayList m_mchk = new ArrayList();

		private ZalnotorUtilsMonitor()
		{
		}

		public static ZalnotorUtilsMonitor Instance
		{
			get { return m_instance; }
		}

		public void Init(IZalnotorUtilsExecutor executor)
		{
			m_executor = executor;
		}

		public void RegisterDnsMng(IList domainNames)
		{
			register(m_dnsMng, domainNames);
		}

		public void RegisterWebSrvMng(IList domainNames)
		{
			register(m_webSrvMng, domainNames);
		}

		public void RegisterFtpMng(IList domainNames)
		{
			register(m_ftpMng, domainNames);
		}

		public void RegisterCFMng(IList domainIDs)
		{
			register(m_cfMng, domainIDs);
		}

		public void RegisterMchk(IList domainNames)
		{
			register(m_mchk, domainNames);
		}

		/// <summary>
		/// Runs each utility once for all the domains registered for it, in the order DNS, web,
		/// FTP, ColdFusion, mail check, then forgets them. Nothing runs before Init.
		/// </summary>
		public void ExecAllUtils()
		{
			if (m_executor == null)
				return;

			ArrayList dnsMng = take(ref m_dnsMng);
			ArrayList webSrvMng = take(ref m_webSrvMng);
			ArrayList ftpMng = take(ref m_ftpMng);
			ArrayList cfMng = take(ref m_cfMng);
			ArrayList mchk = take(ref m_mchk);

			if (dnsMng.Count > 0)
				m_executor.ExecDnsMng(dnsMng);
			if (webSrvMng.Count > 0)
				m_executor.ExecWebSrvMng(webSrvMng);
			if (ftpMng.Count > 0)
				m_executor.ExecFtpMng(ftpMng);
			if (cfMng.Count > 0)
				m_executor.ExecCFMng(cfMng);
			if (mchk.Count > 0)
				m_executor.ExecMchk(mchk);
		}

		private static void register(ArrayList list, IList items)
		{
			if (items == null)
				throw new ArgumentNullException("items");

			foreach (object item in items)
			{
				if (!list.Contains(item))
					list.Add(item);
			}
		}

		private static ArrayList take(ref ArrayList list)
		{
			ArrayList result = list;
			list = new ArrayList();
			return result;
		}
	}
}
