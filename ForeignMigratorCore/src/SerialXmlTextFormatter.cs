using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.Win32;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Provides functionality for 'primitive' serialiation to xml format.
	/// Only fields of type System.String and System.Int64 are serialized
	/// </summary>
	public class SerialXmlTextFormatter
	{
		public const string stringTypeConst = "System.String";
		public const string int64TypeConst = "System.Int64";
		public const string fieldNameConst = "fieldName";
		public const string dumpConst = "dump";

		// types of objects wich are fields of serializable object. Listed items can fields of
		// serializable objects only.
		private ArrayList embeddedTypes;
		/// <summary>
		/// Names of embedded types whose read callbacks still run when they appear as a parent's
		/// field.
		/// </summary>
		private ArrayList returnableTypes;

		private string assemblyName = null;
		private string nameSpace = null;
		private XmlTextWriter writer;
		private XmlTextReader reader;
		/// <summary>
		/// Objects whose start element is written and whose end element is not, in the order they
		/// were opened; ForceEndWrite closes them from last to first.
		/// </summary>
		private ArrayList openedElements = null;
		private ReadCallback readCallback;

		private class ObjectDescription
		{
			public object obj;
			public string fieldName;
			public ObjectDescription(object obj, string fieldName)
			{
				this.obj = obj;
				this.fieldName = fieldName;
			}
		};

		/// <summary>
		/// Creates a new SerialXmlTextFormatter instance
		/// </summary>
		/// <param name="readCallback">Callback function will be called thru deserialization process</param>
		/// <param name="assemblyName">Specifies the assembly from which objects' types should be searched</param>
		/// <param name="nameSpace">Specifies the namespace from which objects' types should be searched</param>
		public SerialXmlTextFormatter(ReadCallback readCallback, string assemblyName, string nameSpace)
		{
			this.readCallback = readCallback;
			this.assemblyName = assemblyName;
			this.nameSpace = nameSpace;

			embeddedTypes = new ArrayList();
			returnableTypes = new ArrayList();
			openedElements = new ArrayList();
		}

		public void AddEmbeddedType(string type)
		{
			embeddedTypes.Add(type);
		}

		public void AddReturnableType(string type)
		{
			returnableTypes.Add(type);
		}

		/// <summary>
		/// Begin serialization to xml format writer into stream
		/// </summary>
		/// <param name="stream"></param>
		public void BeginWrite(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("Stream");

			// A null encoding makes the writer emit UTF-8 with no encoding declaration.
			writer = new XmlTextWriter(stream, null);
			writer.Formatting = Formatting.Indented;
			writer.WriteStartElement(dumpConst);
		}

		/// <summary>
		/// End serialization to xml format writing into stream
		/// </summary>
		public void EndWrite()
		{
			if (writer == null)
				throw new NullReferenceException("XmlTextWriter");

			writer.WriteEndElement();
			writer.Flush();
		}

		/// <summary>
		/// Begin serialization object to xml format writing into stream
		/// </summary>
		/// <param name="obj"></param>
		public void BeginWriteObject(object obj)
		{
			if (obj == null)
				throw new ArgumentNullException("object");

			if (writer == null)
				throw new NullReferenceException("XmlTextWriter");

			writer.WriteStartElement(obj.GetType().Name);
			// This must match EndWriteObject on the same instance; Remove drops the first equal
			// entry, so an object may appear only once among the open ones.
			openedElements.Add(obj);
			WriteAttributes(obj);
		}


		/// <summary>
		/// End serialization object to xml format writing into stream
		/// </summary>
		/// <param name="obj"></param>
		public void EndWriteObject(object obj)
		{
			if (obj == null)
				throw new ArgumentNullException("object");

			// Embedded fields are written as children, so they have to come after the attributes
			// and before the end tag.
			WriteEmbeddedFields(obj);
			writer.WriteEndElement();
			writer.Flush();
			openedElements.Remove(obj);
		}

		public void ForceEndWrite()
		{
			while (openedElements.Count > 0)
			{
				object o = openedElements[openedElements.Count - 1];
				string message = string.Format("SerialXmlTextFormatter: force write end element for object {0}", o);
				FileLog.AddLog(message);
				EndWriteObject(o);
			}
		}

		/// <summary>
		/// Serialization object to xml format writing into stream
		/// </summary>
		/// <param name="obj"></param>
		public void WriteObject(object obj)
		{
			BeginWriteObject(obj);
			EndWriteObject(obj);
		}

		/// <summary>
		/// Deserialization from xml format into objects
		/// </summary>
		/// <param name="stream"></param>
		public void Read(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("Stream");

			reader = new XmlTextReader(stream);
			reader.XmlResolver = null;
			reader.WhitespaceHandling = WhitespaceHandling.None;
			if (reader.Read())
			{
				reader.MoveToContent();
				if (reader.Name == dumpConst)
				{
					ArrayList processedObjects = new ArrayList();
					if (BeginReadObject(processedObjects))
					{
						bool skipRead = false;
						// After ReadInnerXml the reader already sits on the next node, so one Read
						// is skipped to avoid stepping past it.
						while (skipRead || reader.Read())
						{
							skipRead = false;
							switch (reader.NodeType)
							{
								case XmlNodeType.Element:
									if (!BeginReadObject(processedObjects))
									{
										// A tag that has no type or is refused by the callback is
										// skipped together with all of its content.
										reader.ReadInnerXml();
										skipRead = true;
									}
									else if (reader.IsEmptyElement)
										EndReadObject(processedObjects);

									break;
								case XmlNodeType.EndElement:
									EndReadObject(processedObjects);
									break;
							};
						};
						// This closes the first object opened by the BeginReadObject call before
						// the loop.
						EndReadObject(processedObjects);
					}
					else
						reader.ReadInnerXml();
				}
			}
		}

		public bool BeginReadObject(ArrayList objects)
		{
			// read attributes of current element
			StringDictionary attributes = ReadCurrentAttributes();

			// Type of object is nameSpace.objectName,assemblyName
			string fullTypeName = nameSpace + "." + reader.Name + "," + assemblyName;
			Type t = null;

			// Get type and validate
			try
			{
				t = Utilities.GetTypeByAssemblyQualifiedName(fullTypeName, true);
			}
			catch (Exception ex)
			{
				Logger.Logger.Warning(string.Format("Cannot get type corresponding <{0}> tag. Skip section.", reader.Name), ex.Message);
				return false;
			}

			object obj = null;
			try
			{
				// from non abstract type
				obj = Activator.CreateInstance(t);
			}
			catch (MissingMethodException)
			{
				// from abstract (incomplete)
				obj = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
			}

			ReadFromAttributes(obj, attributes);

			// make reference to parent object's field
			if ((objects.Count > 0) && (attributes.ContainsKey(fieldNameConst)))
			{
				// start find parent object with field which type equals to current tag
				ObjectDescription item = (ObjectDescription)objects[objects.Count - 1];
				item.obj.GetType().GetField(attributes[fieldNameConst]).SetValue(item.obj, obj);
			}

			bool processed = false;
			// and call read callback
			if (readCallback != null)
			{
				// A field object reaches the callback only when its type name is on the returnable
				// list; other field objects are only set on the parent.
				if (!attributes.ContainsKey(fieldNameConst) || returnableTypes.Contains(reader.Name))
				{
					processed = readCallback(obj, ReadStage.Begin);
					if (processed)
						objects.Add(new ObjectDescription(obj, attributes[fieldNameConst]));
				}
			}

			return processed;
		}

		public void EndReadObject(ArrayList objects)
		{
			if (objects.Count > 0)
			{
				ObjectDescription item = (ObjectDescription)objects[objects.Count - 1];
				if (readCallback != null)
				{
					// Field objects that are not returnable stay on the stack, so a later End can
					// close the wrong object.
					if (item.fieldName == null || returnableTypes.Contains(item.obj.GetType().Name))
					{
						readCallback(item.obj, ReadStage.End);
						objects.Remove(item);
					}
				}
			}
		}

		private StringDictionary ReadCurrentAttributes()
		{
			StringDictionary attributes = new StringDictionary();

			if (reader.NodeType == XmlNodeType.Element)
			{
				// read from all element attributes
				while (reader.MoveToNextAttribute())
					attributes[reader.Name] = reader.Value;

				reader.MoveToElement();
			}
			return attributes;
		}

		private void ReadFromAttributes(object obj, StringDictionary attributes)
		{
			// dald all fields of obj
			FieldInfo[] fia = (obj.GetType()).GetFields();
			foreach (FieldInfo fi in fia)
			{
				try
				{
					// set from attributes current field's type
					if (fi.FieldType.ToString() == stringTypeConst)
					{
						if (attributes[fi.Name] != null)
							fi.SetValue(obj, attributes[fi.Name]);
					}
					else if (fi.FieldType.ToString() == int64TypeConst)
					{
						if (attributes[fi.Name] != null)
							fi.SetValue(obj, Convert.ToInt64(attributes[fi.Name]));
					}
				}
				catch (Exception ex)
				{
					InvalidOperationException ioe = new InvalidOperationException(
						obj.GetType().Name + ": invalid attribute " + fi.Name, ex);
					// A number that cannot be parsed is reported as not fatal; any other failure
					// is fatal.
					bool isFatal = !(ex is FormatException);
					Msc.HandleException(ioe, isFatal, true);
				}
			}
		}

		private void WriteAttributes(object obj)
		{
			FieldInfo[] fia = (obj.GetType()).GetFields();
			foreach (FieldInfo fi in fia)
			{
				// attributes must be initialized
				object field = fi.GetValue(obj);
				if (field != null)
				{
					if (fi.FieldType.ToString() == stringTypeConst)
					{
						// zero len attributes are not wrote
						string s = field as string;
						// Empty strings are not written, so on reading the field keeps its default
						// value and not "".
						if (s.Length > 0)
							writer.WriteAttributeString(fi.Name, s);
					}
					else if (fi.FieldType.ToString() == int64TypeConst)
					{
						// Int64 fields are always written, zero included; this is only reached for
						// non-null values since the field is boxed.
						writer.WriteAttributeString(fi.Name, Convert.ToString(fi.GetValue(obj)));
					}
				}
			}
		}

		public void WriteEmbeddedFields(object obj)
		{
			// find all obj's fields
			FieldInfo[] fia = (obj.GetType()).GetFields();
			foreach (FieldInfo fi in fia)
			{
				// if obj's field type is in embeddedFields
				if (embeddedTypes.Contains(fi.FieldType.Name))
				{
					object field = fi.GetValue(obj);
					if (field != null)
					{
						BeginWriteObject(field);
						// This attribute goes after WriteAttributes of the field's own object, so
						// a field called "fieldName" on that object would be written twice.
						writer.WriteAttributeString(fieldNameConst, fi.Name);
						EndWriteObject(field);
					}
				}
			}
		}
	}
}
