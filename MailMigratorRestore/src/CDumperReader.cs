/*
 * Reads a mail dump XML file front to back through one XmlTextReader that the object owns, and
 * turns it into account and message objects. The constructor opens the reader at the start of the
 * file. NextAccount and NextMessage then share that cursor: messages are read after the account
 * they follow, and NextMessage stops on the next account node without consuming it, so the next
 * NextAccount call picks that account up. GetAccountList and BeginRestore reopen the file and
 * reset this position. Close releases the file.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using ForeignMigratorCore;
using MailMigratorCommon;

namespace MailMigratorRestore
{
    ////////////////////////////////////////////////////////////////
    // Dumper Xml reader class
    ////////////////////////////////////////////////////////////////
    public class CDumperReader
    {

#region Fields

        private DumpDescription m_dumpDescription;
        /// <summary>
        /// Single forward-only cursor shared by every read method. Its position is the only
        /// iteration state.
        /// </summary>
        private XmlTextReader m_reader;

#endregion

#region Constructor

        public CDumperReader(DumpDescription DumpDescription)
        {
            m_dumpDescription = DumpDescription;
            // Opens the reader immediately, so the main dump file is resolved and opened during
            // construction.
            BeginRestore();
        }

#endregion

    // Public (internal) members
#region Internal members

        public DumpDescription DumpDescription
        {
            get
            {
                return m_dumpDescription;
            }
        }

        /// <summary>
        /// With a description, the native dump directory is used when it holds MailMigrator.xml.
        /// Otherwise the transformed directory is returned without checking it. With no
        /// description, the folder sits under the application base directory.
        /// </summary>
        public String DumpFolder
        {
            get
            {
                if (DumpDescription == null)
                {
                    return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MailMigrator");
                }
                else
                {
                    String dumpFolder = Path.Combine(DumpDescription.m_LocalNativeDumpDirectory, "MailMigrator");
                    if (!File.Exists(Path.Combine(dumpFolder, "MailMigrator.xml")))
                    {
                        dumpFolder = Path.Combine(DumpDescription.m_LocalTransformedDumpDirectory, "MailMigrator");
                    }
                    return dumpFolder;
                }
            }
        }

        protected String GetMainDumpFile()
        {
            return Path.Combine(DumpFolder, "MailMigrator.xml");
        }

        public String GetAccountList()
        {
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);

            XmlTextWriter writer = new XmlTextWriter(sw);
            writer.WriteStartDocument();
            writer.WriteStartElement("root");

            // Reopens the file from the start, so calling this in the middle of an account/message
            // iteration throws away the current position.
            BeginRestore();
            while (!m_reader.EOF)
            {
                if (CMailAccount.IsMailAccountNode(m_reader))
                {
                    CMailAccount.WriteMailAccount(CMailAccount.ReadMailAccount(m_reader), writer, true);
                }
                else
                {
                    // Only non-account nodes are skipped here. The loop can only progress on
                    // account nodes if ReadMailAccount moves the reader past them.
                    m_reader.Read();
                }
            }

            writer.WriteEndElement();
            writer.WriteEndDocument();

            writer.Flush();
            writer.Close();

            return sb.ToString();
        }

        public void BeginRestore()
        {
            if (m_reader != null)
            {
                m_reader.Close();
            }
            m_reader = new XmlTextReader(GetMainDumpFile());
            // Turns off resolution of external resources referenced by the dump XML.
            m_reader.XmlResolver = null;
        }

        public CMailAccount NextAccount()
        {
            // The check runs before Read, so a node the reader already sits on, such as an account
            // left by NextMessage, is returned rather than skipped.
            do
            {
                if (CMailAccount.IsMailAccountNode(m_reader))
                {
                    return CMailAccount.ReadMailAccount(m_reader);
                }
            }
            while (m_reader.Read());
            return null;
        }

        public CMailMessage NextMessage()
        {
            do
            {
                if (CMailMessage.IsMailMessageNode(m_reader))
                {
                    return CMailMessage.ReadMailMessage(m_reader, DumpFolder);
                }
                else if (CMailAccount.IsMailAccountNode(m_reader))
                {
                    // Returns without reading further, so the reader stays on this account node
                    // for the next NextAccount call.
                    return null;
                }
            }
            while (m_reader.Read());
            // End of file also gives null, the same result as reaching the next account.
            return null;
        }

        public bool CanProcessAccount(CMailAccount MailAccount)
        {
            if (m_dumpDescription != null)
            {
                MailMigratorParameters mmp = MailMigratorParameters.GetMailMigratorParameters(m_dumpDescription);
                return mmp.CanProcessDomain(MailAccount.DomainName);
            }
            else
            {
                // With no dump description there is no parameter set to filter by, so every domain
                // is accepted.
                return true;
            }
        }

        public void Close()
        {
            if (m_reader != null)
            {
                m_reader.Close();
            }
        }

#endregion

    }
}
