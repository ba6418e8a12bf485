/*
 * Adapts ADSI COM objects to the tool's IISObject, IISContainer and IISControl interfaces.
 * ADSIProvider binds a path through ADsGetObject and returns an ADSIObject, or an ADSIContainer
 * when the schema class is a container; GetControl wraps the bound object in ADSIControl.
 * ADsObject forwards IADs members to the wrapped COM object, ADSIObject enumerates its schema's
 * property names, and ADSIContainer enumerates children instead. GetEnumerator returns the wrapper
 * itself, so every enumeration of one object shares a single cursor.
 */
using System;
using ActiveDs;
using System.Runtime.InteropServices;

using IISMigrTool.MigrationCore.ProviderCore;
using IISMigrTool.MigrationCore.BaseCore;
using ForeignMigratorCore.Logger;

namespace IISMigrTool.MetabaseProviders.ADSIProvider
{
	class ADsObject : ActiveDs.IADs
	{
		protected ActiveDs.IADs    m_iads = null;

		public ADsObject(ActiveDs.IADs iads)
		{
			// Unwraps a wrapper passed in, so m_iads holds the raw COM object even when callers
			// such as GetControl or ADSIContainer pass an ADSIObject.
			m_iads = (iads is ADsObject) ? ((ADsObject)iads).m_iads : iads;
		}

		public string ADsPath
		{
			get { return m_iads.ADsPath; }
		}

		public string Class
		{
			get { return m_iads.Class; }
		}

		public object Get(string name)
		{
			return m_iads.Get(name);
		}

		public string GUID
		{
			get { return m_iads.GUID; }
		}

		public void GetInfoEx(object properties, int reserved)
		{
			m_iads.GetInfoEx(properties, reserved);
		}

		public object GetEx(string name)
		{
			return m_iads.GetEx(name);
		}

		public void GetInfo()
		{
			m_iads.GetInfo();
		}

		public string Name
		{
			get { return m_iads.Name; }
		}

		public string Parent
		{
			get { return m_iads.Parent; }
		}

		public void Put(string name, object value)
		{
			m_iads.Put(name, value);
		}

		public void PutEx(int controlCode, string name, object value)
		{
			m_iads.PutEx(controlCode, name, value);
		}

		public string Schema
		{
			get { return m_iads.Schema; }
		}

		public void SetInfo()
		{
			m_iads.SetInfo();
		}

		/// <summary>
		/// Late-bound call by name through reflection on the COM object, used by ADSIControl for
		/// Start, Stop and the other verbs; the method's return value comes back as object.
		/// </summary>
		public object Invoke(string methodName, params object[] args)
		{
			Type type = m_iads.GetType();
			return type.InvokeMember(methodName, System.Reflection.BindingFlags.InvokeMethod, null, m_iads, args);
		}
	}


	class ADSIObject : ADsObject, IISObject
	{
		protected IISProvider m_provider = null;
		/// <summary>
		/// Cursor over m_propertyNames, created once in FillProperiesList; Reset rewinds it rather
		/// than rebuilding the list.
		/// </summary>
		private System.Collections.IEnumerator m_enumerator = null;
		private System.Collections.ArrayList m_propertyNames = new System.Collections.ArrayList();

		public ADSIObject(ActiveDs.IADs iads, IISProvider provider) : base(iads)
		{
			m_provider = provider;

			// Every construction fetches the schema class through the provider, which
			// FillProperiesList casts to ADSIProvider.
			FillProperiesList();
		}

		public int GetPropertyValueCollectionCount(string name)
		{
			object[] properyCollection = GetPropertyValueCollection(name);
			return properyCollection.Length;
		}

		public object GetPropertyValue(string name, int index)
		{
			object[] properyCollection = GetPropertyValueCollection(name);
			if(index < 0 || index >= properyCollection.Length)
			{
				throw new ArgumentOutOfRangeException("index");
			}

			return properyCollection[index];
		}

		/// <summary>
		/// Reads the whole value list, replaces one entry, writes the full list back with Put and
		/// commits at once. For values [a, b, c] and index 1 the stored list becomes [a, value, c];
		/// a single value counts as a one-element list, so only index 0 is accepted.
		/// </summary>
		public void SetPropertyValue(string name, int index, object value)
		{
			object[] properyCollection = GetPropertyValueCollection(name);
			if(index < 0 || index >= properyCollection.Length)
			{
				throw new ArgumentOutOfRangeException("index");
			}

			properyCollection[index] = value;
			m_iads.Put(name, properyCollection);
			Commit();
		}
		
		/// <summary>
		/// Answers from the schema property names gathered at construction, not from the values
		/// currently set on the object.
		/// </summary>
		public bool IsPropertyExists(string propertyName)
		{
			if(propertyName == null)
			{
				throw new ArgumentNullException("propertyName");
			}
			if(propertyName == string.Empty)
			{
				throw new ArgumentException("propertyName");
			}
			return m_propertyNames.Contains(propertyName);
		}

