/*
 * Exposes an XML element as an IRestoreNode so the mail provider can walk a restore description,
 * and keeps one mail provider instance for the process. Child enumeration is stateful:
 * getFirstChild records the name and position, and getNextChild resumes from that position, so a
 * new getFirstChild call restarts the enumeration with its own name. MailMigrProvider creates the
 * provider through MailProviderProxy on first use and returns that same instance afterwards.
 */
using System;
using System.Xml;

using PSA.mailmng;

using MailProviderProxy;

namespace Restore76Exp
{
    /// <summary>
    /// Summary description for MailRestoreMigrNode.
    /// </summary>
    public class MailRestoreMigrNode : IRestoreNode
    {
        protected XmlElement            m_xml;
        protected int                   m_childIndex;
        protected string                m_childName;
        private string              m_attachmentsDir;

        public string AttachmentsDir { get { return m_attachmentsDir; } }
        public MailRestoreMigrNode(XmlElement xml)
        {
            m_xml                       = xml;
        }

        /// <summary>
        /// Records toDir only for archive names beginning with "attachments " including the
        /// trailing space; other names leave AttachmentsDir unchanged.
        /// </summary>
        public void extractDir(string arcName, string toDir)
        {
            if (arcName.IndexOf("attachments ") == 0)
                m_attachmentsDir        = toDir;
        }

        public void extractFile(string arcName, string toFile)
        {
        }

        /// <summary>
        /// Scans child nodes from index 0 for the first element named name, skipping text, comment
        /// and other non-element nodes; leaves m_childIndex on the match for getNextChild, or
        /// returns null when none matches.
        /// </summary>
        public IRestoreNode getFirstChild(string name)
        {
            m_childName                 = name;
            m_childIndex                = 0;
            while (m_childIndex < m_xml.ChildNodes.Count)
            {
                XmlNode                 node            = m_xml.ChildNodes.Item(m_childIndex);
                if ((node.NodeType               == XmlNodeType.Element) && (node.Name == m_childName))
                {
                    return new MailRestoreMigrNode( (XmlElement) node );
                }
                m_childIndex++;
            }
            return null;
        }

        public IRestoreNode getNextChild()
        {
            // Steps past the previous match before scanning; called before getFirstChild,
            // m_childName is null, no element name equals it, and the result is null.
            m_childIndex++;
            while (m_childIndex < m_xml.ChildNodes.Count)
            {
                XmlNode                 node            = m_xml.ChildNodes.Item(m_childIndex);
                if ((node.NodeType               == XmlNodeType.Element) && (node.Name == m_childName))
                {
                    return new MailRestoreMigrNode( (XmlElement) node );
                }
                m_childIndex++;
            }
            return null;
        }

        /// <summary>
        /// XmlElement.GetAttribute returns an empty string, not null, for a missing attribute.
        /// </summary>
        public string getAttribute(string name)
        {
            return m_xml.GetAttribute(name);
        }
    }

    public class MailMigrProvider
    {
        static IMailProvider        m_provider          = null;
        public MailMigrProvider()
        {
        }
        public static IMailProvider getProvider()
        {
            if (m_provider == null)
                m_provider              = MailProviderProxy.MailProviderProxy.getMailProvider();
            return m_provider;
        }
    }    
}
