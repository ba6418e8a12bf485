// Stand-in for the target panel's psabackup library: DbObject, the base of the row classes, which
// writes a row to its table of the panel database (values as parameters), and ObjectDesc, the
// description of one restored object.
using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using psaobsolete;

namespace psabackup
{
	/// <summary>
	/// The panel database table of a row class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class TableAttribute : Attribute
	{
		public readonly string Name;

		public TableAttribute(string name)
		{
			Name = name;
		}
	}

	public abstract class DbObject
	{
		/// <summary>
		/// The column values as last written, to find the row again when the table has no id.
		/// </summary>
		private Hashtable m_written = null;

		public string TableName
		{
			get { return ((TableAttribute)Attribute.GetCustomAttribute(GetType(), typeof(TableAttribute))).Name; }
		}

		/// <summary>
		/// Whether the field's column holds text (true) or a number (the ids: "id" and "*_id").
		/// </summary>
		public static bool fieldType(FieldInfo field)
		{
			string column = field.Name.Substring(2);
			return field.FieldType == typeof(string) && column != "id" && !column.EndsWith("_id");
		}

		private FieldInfo[] columns()
		{
			ArrayList result = new ArrayList();
			foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (field.Name.StartsWith("m_"))
					result.Add(field);
			}
			return (FieldInfo[])result.ToArray(typeof(FieldInfo));
		}

		/// <summary>
		/// A field without a value (null or empty) leaves its column to the table's default.
		/// </summary>
		private static bool isUnset(string value)
		{
			return value == null || value == string.Empty;
		}

		private static bool isNewId(string id)
		{
			return id == null || id == string.Empty || id == "0";
		}

		/// <summary>
		/// Inserts the row (the fields that have a value). A row with an id field and no id yet ("0"
		/// or none) gets the id the database gives it.
		/// </summary>
		public void insert(CommonEnv env)
		{
			QueryBuilder query = new QueryBuilder(env.db);
			FieldInfo idField = GetType().GetField("m_id");
			foreach (FieldInfo field in columns())
			{
				string value = (string)field.GetValue(this);
				if (isUnset(value) || (field == idField && isNewId(value)))
					continue;
				query.add(field.Name.Substring(2), value, fieldType(field));
			}
			long id = query.execInsert(TableName);
			if (idField != null && isNewId((string)idField.GetValue(this)))
				idField.SetValue(this, id.ToString());
			remember();
		}

		/// <summary>
		/// Writes the fields that have a value again to the row (found by its id, or by the values it
		/// was written with when the table has none).
		/// </summary>
		public void saveAgain(CommonEnv env)
		{
			QueryBuilder values = new QueryBuilder(env.db);
			foreach (FieldInfo field in columns())
			{
				if (!isUnset((string)field.GetValue(this)) && field.Name != "m_id")
					values.add(field.Name.Substring(2), (string)field.GetValue(this), fieldType(field));
			}

			// limits, permissions and parameters share their id with the other rows of their list.
			QueryBuilder keys = new QueryBuilder(env.db);
			FieldInfo idField = GetType().GetField("m_id");
			if (idField != null && !isNewId((string)idField.GetValue(this)) && !(this is limit || this is permission || this is parameter))
			{
				keys.add("id", (string)idField.GetValue(this), false);
			}
			else
			{
				if (m_written == null)
					throw new InvalidOperationException("saveAgain of a " + GetType().Name + " row that was not written");
				foreach (DictionaryEntry column in m_written)
					keys.add(((string)column.Key).Substring(2), (string)column.Value, fieldType(GetType().GetField((string)column.Key)));
			}
			values.execUpdate(TableName, keys);
			remember();
		}

		private void remember()
		{
			m_written = new Hashtable();
			foreach (FieldInfo field in columns())
			{
				if (!isUnset((string)field.GetValue(this)))
					m_written[field.Name] = field.GetValue(this);
			}
		}
	}

	public enum RestoreStatus
	{
		NotRestored,
		/// <summary>
		/// Written to the panel database by this restore.
		/// </summary>
		Inserted,
		/// <summary>
		/// Found in the panel database; the object takes the existing row's id.
		/// </summary>
		Mapped
	}

	/// <summary>
	/// One object of the restore: its row, its XML description and its links to the objects it
	/// belongs to and those that belong to it.
	/// </summary>
	public class ObjectDesc
	{
		public object m_obj;
		public XmlElement m_xml;
		public RestoreStatus m_status = RestoreStatus.NotRestored;
		public ArrayList m_childs = new ArrayList();
		public ArrayList m_parents = new ArrayList();

		public ObjectDesc(object obj, XmlElement xml)
		{
			m_obj = obj;
			m_xml = xml;
		}

		public void saveAgain(CommonEnv env)
		{
			((DbObject)m_obj).saveAgain(env);
		}
	}
}
