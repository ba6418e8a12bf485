// Stand-in for the IIS metabase (IIS://localhost/..., reached through System.DirectoryServices or
// ADSI on Windows): an IISProvider over a metabase file in the IIS 6 MetaBase.xml form, found at
// <HKLM\SOFTWARE\Microsoft\InetStp InstallPath>/MetaBase.xml as on IIS 6. Each element is one key:
// Location="/LM/W3SVC/1/ROOT" is the path, the element name the KeyType (IIsConfigObject: none),
// the other attributes the properties (multi-values one a line, flags as "AccessRead | AccessScript",
// TRUE/FALSE, numbers). Reads serve the keys and properties; Stop, DeleteObject and Commit write
// the file. Compiled into IISMigrTool.dll; CIISManager takes it when not on Windows.
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using IISMigrTool.MigrationCore.BaseCore;
using IISMigrTool.MigrationCore.ProviderCore;
using Microsoft.Win32;

namespace IISMigrTool.MetabaseProviders
{
	public class MetaBaseFileProvider : IISProvider
	{
		private static readonly string[] s_flagNames = { "AccessRead", "AccessWrite", "AccessExecute", "AccessSSL", "AccessSource", "AccessScript", "AuthAnonymous", "AuthBasic", "AuthNTLM", "AuthMD5", "EnableDirBrowsing", "EnableDefaultDoc", "DirBrowseShowDate", "DirBrowseShowTime", "DirBrowseShowSize", "DirBrowseShowExtension", "DirBrowseShowLongDate" };
		private static readonly int[] s_flagValues = { 0x1, 0x2, 0x4, 0x8, 0x10, 0x200, 0x1, 0x2, 0x4, 0x10, unchecked((int)0x80000000), 0x40000000, 0x2, 0x4, 0x8, 0x10, 0x20 };

		private static readonly string[] s_ownProperties = { "Path", "ServerBindings", "ServerComment", "ServerState" };

		private string m_file;
		private XmlDocument m_doc;

		public MetaBaseFileProvider()
		{
		}

		public string GetProviderInfo()
		{
			return "MetaBase.xml file provider";
		}

		public IISObject GetObject(string path)
		{
			return new MetaBaseObject(this, path);
		}

		public IISContainer GetContainer(string path)
		{
			return new MetaBaseContainer(this, path);
		}

		public IISControl GetControl(string path)
		{
			return new MetaBaseObject(this, path);
		}

		private XmlElement root
		{
			get
			{
				if (m_doc == null)
					Load();
				return m_doc.DocumentElement;
			}
		}

		internal void Load()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp"))
			{
				m_file = Path.Combine((string)key.GetValue("InstallPath"), "MetaBase.xml");
			}
			m_doc = new XmlDocument();
			m_doc.Load(m_file);
		}

		internal void Save()
		{
			m_doc.Save(m_file);
		}

		/// <summary>
		/// "IIS://machine/W3SVC/1" is the key "/LM/W3SVC/1".
		/// </summary>
		internal static string Location(string path)
		{
			string rest = path.Substring(path.IndexOf("//") + 2);
			int slash = rest.IndexOf('/');
			return slash < 0 ? "/LM" : "/LM" + rest.Substring(slash).TrimEnd('/');
		}

		internal XmlElement Find(string location)
		{
			XmlElement element = find(location);
			if (element == null)
				throw new COMException("The system cannot find the path specified: " + location, unchecked((int)0x80070003));
			return element;
		}

		private XmlElement find(string location)
		{
			foreach (XmlElement element in root.GetElementsByTagName("*"))
			{
				if (String.Compare(element.GetAttribute("Location"), location, true) == 0)
					return element;
			}
			return null;
		}

		/// <summary>
		/// The keys one level below the location, in file order.
		/// </summary>
		internal ArrayList Children(string location)
		{
			Find(location);
			ArrayList children = new ArrayList();
			foreach (XmlElement element in root.GetElementsByTagName("*"))
			{
				string child = element.GetAttribute("Location");
				if (child.Length > location.Length + 1 && child.StartsWith(location + "/", StringComparison.OrdinalIgnoreCase) && child.IndexOf('/', location.Length + 1) < 0)
					children.Add(element);
			}
			return children;
		}

