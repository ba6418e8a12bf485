using System;
using System.Collections;
using System.Xml;

using MailMsgMigrMng;

namespace MailMigratorCommon
{
	/// <summary>
	/// Контейнер для мейл аккаунтов
	/// </summary>
	public class CAccountMng
	{
        /// <summary>
        /// Список акаунтов
        /// </summary>
        private ArrayList m_list = null;
		/// <summary>
		/// The list is created on the first Add and dropped again by Clear, so while it is null the
		/// manager counts as empty.
		/// </summary>
		public CAccountMng() {}

        /// <summary>
        /// Количество аккаунтов в списке
        /// </summary>
        public int Count
        {
            get
            {
                // A null list means no account has been added since construction or the last
                // Clear, so zero is reported.
                if (m_list==null)
                    return 0;
                else
                    return m_list.Count;
            }
        }// public int Count

        /// <summary>
        /// Получить аккаунт по индексу.
        /// </summary>
        public CMailAccount this[int Index]
        {
            get 
            {
                // While the list is null, any index throws NullReferenceException rather than
                // ArgumentOutOfRangeException.
                return (CMailAccount)m_list[Index];
            }
        }// public CMailAccount this[int Index]

        /// <summary>
        /// Добавление аккаунта в список
        /// </summary>
        /// <param name="MailAccount"></param>
        public void Add(CMailAccount MailAccount)
        {
            if (MailAccount==null)
                throw new ArgumentNullException(" MailAccount");
            if (m_list==null)
                m_list = new ArrayList();

            // IndexOf compares with CMailAccount.Equals, so an account equal to one already listed
            // is silently not added.
            if (m_list.IndexOf(MailAccount)<0)
                m_list.Add(MailAccount);
        }// public void Add(CMailAccount MailAccount)
        /// <summary>
        /// Добавление аккаунта в список
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="UserPassword"></param>
        /// <param name="Domain"></param>
        /// <returns></returns>
        public CMailAccount Add(string UserName, string UserPassword, string Domain)
        {
            // The new object is returned even when an equal account was already listed and this
            // one was skipped.
            CMailAccount MailAccount = new CMailAccount(UserName, UserPassword, Domain);
            this.Add(MailAccount);
            return MailAccount;
        }// public CMailAccount Add(string UserName, string UserPassword, string Domain)

        /// <summary>
        /// Добавление почтового ящика из дампа плеска 8
        /// </summary>
        /// <param name="FileName"></param>
        public void AddFromZalnotorDump(string FileName)
        {
            // A null, empty or missing file name returns without a change or an error.
            if ((FileName!=null)&&(FileName!=String.Empty)&&(System.IO.File.Exists(FileName)))
            {
                // Any failure is logged through MailLogger, and the accounts added before the
                // failure stay in the list.
                try
                {
                    using (System.IO.StreamReader Reader = new System.IO.StreamReader(FileName))
                    {

                        System.Xml.XmlTextReader XmlReader = new System.Xml.XmlTextReader (Reader);
                        XmlReader.XmlResolver = null;
                        String DomainName = null;
                        bool Advanced = false;
                        // ReadOuterXml leaves the reader on the node after the element it
                        // consumed. Advanced skips the next Read so that node is still examined;
                        // without it, a MailBox directly after another would be lost.
                        while (Advanced || XmlReader.Read())
                        {
                            Advanced = false;
                            if (XmlReader.NodeType==System.Xml.XmlNodeType.Element)
                            {
                                switch (XmlReader.Name)
                                {
                                    case "Domain":
                                        // DomainName holds the enclosing Domain until its end tag
                                        // clears it. MailList and MailBox elements outside a
                                        // Domain are ignored.
                                        DomainName = XmlReader.GetAttribute("dom_name");
                                        break;
                                    case "MailList":
                                        // Inside the switch, continue restarts the while loop.
                                        // Advanced is false here, so this acts the same as break.
                                        if (DomainName==null)
                                            continue;
                                        // Dump entries carry no password here, so the account gets
                                        // an empty one. Its details are parsed from the element's
                                        // own XML.
                                        CMailAccount MailAccount = new CMailAccount(XmlReader.GetAttribute("name"), String.Empty, DomainName);
                                        MailAccount.readMailListDataFromZalnotorDump(XmlReader.ReadOuterXml());
                                        Advanced = true;
                                        this.Add(MailAccount);
                                        break;
                                    case "MailBox":
                                        if (DomainName!=null)
                                        {
                                            CMailAccount MailAccount1 = new CMailAccount(XmlReader.GetAttribute("mail_name"), String.Empty, DomainName);
                                            MailAccount1.readMailBoxDataFromZalnotorDump(XmlReader.ReadOuterXml());
                                            Advanced = true;
                                            this.Add(MailAccount1);
                                        }
                                        break;
                                }
                                
                            }
                            else if ((XmlReader.NodeType==System.Xml.XmlNodeType.EndElement)&&(XmlReader.Name=="Domain"))
                                DomainName = null;
                        }
                    }//using (System.IO.StreamReader
                }
                catch (Exception E)
                {
                    MailLogger.HandleException(E, false, true);
                }
            }//if (FileName==null)
        }// public void AddFromZalnotorDump(string FileName)
        /// <summary>
        /// Удаление аккаунта из спмска
        /// </summary>
        /// <param name="MailAccount"></param>
        public void Remove(CMailAccount MailAccount)
        {
            if (m_list!=null)
                m_list.Remove(MailAccount);
        }// public void Remove(CMailAccount MailAccount)

        public void Clear()
        {
            m_list = null;
        }// public void Clear()

