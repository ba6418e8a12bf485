/*
 * Wraps a provider container for one path and, when given a child key type, limits counting,
 * indexing and enumeration to children whose KeyType property matches it. The constructor fetches
 * the inner container from the provider and also assigns it to the inherited m_target field. The
 * instance is its own enumerator: GetEnumerator resets the inner cursor and returns this. Every
 * loop over one container therefore shares a single position, and a nested loop over the same
 * object moves the outer one.
 */
using System.Collections;

namespace IISMigrTool.MigrationManagement.BaseObjects
{
	public class CIISContainer : CIISObject, IISMigrTool.MigrationCore.BaseCore.IISContainer
	{
        private const string KEY_TYPE = "KeyType";

		private MigrationCore.BaseCore.IISContainer m_inner = null;
        /// <summary>
        /// Null means unfiltered. Any other value, string.Empty included, sends GetCount,
        /// GetObject(int) and MoveNext to the KeyType-filtered branch.
        /// </summary>
        private string m_childKeyType = null;

		public CIISContainer(MigrationCore.ProviderCore.IISProvider provider, string path, string childKeyType) : base(provider, path)
		{
			m_inner = provider.GetContainer(path);
			m_target = m_inner;
            m_childKeyType = childKeyType;
		}

		#region IIISContainer Members

		public int GetCount()
		{
            // With a key type set, the count and index come from the keyed overloads, so index 0
            // is the first matching child rather than the first child.
            if (m_childKeyType == null)
                return m_inner.GetCount();
            else
                return m_inner.GetCount(m_childKeyType);
		}

		public IISMigrTool.MigrationCore.BaseCore.IISObject GetObject(int index)
		{
            if (m_childKeyType == null)
                return m_inner.GetObject(index);
            else
                return m_inner.GetObject(m_childKeyType, index);
		}

		public int GetCount(string keyType)
		{
			return m_inner.GetCount(keyType);
		}

		public IISMigrTool.MigrationCore.BaseCore.IISObject GetObject(string keyType, int index)
		{
			return m_inner.GetObject(keyType, index);
		}

		public MigrationCore.BaseCore.IISObject GetObject(string schemaClassName, string relativePath)
		{
			return m_inner.GetObject(schemaClassName, relativePath);
		}

		/// <summary>
		/// Создаёт новый объект в контейнере с указанным именем и типом объекта
		/// </summary>
		/// <param name="schemaClassName">Тип объекта</param>
		/// <param name="relativeName">Имя объекта</param>
		/// <returns>Создаваемый объект</returns>
		public IISMigrTool.MigrationCore.BaseCore.IISObject CreateObject(string schemaClassName, string relativeName)
		{
			return m_inner.CreateObject(schemaClassName, relativeName);
		}

		/// <summary>
		/// Удаляет объект из текущего контейнера
		/// </summary>
		/// <param name="schemaClassName">Тип объекта</param>
		/// <param name="relativeName">Имя объекта</param>
		public int DeleteObject(string schemaClassName, string relativeName)
		{
			return m_inner.DeleteObject(schemaClassName, relativeName);
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			Reset();
			return this;
		}

		#endregion

		#region IEnumerator Members

		public bool MoveNext()
		{
            if (m_childKeyType == null)
                return m_inner.MoveNext();
            else
            {
                // Skips children until element 0 of KeyType equals the key type or the inner
                // cursor ends. Example: children typed IIsFilter then IIsFtpServer, with key
                // IIsFtpServer. The first call steps past the filter and returns true on the
                // server, and the next call returns false.
                if (!m_inner.MoveNext())
                    return false;

                // this.Current binds to this class's non-virtual property, not to a subclass's
                // hiding new Current, so the raw inner item is tested.
                MigrationCore.BaseCore.IISObject current = (MigrationCore.BaseCore.IISObject)this.Current;
                while ((string)current.GetPropertyValue(KEY_TYPE, 0) != this.m_childKeyType)
                {
                    if (!m_inner.MoveNext())
                    {
                        return false;
                    }
                    current = (MigrationCore.BaseCore.IISObject)this.Current;
                }

                return true;
            }
		}

		public void Reset()
		{
			m_inner.Reset();
		}

		public object Current
		{
			get
			{
				return m_inner.Current;
			}
		}

		#endregion
	}
}