		/// <summary>
		/// Removes the key and every key below it.
		/// </summary>
		internal void Delete(string location)
		{
			Find(location);
			ArrayList doomed = new ArrayList();
			foreach (XmlElement element in root.GetElementsByTagName("*"))
			{
				string key = element.GetAttribute("Location");
				if (String.Compare(key, location, true) == 0 || key.StartsWith(location + "/", StringComparison.OrdinalIgnoreCase))
					doomed.Add(element);
			}
			foreach (XmlElement element in doomed)
				element.ParentNode.RemoveChild(element);
		}

		/// <summary>
		/// A property the key lacks is inherited from the nearest key above that has it, as IIS
		/// does, except the properties that belong to one key.
		/// </summary>
		internal object[] Values(XmlElement element, string name)
		{
			if (name == "KeyType")
				return new object[] { element.LocalName == "IIsConfigObject" ? String.Empty : element.LocalName };
			string location = element.GetAttribute("Location");
			while (!element.HasAttribute(name))
			{
				if (Array.IndexOf(s_ownProperties, name) >= 0 || location.LastIndexOf('/') <= 0)
					return new object[0];
				location = location.Substring(0, location.LastIndexOf('/'));
				element = find(location) ?? element;
			}
			ArrayList values = new ArrayList();
			foreach (string line in element.GetAttribute(name).Split('\n'))
			{
				string value = line.Trim();
				if (value.Length > 0 || values.Count == 0)
					values.Add(typed(value));
			}
			return values.ToArray();
		}

