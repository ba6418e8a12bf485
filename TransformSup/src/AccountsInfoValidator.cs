/*
 * Rewrites an accounts XML string so that every account element carries a fake attribute, set to
 * false when it is missing. Validate reads the input node by node and writes an indented UTF-8
 * copy into a memory stream. initialize must open the reader and writer first. closeValidator
 * flushes the writer, returns the text and clears both fields so the instance can run again.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;

using ForeignMigratorCore.Logger;
using ForeignMigratorCore;
using MigrModels75;


namespace TransformSup
{
	public class AccountsInfoValidator
	{
        private string m_accountInfoXML;
        MemoryStream m_stream;

		private XmlTextReader m_xmlReader = null;
        private XmlTextWriter m_xmlWriter = null;

        public string Validate(string accountInfoXML)
        {
            if (accountInfoXML == null)
                throw new ArgumentNullException("accountInfoXML");

            try
            {
                this.initialize(accountInfoXML);
                while (m_xmlReader.Read())
                {
                    // Only element start and end nodes are copied, so text, comments and the XML
                    // declaration are dropped from the output.
                    switch (m_xmlReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            m_xmlWriter.WriteStartElement(m_xmlReader.Name);
                            m_xmlWriter.WriteAttributes(m_xmlReader, true);
                            // The added attribute follows the copied ones, and an account that
                            // already has fake keeps its own value.
                            if (m_xmlReader.Name == "account" && m_xmlReader.GetAttribute("fake") == null)
                            {
                                m_xmlWriter.WriteAttributeString("fake", "false");
                            }
                            // An empty element such as <account/> produces no EndElement node, so
                            // it is closed here, right after its attributes.
                            if (m_xmlReader.IsEmptyElement)
                                m_xmlWriter.WriteEndElement();
                            break;

                        case XmlNodeType.EndElement:
                            m_xmlWriter.WriteEndElement();
                            break;
                    }
                }
				return this.closeValidator();
            }
            catch (Exception ex)
            {
				// Closing before the rethrow clears the reader, so a later Validate call does not
				// hit the already-opened check in initialize.
				this.closeValidator();
				ForeignMigratorCore.Logger.Logger.IgnoreError(ex);
				throw;
            }
		}

		private string closeValidator()
		{
			if (m_xmlReader != null)
			{
				m_xmlReader.Close();
				m_xmlReader = null;
			}
			if (m_xmlWriter != null)
			{
				m_xmlWriter.Flush();
				string output = Encoding.UTF8.GetString(this.m_stream.ToArray());
				// The UTF8 encoding makes the writer emit a byte order mark, which decodes as a
				// leading U+FEFF character; dropping it leaves the text starting at the first tag.
				if(output[0] != '<')
                    output = output.Substring(1);
				m_xmlWriter.Close();
				this.m_stream.Close();
				m_stream = null;
                m_xmlWriter = null;
				return output;
			}
			return null;   
		}

        private void initialize(string accountInfoXML)
        {
			if(accountInfoXML == null)
				throw new ArgumentNullException("accountInfoXML");
			m_accountInfoXML = accountInfoXML;

            if (m_xmlReader != null) 
                throw new InvalidOperationException("Accounts info xml reader has already opened");
            m_xmlReader = new XmlTextReader(new StringReader(m_accountInfoXML));
            // A null resolver stops the reader from fetching external DTDs or entities.
            m_xmlReader.XmlResolver = null;
            if (m_xmlWriter != null) 
                throw new InvalidOperationException("Accounts info xml writer has already opened");
			m_stream = new MemoryStream();
            m_xmlWriter = new XmlTextWriter(m_stream, Encoding.UTF8);
            m_xmlWriter.Formatting = Formatting.Indented;
        }
	}
}
