/*
 * Serialises objects to XML and reads them back through callbacks. Writing wraps everything in a
 * dump root. Each object becomes an element named after its type's short name, and its public
 * string and Int64 fields become attributes. Fields whose type is registered as embedded become
 * child elements tagged with a fieldName attribute. Objects written between another object's
 * BeginWriteObject and EndWriteObject nest inside it. Reading maps each element name back to a
 * type, fills the attributes and assigns embedded children to the parent's field. Top-level or
 * returnable objects are reported to the ReadCallback at Begin and End.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.Serialization;
using System.Reflection;
using System.Xml;
using ForeignMigratorCore;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Read calls this with Begin when an element opens and with End when it closes. Returning
	/// false at Begin makes Read skip that element's whole subtree; the End result is ignored.
	/// </summary>
	public delegate bool ReadCallback(Object obj,  ReadStage stage);

	public enum ObjectMigrationStage { Begin, End };

	public class SerialXmlTextFormatter
	{
		public const string stringTypeConst = "System.String";
		public const string int64TypeConst = "System.Int64";
		public const string fieldNameConst = "fieldName";
		public const string dumpConst = "dump";

		/// <summary>
		/// Holds short type names (Type.Name, not full names); public fields of these types are
		/// written as child elements.
		/// </summary>
		private ArrayList		embeddedTypes;
        /// <summary>
        /// Holds short names of embedded types that still get Begin and End callbacks and stay on
        /// the read stack.
        /// </summary>
        private ArrayList returnableTypes;
		private XmlTextWriter	writer;
		private XmlTextReader	reader;
		private ReadCallback	readCallback;

		/// <summary>
		/// Together with nameSpace, rebuilds an element name into an assembly-qualified type name
		/// on read, so writer and reader must use the same values.
		/// </summary>
		private string assemblyName = null;
		private string nameSpace = null;

		/// <summary>
		/// Read-stack entry: the object plus the fieldName attribute it was read with, or null if
		/// it had none. EndReadObject uses this to decide whether to report the object.
		/// </summary>
		class ObjectDescription
		{
			public Object obj;
			public string fieldName;

			public ObjectDescription(Object obj, string fieldName)
			{
				this.obj = obj;
				this.fieldName = fieldName;
			}
		}

		/// <summary>
		/// Holds objects whose start tag is written but not yet closed, in opening order.
		/// </summary>
		private ArrayList openedElements = null;
		
		public SerialXmlTextFormatter(ReadCallback readCallback, string assemblyName, string nameSpace)
		{
			this.readCallback = readCallback;
			this.assemblyName = assemblyName;
			this.nameSpace = nameSpace;
			this.embeddedTypes = new ArrayList();
            this.returnableTypes = new ArrayList();
			this.openedElements = new ArrayList();
		}

		// определяет типы, которые должны записываться вложенными в тег объекта,
		// в который они симпортированы
        public void AddEmbeddedType(string type)
        {
            this.embeddedTypes.Add(type);
        }

        // определяет вложенные типы, для которых всё равно вызываются колбэки чтения
        public void AddReturnableType(string type)
        {
            this.returnableTypes.Add(type);
        }

		public void BeginWrite(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("Stream");
			}

			// A null encoding makes XmlTextWriter write UTF-8. No XML declaration is emitted,
			// because this code does not call WriteStartDocument.
			this.writer = new XmlTextWriter(stream, null);
			this.writer.Formatting = Formatting.Indented;
			// Read accepts only a document whose root is this element.
			this.writer.WriteStartElement(dumpConst);
		}

		public void EndWrite()
		{
			if (this.writer == null)
			{
				throw new NullReferenceException("XmlTextWriter");
			}

			// Closes only the innermost open element, so objects still open must be closed first
			// or this call ends one of them instead of the root.
			this.writer.WriteEndElement();
			this.writer.Flush();
		}

		public void BeginWriteObject(Object obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("object");
			}

			if (this.writer == null)
			{
				throw new NullReferenceException("XmlTextWriter");
			}

			// Read resolves this short name through nameSpace and assemblyName.
			this.writer.WriteStartElement(obj.GetType().Name);
			this.openedElements.Add(obj);
			// Attributes must be written now, because XmlTextWriter accepts attributes only while
			// the start tag is still open.
			this.WriteAttributes(obj);
		}

		public void EndWriteObject(Object obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("object");
			}

			// запись вложенных полей
			this.WriteEmbeddedFields(obj);

			// Embedded fields are written at closing time, so they follow any objects nested
			// between BeginWriteObject and EndWriteObject.
			this.writer.WriteEndElement();
			this.writer.Flush();
			// ArrayList.Remove drops the first entry equal to obj.
			this.openedElements.Remove(obj);
		}

		// Принудительное закрытие тегов в случае исключения
		// При возникновении исключения дамп получается не читабельным.
		// Это происходит из-за того, что нет закрывающего тега.
		// В этом случае закрываем открытые теги, и дамп получается читабельным до того места, 
		// где возникло исключение.
		public void ForceEndWrite()
		{
			// Each EndWriteObject removes the last entry, so the loop ends once all objects are
			// closed. The dump root stays open for EndWrite.
			while (this.openedElements.Count > 0)
			{
				object obj = this.openedElements[this.openedElements.Count - 1];
				FileLog.AddLog(string.Format("SerialXmlTextFormatter: force write end element for object {0}", obj));
				this.EndWriteObject(obj);
			}
		}

		public void WriteObject(Object obj)
		{
			this.BeginWriteObject(obj);
			this.EndWriteObject(obj);
		}

		public void Read(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("Stream");
			}

			this.reader = new XmlTextReader(stream);
			// With no resolver, external entities and DTDs are not fetched while reading.
			this.reader.XmlResolver = null;
			// Dropping whitespace nodes leaves the loop with elements, end elements and text.
			this.reader.WhitespaceHandling = WhitespaceHandling.None;

			if (this.reader.Read())
			{
				// MoveToContent skips a declaration, comments or processing instructions to reach
				// the root. Any root other than dump leaves the rest of the stream unread.
				this.reader.MoveToContent();
				if (this.reader.Name == dumpConst)
				{
					ArrayList objects = new ArrayList();

					// ReadInnerXml leaves the reader on the node after the skipped element.
					// skipRead makes the next pass handle that node instead of calling Read and
					// losing it.
					bool skipRead = false;
					while (skipRead || this.reader.Read())
					{
						skipRead = false;
						switch (this.reader.NodeType)
						{
							case XmlNodeType.Element:
								bool tryReadObject = this.BeginReadObject(objects);
								if (!tryReadObject)
								{
									// ReadInnerXml уже переводит чтение на следующий узел
									this.reader.ReadInnerXml();
									skipRead = true;
									break;
								}

								// A self-closing element such as <Account id="1"/> produces no
								// EndElement node, so its End is raised at once.
								if (this.reader.IsEmptyElement)
								{
									this.EndReadObject(objects);
								}
							break;

							// The closing tag of dump also arrives here; with an empty stack,
							// EndReadObject does nothing.
							case XmlNodeType.EndElement:
								this.EndReadObject(objects);
							break;
						}
					}
				}
			}
		}
		
		public bool BeginReadObject(ArrayList objects)
		{
			// StringDictionary keys are case-insensitive, so attribute names match fields
			// regardless of case, and a missing key reads as null.
			StringDictionary attributes = this.ReadCurrentAttributes();

			// For element Domain, namespace X and assembly Y, this builds X.Domain,Y.
			string typeFullName = this.nameSpace + "." + reader.Name + "," + this.assemblyName;
			Type t = null;
            try
            {
                t = Utilities.GetTypeByAssemblyQualifiedName(typeFullName, true);
            }
            catch (Exception e)
            {
                Logger.Logger.Warning(string.Format("Cannot get type corresponding <{0}> tag. Skip section.", this.reader.Name), e.Message);
                // Returning false makes Read skip this element and everything inside it.
                return false;
            }
            
            Object obj = null;
            try
            {
                obj = Activator.CreateInstance(t);
            }
            catch (MissingMethodException)
            {
                // отработка случая отсутствия Default constructor
                obj = FormatterServices.GetUninitializedObject(t);

            }
            

			this.ReadFromAttributes(obj, attributes);
			
			// добавление вычитанного объекта в родительский элемент на требуемое место
			if (objects.Count != 0 && attributes.ContainsKey(fieldNameConst))
			{
				// The parent is the top of the stack, the innermost accepted object; its public
				// field named by fieldName receives the new object.
				ObjectDescription parentObj = (ObjectDescription)objects[objects.Count - 1];
				parentObj.obj.GetType().GetField(attributes[fieldNameConst]).SetValue(parentObj.obj, obj);
			}
            
    		// Stays false when no callback is set, so without a callback every element is skipped
    		// and nothing is delivered.
    		bool tryReadObject = false;
			if (this.readCallback != null)
			{
				// генерить колбэки по необходимости
                if (!attributes.ContainsKey(fieldNameConst) || this.returnableTypes.Contains(this.reader.Name))
                {
                    // A plain embedded element never reaches the callback. After its assignment to
                    // the parent above, it returns false, so Read skips its own children.
                    tryReadObject = this.readCallback(obj, ReadStage.Begin);
                    if (tryReadObject)
                    {
                        // A missing fieldName stores null here, which makes this entry reportable
                        // in EndReadObject.
                        objects.Add(new ObjectDescription(obj, attributes[fieldNameConst]));
                    }
                }
	        }

            return tryReadObject;
		}

		public void EndReadObject(ArrayList objects)
		{
            // read колбэк для классов embedded в другие классы не генерится
			if (objects.Count != 0)
			{
				// Every entry BeginReadObject pushes passes the test below, so an end tag pops the
				// entry that its start tag pushed.
				ObjectDescription parentObj = (ObjectDescription)objects[objects.Count - 1];

				if (this.readCallback != null)
				{
                    if (parentObj.fieldName == null || returnableTypes.Contains(parentObj.obj.GetType().Name))
                    {
                        // The value returned at End is ignored.
                        this.readCallback(parentObj.obj, ReadStage.End);
                        objects.Remove(parentObj);
                    }

				}
			}
		}

		private StringDictionary ReadCurrentAttributes()
		{
			StringDictionary attributes = new StringDictionary();
			// Attributes are read only on an element. MoveToElement puts the reader back on it, so
			// Name and IsEmptyElement refer to the element again.
			if (this.reader.NodeType == XmlNodeType.Element)
			{
				while (this.reader.MoveToNextAttribute())
				{
					attributes[this.reader.Name] = this.reader.Value;
				}
				this.reader.MoveToElement();
			}

			return attributes;
		}

		private void ReadFromAttributes(Object obj, StringDictionary attributes)
		{
			// GetFields() returns public fields only, so non-public state is neither written nor
			// restored.
			FieldInfo[] fields = obj.GetType().GetFields();
			foreach (FieldInfo field in fields)
			{
				try
				{
					// Only string and Int64 fields are restored; fields of any other type keep
					// what construction left.
					if (field.FieldType.ToString() == stringTypeConst)
					{
						// прочитан аттрибут
						if (attributes[field.Name] != null)
						{
							field.SetValue(obj, attributes[field.Name]);
						}
					}
					else if (field.FieldType.ToString() == int64TypeConst)
					{
						// прочитано число
						if (attributes[field.Name] != null)
						{
							// Convert.ToInt64 turns "42" into 42. Non-numeric text such as "4x"
							// throws FormatException, which is handled below.
							field.SetValue(obj, Convert.ToInt64(attributes[field.Name]));
						}
					}
				}
				catch (Exception e)
				{
                    InvalidOperationException e2 = new InvalidOperationException(obj.GetType().Name + ": invalid attribute " + field.Name, e);
                    // The field keeps its prior value. The flag passed is true unless the cause
                    // was a FormatException.
                    Msc.HandleException(e2, !(e is FormatException), true);
				}
			}
		}
		
		private void WriteAttributes(Object obj)
		{
			FieldInfo[] fields = obj.GetType().GetFields();
			foreach (FieldInfo field in fields)
			{
				Object fieldValue = field.GetValue(obj);
				// Null fields are omitted, as are empty strings below, so both read back as
				// whatever the new object holds.
				if (fieldValue != null)
				{
					if (field.FieldType.ToString() == stringTypeConst)
					{
						string stringValue = (string)fieldValue;
						if (stringValue.Length > 0)
						{
							this.writer.WriteAttributeString(field.Name, stringValue);
						}
					}
					else if (field.FieldType.ToString() == int64TypeConst)
					{
						// Int64 values are written even when zero; for example, 0 becomes "0".
						this.writer.WriteAttributeString(field.Name, Convert.ToString(field.GetValue(obj)));
					}
				}
			}
		}

		public void WriteEmbeddedFields(Object obj)
		{
			FieldInfo[] fields = obj.GetType().GetFields();
			foreach (FieldInfo field in fields)
			{
				Type fieldType = field.FieldType;				
				// Matching uses the short type name, so same-named types from different namespaces
				// are treated alike.
				if (this.embeddedTypes.Contains(fieldType.Name))
				{					
					Object fieldValue = field.GetValue(obj);
					if( fieldValue != null)
					{
						this.BeginWriteObject(fieldValue);
						// fieldName falls between the child's attributes and its own embedded
						// children, and tells Read which parent field to assign.
						this.writer.WriteAttributeString(fieldNameConst, field.Name);
						this.EndWriteObject(fieldValue);
					}
				}
			}	
		}
	}
}