		private static object typed(string value)
		{
			int number;
			if (value == "TRUE" || value == "FALSE")
				return value == "TRUE";
			if (Int32.TryParse(value, out number))
				return number;
			if (value.Length > 0 && Array.IndexOf(s_flagNames, value.Split('|')[0].Trim()) >= 0)
			{
				number = 0;
				foreach (string flag in value.Split('|'))
					number |= s_flagValues[Array.IndexOf(s_flagNames, flag.Trim())];
				return number;
			}
			return value;
		}
	}

	/// <summary>
	/// One key: enumerating it gives its property names.
	/// </summary>
	class MetaBaseObject : IISControl
	{
		protected MetaBaseFileProvider m_provider;
		protected string m_path;
		protected string m_location;
		private IEnumerator m_enumerator;

		public MetaBaseObject(MetaBaseFileProvider provider, string path)
		{
			m_provider = provider;
			m_path = path.TrimEnd('/');
			m_location = MetaBaseFileProvider.Location(path);
		}

		public IISProvider Provider
		{
			get { return m_provider; }
			set { m_provider = (MetaBaseFileProvider)value; }
		}

		public string Path
		{
			get { return m_path; }
		}

		public string Name
		{
			get { return m_path.Substring(m_path.LastIndexOf('/') + 1); }
		}

		public IISObject ParentObject
		{
			get { return new MetaBaseObject(m_provider, m_path.Substring(0, m_path.LastIndexOf('/'))); }
		}

		public int GetPropertyValueCollectionCount(string name)
		{
			return m_provider.Values(m_provider.Find(m_location), name).Length;
		}

		public object GetPropertyValue(string name, int index)
		{
			object[] values = m_provider.Values(m_provider.Find(m_location), name);
			if (index < 0 || index >= values.Length)
				throw new ArgumentOutOfRangeException("index");
			return values[index];
		}

		/// <summary>
		/// Property writes throw in this stub, unlike the IIS metabase, where a key's properties
		/// can be set and then committed.
		/// </summary>
		public void SetPropertyValue(string name, int index, object value)
		{
			throw new NotSupportedException("SetPropertyValue");
		}

		public bool IsPropertyExists(string propertyName)
		{
			return m_provider.Values(m_provider.Find(m_location), propertyName).Length > 0;
		}

		public void Commit()
		{
			m_provider.Save();
		}

		public void Reload()
		{
			m_provider.Load();
		}

		/// <summary>
		/// Of the server methods only Stop is served: it sets ServerState to 4 (stopped).
		/// </summary>
		public object Invoke(string methodName, params object[] args)
		{
			if (methodName != "Stop")
				throw new NotSupportedException(methodName);
			m_provider.Find(m_location).SetAttribute("ServerState", "4");
			m_provider.Save();
			return null;
		}

		/// <summary>
		/// Start, Continue, Pause and Recycle throw NotSupportedException in this stub, unlike IIS,
		/// where a web server's Start, Pause and Continue change its state.
		/// </summary>
		public void Start() { Invoke("Start"); }
		public void Stop() { Invoke("Stop"); }
		public void Continue() { Invoke("Continue"); }
		public void Pause() { Invoke("Pause"); }
		public void Recycle() { Invoke("Recycle"); }

		public IEnumerator GetEnumerator()
		{
			Reset();
			return this;
		}

		public virtual void Reset()
		{
			ArrayList names = new ArrayList();
			XmlElement element = m_provider.Find(m_location);
			names.Add("KeyType");
			foreach (XmlAttribute attribute in element.Attributes)
			{
				if (attribute.Name != "Location" && attribute.Name.IndexOf(':') < 0 && attribute.Name != "xmlns")
					names.Add(attribute.Name);
			}
			m_enumerator = names.GetEnumerator();
		}

		public virtual bool MoveNext()
		{
			if (m_enumerator == null)
				Reset();
			return m_enumerator.MoveNext();
		}

		public virtual object Current
		{
			get { return m_enumerator.Current; }
		}
	}

	/// <summary>
	/// A key with children: enumerating it gives the child keys.
	/// </summary>
	class MetaBaseContainer : MetaBaseObject, IISContainer
	{
		private IEnumerator m_children;

		public MetaBaseContainer(MetaBaseFileProvider provider, string path) : base(provider, path)
		{
		}

		private MetaBaseObject child(XmlElement element)
		{
			string location = element.GetAttribute("Location");
			return new MetaBaseObject(m_provider, m_path + location.Substring(location.LastIndexOf('/')));
		}

		public int GetCount()
		{
			return m_provider.Children(m_location).Count;
		}

		public IISObject GetObject(int index)
		{
			return child((XmlElement)m_provider.Children(m_location)[index]);
		}

		public int GetCount(string keyType)
		{
			int count = 0;
			foreach (XmlElement element in m_provider.Children(m_location))
			{
				if ((string)m_provider.Values(element, "KeyType")[0] == keyType)
					count++;
			}
			return count;
		}

		public IISObject GetObject(string keyType, int index)
		{
			foreach (XmlElement element in m_provider.Children(m_location))
			{
				if ((string)m_provider.Values(element, "KeyType")[0] == keyType && index-- == 0)
					return child(element);
			}
			throw new ArgumentOutOfRangeException("index");
		}

		public IISObject GetObject(string schemaClassName, string relativePath)
		{
			return new MetaBaseObject(m_provider, m_path + "/" + relativePath);
		}

		/// <summary>
		/// Creating a key throws in this stub, unlike the IIS metabase, which creates the child key
		/// of the given class.
		/// </summary>
		public IISObject CreateObject(string schemaClassName, string relativeName)
		{
			throw new NotSupportedException("CreateObject");
		}

		public int DeleteObject(string schemaClassName, string relativeName)
		{
			m_provider.Delete(m_location + "/" + relativeName);
			m_provider.Save();
			return 0;
		}

		public override void Reset()
		{
			m_children = m_provider.Children(m_location).GetEnumerator();
		}

		public override bool MoveNext()
		{
			if (m_children == null)
				Reset();
			return m_children.MoveNext();
		}

		public override object Current
		{
			get { return child((XmlElement)m_children.Current); }
		}
	}
}
