/*
 * Adapts System.DirectoryServices entries to the IISObject, IISContainer and IISControl
 * interfaces. DSEntry wraps a DirectoryEntry with indexed property access, commit, reload and
 * late-bound Invoke. DSObject enumerates the entry's property names, DSContainer enumerates its
 * children instead, and DSControl invokes service verbs by name. DSProvider builds a new wrapper
 * for the path on every call and never returns null. GetEnumerator returns the object itself, so
 * all enumerations of one object share its cursor.
 */
using System.Collections;
using System.DirectoryServices;

using IISMigrTool.MigrationCore.ProviderCore;
using IISMigrTool.MigrationCore.BaseCore;
using ForeignMigratorCore.Logger;

namespace IISMigrTool.MetabaseProviders.DSProvider
{
	class DSEntry
	{
		protected DirectoryEntry     m_entry = null;
		
		public DSEntry(string path)
		{
			m_entry = new DirectoryEntry(path);
		}

		public DSEntry(DirectoryEntry entry)
		{
			m_entry = entry;
		}

		public int GetPropertyValueCollectionCount(string name)
		{
			PropertyValueCollection properyCollection = GetPropertyValueCollection(name);
			return properyCollection.Count;
		}

		public object GetPropertyValue(string name, int index)
		{
			PropertyValueCollection properyCollection = GetPropertyValueCollection(name);
			if(index < 0 || index >= properyCollection.Count)
			{
				throw new System.ArgumentOutOfRangeException("index");
			}

			return properyCollection[index];
		}

		public void SetPropertyValue(string name, int index, object value)
		{
			PropertyValueCollection properyCollection = GetPropertyValueCollection(name);
			if(index < 0 || index >= properyCollection.Count)
			{
				throw new System.ArgumentOutOfRangeException("index");
			}

			// The change goes into the entry's cached collection and is written at once by Commit,
			// so each call is one write.
			properyCollection[index] = value;
			Commit();
		}

		public void Commit()
		{
			m_entry.CommitChanges();
		}

		public void Reload()
		{
			m_entry.RefreshCache();
		}

		public object Invoke(string methodName, params object[] args)
		{
			return m_entry.Invoke(methodName, args);
		}

		public DirectoryEntry Entry
		{
			get 
			{
				return m_entry;
			}
		}

		private PropertyValueCollection GetPropertyValueCollection(string name)
		{
			if(name == null)
			{
				throw new System.ArgumentNullException("name");
			}

			PropertyValueCollection properyCollection = m_entry.Properties[name];
			// A null collection for the name is reported as ArgumentOutOfRangeException.
			if(properyCollection == null)
			{
				throw new System.ArgumentOutOfRangeException("name");
			}
			return properyCollection;
		}
	}

	/// <summary>
	/// Enumeration yields property names. The enumerator is created by both constructors.
	/// </summary>
	class DSObject : DSEntry, IISObject
	{
		protected IISProvider m_provider = null;
		private System.Collections.IEnumerator m_enumerator = null;

		public DSObject(IISProvider provider, string path) : base(path)
		{
			m_provider = provider;
			m_enumerator = m_entry.Properties.PropertyNames.GetEnumerator();
		}

		public DSObject(IISProvider provider, DirectoryEntry entry) : base(entry)
		{
			m_provider = provider;
			m_enumerator = m_entry.Properties.PropertyNames.GetEnumerator();
		}

		public IISProvider Provider
		{
			set
			{
				m_provider = value;
			}
			get
			{
				return m_provider;
			}
		}

		public string Path
		{
			get
			{
				return m_entry.Path;
			}
		}

		public string Name
		{
			get
			{
				return m_entry.Name;
			}
		}

		public bool IsPropertyExists(string propertyName)
		{
			if(propertyName == null)
			{
				throw new System.ArgumentNullException("propertyName");
			}
			if(propertyName == string.Empty)
			{
				throw new System.ArgumentException("propertyName");
			}
			try 
			{
				return m_entry.Properties.Contains(propertyName);
			} 
			catch (System.Runtime.InteropServices.COMException ex)
			{
				// A COMException with this code is read as the property not existing; any other
				// COM error is rethrown.
				if(ex.ErrorCode == -2147463162)
				{
					return false;
				}
				throw ex;
			}
		}

		public IISObject ParentObject
		{
			get
			{
				// Builds a new wrapper around the DirectoryEntry parent on each access, using this
				// object's provider.
				return new DSObject(this.Provider, m_entry.Parent);
			}
		}

		//IEnumerable Members
		public System.Collections.IEnumerator GetEnumerator()
		{
			this.Reset();
			return this;
		}
		
		//IEnumerator Members
		public void Reset()
		{
			m_enumerator.Reset();
		}

		public object Current
		{
			get
			{
				try
				{
					return m_enumerator.Current;
				}
				catch (System.Runtime.InteropServices.COMException ex)
				{
					// A COM failure reading the current name is logged and yields an empty string
					// so enumeration can go on.
					Logger.IgnoreError("DSObject::" + Path, ex);
					return string.Empty;
				}
			}
		}

		public bool MoveNext()
		{
			return m_enumerator.MoveNext();
		}
	}

	class DSContainer : DSObject, IISContainer
	{
		private const string KEY_TYPE = "KeyType";
		/// <summary>
		/// Hides the property-name cursor of DSObject; this one walks child entries, and the
		/// counting and lookup methods below move it.
		/// </summary>
		private System.Collections.IEnumerator m_enumerator = null;

