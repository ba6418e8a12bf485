/*
 * Loads a template's element/value rows lazily and serves them by name, with helpers that
 * substitute defaults for absent values. The first indexer read runs one query for the template id
 * and caches all rows in a StringDictionary, whose lookups ignore case and return null for unknown
 * names.
 */
using System;
using System.Collections.Specialized;
using psaobsolete;

using ForeignMigratorCore.ZalnotorData;


namespace DraraNix
{
	/// <summary>
	/// Summary description for ZalnotorTemplate.
	/// </summary>
	public abstract class ZalnotorTemplate : ZalnotorDbObject, IZalnotorTemplate
	{
		private StringDictionary m_templateData = null;

		#region Public Properties 

		public string this[string paramName]
		{
			get
			{
				if (paramName == null)
				{
					throw new ArgumentNullException("paramName");
				}

				if (paramName == "")
				{
					throw new ArgumentException("paramName");
				}

				if (m_templateData == null)
				{
					// The field is assigned before querying, so if reading fails partway, later
					// reads use whatever rows were loaded without querying again.
					fillTemplateData();
				}

				return m_templateData[paramName];
			}
		}
		#endregion

		#region Internal Stuff

		internal ZalnotorTemplate(int tempate_id, PSAMySQLDatabase db,IZalnotorObjectFactory zalnotorObjectFactory)
			: base(tempate_id, db, zalnotorObjectFactory)
		{
		}

		private void fillTemplateData()
		{
			m_templateData = new StringDictionary();
			using (PSAMySQLRecordSet rs = m_db.query( string.Format(m_sqlSelectTemplateDataById, m_id) ))
			{
				while (rs.next())
				{
					// StringDictionary.Add throws if two rows share an element name, ignoring
					// case.
					m_templateData.Add(rs[0], rs[1]);
				}
			}
		}
		#endregion

		protected string getBooleanValue (string paramName)
		{
			if (paramName == null)
			{
				throw new ArgumentNullException("paramName");
			}

			if (paramName == string.Empty)
			{
				throw new ArgumentException("paramName");
			}

			string val = this[paramName];

			// Only null or empty text is replaced. Any other text, such as "0", is returned
			// unchanged.
			return ((val == null || val == string.Empty)) ? "false" : val;
		}

		protected string getIntegerValue(string paramName)
		{
			if (paramName == null)
			{
				throw new ArgumentNullException("paramName");
			}

			if (paramName == string.Empty)
			{
				throw new ArgumentException("paramName");
			}

			string val = this[paramName];

			return (val == null || val == string.Empty) ? "-1" : val;
		}

		#region Constants

		private const string m_sqlSelectTemplateDataById = "SELECT `element`, `value` FROM `tmpldata` WHERE `tmpl_id` = {0}";

		#endregion
	}
}