        /// <summary>
        /// Загрузить данные об акаунта из XML файла
        /// </summary>
        public void LoadFrom(string XmlCommand)
        {
            if (XmlCommand==null)
                throw new ArgumentNullException("XmlCommand");

            // Each account node is passed to ReadMailAccount, which has to move the reader past
            // it. Only other nodes are stepped over with Read, so the loop reaches EOF only if
            // that holds.
            System.IO.StringReader Reader = new System.IO.StringReader(XmlCommand);
            XmlTextReader XReader = new XmlTextReader(Reader);
            XReader.XmlResolver = null;

            while (!XReader.EOF)
            {
                if (CMailAccount.IsMailAccountNode(XReader))
                    this.Add(CMailAccount.ReadMailAccount(XReader));
                else
                    XReader.Read();
            }// while (!XReader.EOF)
            
        }// public void LoadFrom(string XmlCommand)

        /// <summary>
        /// Сохраняет данные об акаунта в XML файл
        /// </summary>
        public void SaveToXml(XmlWriter writer)
        {
            if (writer==null)
                throw new ArgumentNullException("writer");

            // One child per account inside a single Accounts element, in list order. An empty
            // manager writes an empty Accounts element.
            writer.WriteStartElement("Accounts");
            for (int i=0; i<Count; i++)
                CMailAccount.WriteMailAccount(this[i], writer, true);
            writer.WriteEndElement();
        }// public void SaveToXml(XmlWriter writer)

        /// <summary>
        /// Сохраняет данные об акаунта в XML строку
        /// </summary>
        public string SaveToString()
        {
            System.IO.StringWriter Writer = new System.IO.StringWriter();
            System.Xml.XmlTextWriter TWriter = new System.Xml.XmlTextWriter (Writer);
            // Close flushes the writer, so the StringWriter holds the whole document before it is
            // read.
            SaveToXml(TWriter);
            TWriter.Flush();
            TWriter.Close();

            return Writer.ToString();
        }// public string SaveToString()
        /// <summary>
        /// Сортировка аккаунтов
        /// </summary>
        public void Sort()
        {
            if (m_list!=null)
                m_list.Sort(new CMailAccountComparer());
        }// public void Sort()

        /// <summary>
        /// Получить список существующих доменов
        /// </summary>
        /// <returns></returns>
        public DomainInfo[] GetDomainList()
        {
            // Keys are lower-cased, so "Example.com" and "example.com" share one DomainInfo named
            // after the first spelling met. The returned order follows the Hashtable, not the
            // account list.
            System.Collections.Hashtable Domains = new System.Collections.Hashtable();

            for (int i=0; i<Count; i++)
            {
                string Domain = this[i].DomainName;
                DomainInfo Info = null;
                if (!Domains.ContainsKey(Domain.ToLower()))
                {
                    Info = new DomainInfo(Domain);
                    Domains.Add(Domain.ToLower(), Info);
                }
                else
                    Info = (DomainInfo)Domains[Domain.ToLower()];

                Info.AddAccount(this[i]);
            }//for (int i=0; i<Count; i++)

            DomainInfo[] DomainsInfo = new DomainInfo[Domains.Count];
            Domains.Values.CopyTo(DomainsInfo, 0);

            return DomainsInfo;
        }// public DomainInfo[] GetDomainList()
        /// <summary>
        /// Запись информации о доменах в файл.
        /// </summary>
        /// <param name="writer"></param>
        public int WriteDomainInfo(XmlWriter writer)
        {
            if (writer==null)
                throw new ArgumentNullException("writer");

            DomainInfo[] DInfos = this.GetDomainList();
            for (int i=0; i<DInfos.Length; i++)
            {
                // One domain element per distinct domain, with no wrapping element. The return
                // value is the number of elements written.
                writer.WriteStartElement("domain");
                writer.WriteAttributeString("name", DInfos[i].DomainName);
                writer.WriteAttributeString("count", DInfos[i].Count.ToString());
                writer.WriteEndElement();
            }
            return DInfos.Length;
        }// public int WriteDomainInfo(XmlWriter writer)

        /// <summary>
        /// Удаляет дубликаты мейл аккаунтов из списка.
        /// </summary>
        public void KillDuplicates()
        {
            // Count is read again on each pass because removals shrink the list. After a removal j
            // is not advanced.
            for (int i=0; i<Count; i++)
            {
                int j=i+1;
                while (j<Count)
                {
                    if (this[j].Equals(this[i]))
                        this.Remove(this[j]);
                    else
                        j++;
                }
            }//for (int i=0; i<Count; i++)
        }// public void KillDuplicates()

        /// <summary>
        /// Поиск аккаунта по имени и домену.
        /// </summary>
        public CMailAccount Find(string UserName, string DomainName)
        {
            if (UserName==null)
                throw new ArgumentNullException("UserName");

            // With no domain given, UserName may be a full address, and its domain part is used.
            // If no domain can be split off, DomainName stays null and nothing can match.
            if (DomainName==null)
            {
                string UName;
                string DName;

                CMailAccount.SplitMailAccount(UserName, out UName, out DName);
                if ((DName!=null)&&(DName!=String.Empty))
                    DomainName = DName;
            }

            for (int i=0; i<Count; i++)
            {
                // Both names compare case-insensitively. A null DomainName never matches.
                if ((this[i].UserName.ToLower()==UserName.ToLower())&&((DomainName!=null)&&(this[i].DomainName.ToLower()==DomainName.ToLower())))
                    return this[i];
            }
            return null;
        }// public CMailAccount Find(string UserName, string DomainName)
	}// public class CAccountMng
}// namespace MailMigratorCommon
