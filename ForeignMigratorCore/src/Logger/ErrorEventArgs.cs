/*
 * Carries an exception to error and warning handlers. The Logger invokes handlers one by one,
 * stops at the first that sets Canceled, and treats the error as handled.
 */
namespace ForeignMigratorCore.Logger
{
	using System;

	[Serializable]
	public class ErrorEventArgs : EventArgs
	{
		#region properties
			private Exception m_error;
		public Exception Error
		{ get { return m_error; } }
		public bool Canceled
		{ 
			get { return m_canceled; }
			set { m_canceled = value; }
		}
		#endregion

		private bool m_canceled = false;
		#region ctor
			public ErrorEventArgs(Exception error)
		{
			m_error = error;
		}
		#endregion ctor
	}
}
