/*
 * Fetches a control object from the provider for a path and assigns it to the inherited m_target
 * field. It forwards Start, Stop, Continue, Pause and Recycle to that object with no checks or
 * state of its own.
 */
namespace IISMigrTool.MigrationManagement.BaseObjects
{
	/// <summary>
	/// Summary description for CIISControl.
	/// </summary>
	public class CIISControl : CIISObject, IISMigrTool.MigrationCore.BaseCore.IISControl
	{
		private MigrationCore.BaseCore.IISControl m_inner = null;

		public CIISControl(MigrationCore.ProviderCore.IISProvider provider, string path) : base(provider, path)
		{
			m_inner = provider.GetControl(path);
			m_target = m_inner;
		}

		#region IIISControl Members

		public void Start()
		{
			m_inner.Start();
		}

		public void Stop()
		{
			m_inner.Stop();
		}

		public void Continue()
		{
			m_inner.Continue();
		}

		public void Pause()
		{
			m_inner.Pause();
		}

        public void Recycle()
        {
            m_inner.Recycle();
        }

		#endregion
	}
}