		public DSContainer(IISProvider provider, string path) : base(provider, path)
		{
			m_enumerator = m_entry.Children.GetEnumerator();
		}

		/// <summary>
		/// Counts by walking every child, so each call costs one full pass over the children.
		/// </summary>
		public int GetCount()
		{
			int i=0;
			this.Reset();
			while(this.MoveNext())
			{
				i++;
			}
			return i;
		}

		public IISObject GetObject(int index)
		{
			if(index < 0 || index >= GetCount())
				throw new System.ArgumentOutOfRangeException("index");
			int i = 0;
			// Iterates Children directly rather than through the shared cursor.
			foreach (DirectoryEntry child in m_entry.Children)
			{
				if(i==index)
				{
					return new DSObject(m_provider, child);
				}
				i++;
			}
			return null;
		}
		
		public int GetCount(string keyType)
		{
			if(keyType == null)
			{
				return GetCount();
			}

			int i=0;
			this.Reset();
			while(this.MoveNext())
			{
				// Current yields a DSObject, which Cast unwraps to its DirectoryEntry. A child
				// whose KeyType cannot be read keeps a null key type and is never counted, because
				// a null keyType returns earlier.
				DSObject child = new DSObject(m_provider, Cast(this.Current));
				string curKeyType = null;
				try
				{
					curKeyType = (string)child.GetPropertyValue(KEY_TYPE, 0);
				}
				catch
				{
				}
				if(curKeyType == keyType)
				{
					i++;
				}
			}
			return i;
		}
		
		public IISObject GetObject(string keyType, int index)
		{
			// index is checked against the count of all children. With types A, B, A and keyType
			// A, index 1 returns the third child, and index 2 passes the check but returns null.
			if(index < 0 || index >= GetCount())
			{
				throw new System.ArgumentOutOfRangeException("index");
			}

			int i=0;
			this.Reset();
			while(this.MoveNext())
			{
				DSObject child = new DSObject(m_provider, Cast(this.Current));
				string curKeyType = null;
				try
				{
					curKeyType = (string)child.GetPropertyValue(KEY_TYPE, 0);
				}
				catch
				{
				}
				if(curKeyType == keyType)
				{
					if(i==index)
					{
						return child;
					}
					i++;
				}
			}
			return null;
		}

		public IISObject GetObject(string schemaClassName, string relativePath)
		{
			// A null schemaClassName searches children by name alone.
			if(schemaClassName != null)
			{
				return new DSObject(m_provider, m_entry.Children.Find(relativePath, schemaClassName));
			}
			
			return new DSObject(m_provider, m_entry.Children.Find(relativePath));
		}
		
		public IISObject CreateObject(string schemaClassName, string relativeName)
		{
			// The new child is committed on its own entry before being wrapped.
			DirectoryEntry newItem = m_entry.Children.Add(relativeName, schemaClassName);
			newItem.CommitChanges();
			return new DSObject(m_provider, newItem);
		}
		
		public int DeleteObject(string schemaClassName, string relativeName)
		{
			DirectoryEntry deletingItem = m_entry.Children.Find(relativeName, schemaClassName);
			m_entry.Children.Remove(deletingItem);
			// Removal is committed on this container's entry; the method returns 0 whenever no
			// exception is thrown.
			Commit();
			return 0;
		}

		/// <summary>
		/// Accepts a raw DirectoryEntry or a DSObject, since Current returns wrappers; anything
		/// else throws ArgumentException.
		/// </summary>
		private DirectoryEntry Cast(object obj)
		{
			if(obj is DirectoryEntry)
			{
				return (DirectoryEntry)obj;
			}
			else if(obj is DSObject)
			{
				return ((DSObject)obj).Entry;
			}
			else
			{
				throw new System.ArgumentException();
			}
		}

		//IEnumerable Members
		public new System.Collections.IEnumerator GetEnumerator()
		{
			this.Reset();
			return this;
		}

		//IEnumerator Members
		public new bool MoveNext()
		{
			return m_enumerator.MoveNext();
		}

		public new void Reset()
		{
			m_enumerator.Reset();
		}

		public new object Current
		{
			get
			{
				// Each read wraps the current child in a new DSObject with its own property-name
				// enumerator.
				return new DSObject(Provider, Cast(m_enumerator.Current));
			}
		}
	}

	class DSControl : DSObject, IISControl
	{
		public DSControl(IISProvider provider, string path) : base(provider, path)
		{
		}

		public void Start()
		{
			// Dispatched through DirectoryEntry.Invoke on the entry bound to this control's path.
			this.Invoke("Start");
		}
			
		public void Stop()
		{
			this.Invoke("Stop");
		}
			
		public void Continue()
		{
			this.Invoke("Continue");
		}
		
		public void Pause()
		{
			this.Invoke("Pause");
		}

		public void Recycle()
		{
			this.Invoke("Recycle");
		}
	}

	public class DSProvider : IISProvider
	{
		public DSProvider()
		{
		}

		public string GetProviderInfo()
		{
			return "Directory Services provider";
		}

		public IISObject GetObject(string path)
		{
			return new DSObject(this, path);
		}

		public IISContainer GetContainer(string path)
		{
			return new DSContainer(this, path);
		}

		public IISControl GetControl(string path)
		{
			return new DSControl(this, path);
		}
	}
}
