/*
 * Parses command-line arguments as "name=value" pairs or bare names, keeping the names in their
 * given order and their values in a table. A repeated name throws. setNames can then give later
 * positional arguments names by which they are read.
 */
using System;
using System.Collections;

namespace ForeignMigratorCore
{
	/// <summary>
	/// класс командной строки
	/// </summary>
	public class CmdArgsParser
	{
        protected ArrayList m_args = new ArrayList();
        protected Hashtable m_values = new Hashtable();

		public CmdArgsParser(string[] args)
		{
            
            foreach (string arg in args)
            {
                string name = null, value = null;

                int equalPos = arg.IndexOf('=');
                // Only an '=' after the first character splits the argument. "mode=fast" gives
                // name "mode" and value "fast", while "verbose" or "=x" become names with a null
                // value.
                if (equalPos > 0)
                {
                    name = arg.Substring(0, equalPos);
                    value = arg.Substring(equalPos + 1);
                }
                else
                {
                    name = arg;
                }


                if (m_values.Contains(name))
                {
                    throw new ApplicationException(string.Format("Duplicate parameter {0}", name));
                }

                m_args.Add(name);
                m_values.Add(name, value);
            }		
		}

        /// <summary>
        /// Names are matched to arguments starting at index 1, so the first argument is skipped.
        /// Example: arguments run, src, dst with names from, to, extra give from="src", to="dst"
        /// and extra=null. Existing entries with the same name are overwritten.
        /// </summary>
        public void setNames(string[] names)
        {
            int i = 1;

            foreach (string name in names)
            {
                if (i < m_args.Count)
                {
                    m_values[name] = m_args[i];
                }
                else
                {
                    m_values[name] = null;
                }
                i++;
            }
        }

		/// <summary>
		/// количество аргументов
		/// </summary>
		public int Count
		{
			get { return m_args.Count; }
		}

		/// <summary>
		/// возвращает argument по номеру
		/// </summary>
        public string this[int index]
		{
			get { return (string)m_args[index]; }
		}

		public int Index(string name)
		{					
            return m_args.IndexOf(name);
		}

		/// <summary>
		/// возвращает значение аргумента по его имени
		/// </summary>
		public string this[string name]
		{
			get 
			{
				// Only an unknown name throws; a bare flag that was given returns null.
				if(!m_values.ContainsKey(name))
                {
                    throw new Exception(string.Format("Missing expected parameter {0}", name));
                }

                return (string)m_values[name];
			}
		}

		public bool Contains(string name)
		{
			return m_values.ContainsKey(name);
		}
	}
}
