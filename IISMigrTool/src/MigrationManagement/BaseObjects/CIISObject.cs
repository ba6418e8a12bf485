using System.Runtime.InteropServices;

using IISMigrTool.MigrationCore.BaseCore;
using IISMigrTool.MigrationCore.ProviderCore;
using IISMigrTool.ExceptionProcessing;

namespace IISMigrTool.MigrationManagement.BaseObjects
{
	/// <summary>
	/// The base class for objects deriving from IISObjectCommand And implementing IISObjectCommand functionality.
	/// The base class for objects deriving from CIISObject.
	/// </summary>
	public abstract class CIISObjectCommand : IISObjectCommand
	{
		/// <summary>
		/// the instance of a clas IISObjectCommand
		/// </summary>
		protected IISObjectCommand m_target;

		/// <summary>
		/// default constructor
		/// </summary>
		public CIISObjectCommand()
		{

		}

		/// <summary>
		/// the method calls locally defined method with the same name
		/// </summary>
		/// <param name="methodName">Name of calling method</param>
		/// <param name="args">Parameters of calling method</param>
		/// <returns>the return value of calling method</returns>
		public object Invoke(string methodName, params object[] args)
		{
			return m_target.Invoke(methodName, args);
		}
	}

	/// <summary>
	/// The base class for objects deriving from IISObject And implementing IISObject functionality.
	/// </summary>
	public class CIISObject : CIISObjectCommand, IISObject
	{
		private IISObject m_inner = null;
		private string m_path = null;
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="provider">IIS Provider. The new instance of the IISObject will be created by call of GetObject provider</param>
		/// <param name="path">Path of creating IISObject</param>
		public CIISObject(IISProvider provider, string path)
		{
			// The provider may return null, as the ADSI provider does on a failed bind. Later
			// calls then fail on m_inner.
			m_inner = provider.GetObject(path);
			// Path returns this string as it was passed in, not the path reported by the provider.
			m_path = path;
			m_target = m_inner;
		}
		public IISProvider Provider
		{
			get
			{
				return m_inner.Provider;
			}
			set
			{
				m_inner.Provider = value;
			}
		}
		/// <summary>
		/// COM errors are logged and reported as 0, so a missing property looks the same as an
		/// empty one.
		/// </summary>
		public int GetPropertyValueCollectionCount(string name)
		{
			try
			{
				return m_inner.GetPropertyValueCollectionCount(name);
			}
			catch(COMException ex)
			{
				ExceptionHandler.Process(HandlingType.Logging, ex);
				return 0;
			}
		}
		/// <summary>
		/// COM errors are logged and turn into null. Other exceptions still propagate.
		/// </summary>
		public object GetPropertyValue(string name, int index)
		{
			try
			{
				return m_inner.GetPropertyValue(name, index);
			}
			catch(COMException ex)
			{
				ExceptionHandler.Process(HandlingType.Logging, ex);
				return null;
			}
		}

		/// <summary>
		/// Unlike the getters, COM errors here reach the caller.
		/// </summary>
		public void SetPropertyValue(string name, int index, object value)
		{
			m_inner.SetPropertyValue(name, index, value);
		}
		
		public bool IsPropertyExists(string propertyName)
		{
			return m_inner.IsPropertyExists(propertyName);
		}

		public void Commit()
		{
			m_inner.Commit();
		}

		public void Reload()
		{
			m_inner.Reload();
		}

		public string Path
		{
			get 
			{
				return m_path;
			}
		}

		public string Name
		{
			get 
			{
				return m_inner.Name;
			}
		}

		public IISObject ParentObject
		{
			get 
			{
				return m_inner.ParentObject;
			}
		}
		
		/// <summary>
		/// Returns the inner object as the enumerator, which the inner object must also implement.
		/// The inner object's state is shared with this wrapper.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			((System.Collections.IEnumerator)m_inner).Reset();
			return m_inner;
		}

		public bool MoveNext()
		{
			return ((System.Collections.IEnumerator)m_inner).MoveNext();
		}

		public void Reset()
		{
			((System.Collections.IEnumerator)m_inner).Reset();
		}
		
		public object Current
		{
			get
			{
				return ((System.Collections.IEnumerator)m_inner).Current;
			}
		}
	}
}