		public void Commit()
		{
			m_iads.SetInfo();
		}

		public void Reload()
		{
			m_iads.GetInfo();
		}

		public string Path
		{
			get 
			{
				return m_iads.ADsPath;
			}
		}

		public IISProvider Provider
		{
			get 
			{
				return m_provider;
			}
			set 
			{
				m_provider = value;
			}
		}

		public IISObject ParentObject
		{
			get 
			{
				return Provider.GetObject(m_iads.Parent);
			}
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			this.Reset();
			return this;
		}

		public bool MoveNext()
		{
			return m_enumerator.MoveNext();
		}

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
				catch(COMException ex)
				{
					// A COM failure reading the current name is logged and yields an empty string
					// so enumeration can go on.
					Logger.IgnoreError("ADSIObject::" + this.Path, ex);
					return string.Empty;
				}
			}
		}

		private object[] GetPropertyValueCollection(string name)
		{
			try
			{
				if(name == null)
				{
					throw new ArgumentNullException("name");
				}

				object property = m_iads.Get(name);
				// An array result is returned as is; a scalar is wrapped in a one-element array so
				// callers can index both the same way.
				if(property.GetType().IsArray)
				{
					return (object[])property;
				}
				return new object[] {property};
			}
			catch
			{
				// Logs the object path and property name, then rethrows the original exception,
				// including the ArgumentNullException for a null name.
				Logger.Error("ADSIObject::GetPropertyValueCollection", this.ADsPath + "::" + name);
				throw;
			}
		}
	
		private void FillProperiesList()
		{
			ActiveDs.IADsClass iadsClass = ((ADSIProvider)m_provider).GetClass(m_iads);

			// Mandatory and optional properties may each be an array of names or a single string;
			// empty names are skipped, and mandatory names come first in enumeration order.
			object obj = iadsClass.MandatoryProperties;
			if(obj.GetType().IsArray)
			{
				foreach(string propertyName in (Array)obj)
				{
					if(propertyName.Length != 0)
					{
						m_propertyNames.Add(propertyName);
					}
				}
			}
			else
			{
				if(((string)obj).Length != 0)
				{
					m_propertyNames.Add((string)obj);
				}
			}

			obj = iadsClass.OptionalProperties;
			if(obj.GetType().IsArray)
			{
				foreach(string propertyName in (Array)obj)
				{
					if(propertyName.Length != 0)
					{
						m_propertyNames.Add(propertyName);
					}
				}
			}
			else
			{
				if(((string)obj).Length != 0)
				{
					m_propertyNames.Add((string)obj);
				}
			}

			m_enumerator = m_propertyNames.GetEnumerator();
		}
	}

	class ADSIContainer : ADSIObject, IISContainer
	{
		private const string	KEY_TYPE = "KeyType";
		private ActiveDs.IADsContainer m_iadsContainer = null;
		/// <summary>
		/// Hides the base property-name cursor; this one walks child objects, and every count and
		/// index lookup below moves it.
		/// </summary>
		private System.Collections.IEnumerator m_enumerator = null;

		public ADSIContainer(ActiveDs.IADsContainer iadsContainer, ActiveDs.IADs iads, IISProvider provider) : base(iads, provider)
		{
			m_iadsContainer = iadsContainer;
			m_enumerator = m_iadsContainer.GetEnumerator();
		}

		public int GetCount()
		{
			return m_iadsContainer.Count;
		}

		public IISObject GetObject(int index)
		{
			if(index < 0 || index >= GetCount())
			{
				throw new ArgumentOutOfRangeException("index");
			}

			int i = 0;
			this.Reset();
			while(this.MoveNext())
			{
				if(i == index)
				{
					// Current already returns an ADSIObject; the base constructor unwraps it, so
					// the new wrapper holds the raw child.
					return new ADSIObject(Cast(this.Current), m_provider);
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

			int i = 0;
			this.Reset();
			while(this.MoveNext())
			{
				ADSIObject child = new ADSIObject(Cast(this.Current), m_provider);
				string curKeyType = null;
				try
				{
					// A child whose KeyType cannot be read keeps a null key type and is never
					// counted, because a null keyType returns earlier. For children typed A, B, A,
					// GetCount("A") is 2.
					curKeyType = (string)child.GetPropertyValue(KEY_TYPE, 0);
				}
				catch
				{
				}
				if(curKeyType == keyType)
				{
					i ++;
				}
			}
			return i;
		}
	
		public IISObject GetObject(string keyType, int index)
		{
			if(keyType == null)
			{
				return GetObject(index);
			}
			
			if(index < 0 || index >= GetCount(keyType))
			{
				throw new ArgumentOutOfRangeException("index");
			}

			int i = 0;
			this.Reset();
			while(this.MoveNext())
			{
				ADSIObject child = new ADSIObject(Cast(this.Current), m_provider);
				string curKeyType = null;
				try
				{
					curKeyType = (string)child.GetPropertyValue(KEY_TYPE, 0);
				}
				catch
				{
				}
				// index counts only matching children: with types A, B, A and keyType A, index 1
				// skips B and returns the third child.
				if(curKeyType == keyType)
				{
					if(i == index)
					{
						return child;
					}
					i ++;
				}
			}
			return null;
		}
		
		public IISObject GetObject(string schemaClassName, string relativePath)
		{
			return new ADSIObject(Cast(m_iadsContainer.GetObject(schemaClassName, relativePath)), m_provider);
		}
	
		public IISObject CreateObject(string schemaClassName, string relativeName)
		{
			object newItem = m_iadsContainer.Create(schemaClassName, relativeName);
			// SetInfo is called on this container's own IADs; the new child is then wrapped.
			this.SetInfo();
			return new ADSIObject(Cast(newItem), m_provider);
		}
	
		public int DeleteObject(string schemaClassName, string relativeName)
		{
			m_iadsContainer.Delete(schemaClassName, relativeName);
			return 0;
		}

		private ActiveDs.IADs Cast(object obj)
		{
			return (ActiveDs.IADs)obj;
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
			// Takes a fresh enumerator from the COM container instead of rewinding the existing
			// one.
			m_enumerator = m_iadsContainer.GetEnumerator();
		}

		public new object Current
		{
			get
			{
				return new ADSIObject(Cast(m_enumerator.Current), this.Provider);
			}
		}
	}

	class ADSIControl : ADSIObject, IISControl
	{
		public ADSIControl(ActiveDs.IADs iads, IISProvider provider) : base(iads, provider)
		{

		}

		public void Start()
		{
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

	public class ADSIProvider : IISProvider
	{
		[DllImport("Activeds", CharSet=CharSet.Unicode, ExactSpelling=true)]
		public static extern int ADsGetObject(string path, 
			[In, Out]ref Guid iid, 
			[Out, MarshalAs(UnmanagedType.Interface)]out object ppObject);

		public ADSIProvider()
		{

		}

		public string GetProviderInfo()
		{
			return "ADSI provider";
		}

		public IISObject GetObject(string path)
		{
			Guid iid = new Guid("FD8256D0-FD15-11CE-ABC4-02608C9E7553"); //IADs
			object obj;
			// A nonzero HRESULT yields null rather than an exception.
			int hr = ADsGetObject(path, ref iid, out obj);
			if(hr == 0)
			{
				ADSIObject adsObj = new ADSIObject(Cast(obj), this);
				return (IISObject)adsObj;
			}
			return null;
		}

		public IISContainer GetContainer(string path)
		{
			Guid iid = new Guid("FD8256D0-FD15-11CE-ABC4-02608C9E7553"); //IADs
			object obj;
			int hr = ADsGetObject(path, ref iid, out obj);
			if(hr == 0)
			{
				ActiveDs.IADs iads = Cast(obj);

				// The schema class is checked for its Container flag. Only containers are bound
				// again for IADsContainer; any failed step or non-container path returns null.
				iid = new Guid("C8F93DD0-4AE0-11CF-9E73-00AA004A5691"); //IADsClass
				object objClass;
				hr = ADsGetObject(iads.Schema, ref iid, out objClass);
				if(hr == 0)
				{
					ActiveDs.IADsClass iadsClass = (ActiveDs.IADsClass)objClass;
					if(iadsClass.Container)
					{
						iid = new Guid("001677D0-FD16-11CE-ABC4-02608C9E7553"); //IID_IADsContainer
						object objCont;
						hr = ADsGetObject(path, ref iid, out objCont);
						if(hr == 0)
						{
							ActiveDs.IADsContainer iadsContainer = Cast2(objCont);
							ADSIContainer adsContainer = new ADSIContainer(iadsContainer, iads, this);
							return adsContainer;
						}
					}
				}
			}
			return null;
		}

		public IISControl GetControl(string path)
		{
			ADSIObject adsObj = (ADSIObject)GetObject(path);
			if(adsObj == null)
			{
				return null;
			}
			// ADSIControl's base constructor unwraps adsObj to the same COM object and looks up
			// its schema class again.
			return new ADSIControl(adsObj, adsObj.Provider);
		}

		/// <summary>
		/// Returns null for a null object or a failed bind of its Schema path.
		/// </summary>
		public IADsClass GetClass(IADs iads)
		{
			if(iads == null)
			{
				return null;
			}

			Guid iid = new Guid("C8F93DD0-4AE0-11CF-9E73-00AA004A5691"); //IADsClass
			object objClass;
			int hr = ADsGetObject(iads.Schema, ref iid, out objClass);
			if(hr != 0)
			{
				return null;
			}
			return (ActiveDs.IADsClass)objClass;
		}

		private ActiveDs.IADs Cast(object obj)
		{
			return (ActiveDs.IADs)obj;
		}

		private ActiveDs.IADsContainer Cast2(object obj)
		{
			return (ActiveDs.IADsContainer)obj;
		}
	}
}
