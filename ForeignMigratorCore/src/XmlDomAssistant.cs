using System;
using System.Xml;
using System.Collections;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Provide assistance in operations with XML using Xml DOM (for conf file reading/editing)
	/// </summary>
	public class XmlDomAssistant
	{
		private const string defaultXmlConst = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";

		private XmlDocument xmlDoc = null;

		/// <summary>
		/// Create XmlDomAssistant providing xml structure thru data argument
		/// </summary>
		/// <param name="data">file name of thru xml string</param>
		/// <param name="fromFile">true - xml from file,false - thru xml string</param>
		public XmlDomAssistant(string data, bool fromFile)
		{
			try
			{
				xmlDoc = new XmlDocument();
				// With no resolver, external DTDs and entities are not fetched while the document
				// loads.
				xmlDoc.XmlResolver = null;

				if (fromFile) xmlDoc.Load(data);
				else xmlDoc.LoadXml(data);
			}
			catch (Exception ex)
			{
				// After a failed load the instance stays usable only in name; every later call
				// fails on the null document and is passed to HandleException.
				xmlDoc = null;
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
		}

		/// <summary>
		/// Create default XmlDomAssistant with xml structure &lt;?xml version="1.0" encoding="utf-8"?&gt;&lt;root/&gt;
		/// </summary>
		/// <param name="root">root name of default xml structure</param>
		public XmlDomAssistant(string root)
		{
			try
			{
				xmlDoc = new XmlDocument();
				// The root name goes straight into the markup, so a name that is not a valid XML
				// name makes LoadXml throw and leaves the document null.
				string strXML = defaultXmlConst + "<" + root + "/>";
				xmlDoc.LoadXml(strXML);
			}
			catch (Exception ex)
			{
				xmlDoc = null;
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
		}

		/// <summary>
		/// Create node in xml DOM structure
		/// </summary>
		/// <param name="nodeName">node name</param>
		/// <param name="parent">parent of node to create</param>
		/// <returns>return created node</returns>
		public XmlNode CreateNode(string nodeName, XmlNode parent)
		{
			XmlNode node = null;
			try
			{
				// The node is created with no namespace, so a prefixed name does not bind to a
				// namespace in the document.
				node = xmlDoc.CreateNode(XmlNodeType.Element,nodeName,null);
				// With a null parent the node becomes the document element, which works only while
				// the document has no root yet.
				if (parent != null) parent.AppendChild(node);
				else xmlDoc.AppendChild(node);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
			return node;
		}

		/// <summary>
		/// Create node with innerText inside.
		/// </summary>
		/// <param name="nodeName">node name</param>
		/// <param name="parent">parent of node</param>
		/// <param name="nodeInnerText">text to set EMBRACED BY created node</param>
		/// <returns>return created node</returns>
		public XmlNode CreateNodeWithInnerText(string nodeName, XmlNode parent, string nodeInnerText)
		{
			XmlNode node = null;
			try
			{
				node = CreateNode(nodeName,parent);
				// If CreateNode failed it returns null, so this line throws and HandleException is
				// called a second time for the same call.
				node.InnerText = nodeInnerText;
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
			return node;
		}

		/// <summary>
		/// Create node with attribute inside.
		/// </summary>
		/// <param name="nodeName">node name</param>
		/// <param name="parent">parent of node</param>
		/// <param name="attributeName">attribute name inside created node</param>
		/// <param name="attributeValue">attribute value inside created node</param>
		/// <returns>return created node</returns>
		public XmlNode CreateNodeWithAttribute(string nodeName, XmlNode parent, string attributeName, string attributeValue)
		{
			XmlNode node = null;
			try
			{
				node = CreateNode(nodeName,parent);
				AddAttribute(node,attributeName,attributeValue);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
			return node;
		}

		/// <summary>
		/// Add attribute to node in xml DOM structure
		/// </summary>
		/// <param name="node">node</param>
		/// <param name="attributeName">attribute name</param>
		/// <param name="attributeValue">attribute value</param>
		public void AddAttribute(XmlNode node, string attributeName,string attributeValue)
		{
			try
			{
				XmlAttribute attr = xmlDoc.CreateAttribute(attributeName);
				attr.Value = attributeValue;
				// SetNamedItem replaces an existing attribute with the same name, so calling this
				// twice keeps only the last value.
				node.Attributes.SetNamedItem(attr);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
		}

		/// <summary>
		/// Set existed attribute to existed node in xml DOM structure
		/// </summary>
		/// <param name="queryString">query to found existed node</param>
		/// <param name="attributeName">attribute name</param>
		/// <param name="attributeValue">attribute value</param>
		/// <param name="checkExistance">
		///Attribute must exists, else creting exception for reset to default,
		///      because file can be corrupted
		///</param>
		public void SetAttribute(string queryString, string attributeName,string attributeValue, bool checkExistance)
		{
			try
			{
				XmlNode node = SelectNode(queryString);
				// With checkExistance a missing node or attribute raises a null reference that
				// goes to HandleException; the parameter comment says callers use that to reset a
				// damaged file to defaults.
				if (checkExistance)
				{
					node.Attributes.GetNamedItem(attributeName).Value = attributeValue;
					return;
				}
				// Without checkExistance a missing node is skipped quietly, but a missing
				// attribute on a node that exists still throws.
				if (node != null) node.Attributes.GetNamedItem(attributeName).Value = attributeValue;
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
		}

		/// <summary>
		/// Get xml nodes
		/// </summary>
		/// <param name="queryString">query to filter nodes</param>
		/// <returns>XmlNodeList with included nodes</returns>
		public XmlNodeList SelectNodes(string queryString)
		{
			XmlNodeList nodeList = null;
			try
			{
				nodeList = SelectNodes2(xmlDoc,queryString);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
			return nodeList;
		}

		/// <summary>
		/// Get xml nodes from parent node
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="queryString">query to filter nodes</param>
		/// <returns>XmlNodeList with included nodes</returns>
		public XmlNodeList SelectNodes2(XmlNode parent, string queryString)
		{
			XmlNodeList nodeList = null;
			try
			{			
				nodeList = parent.SelectNodes(queryString);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
			return nodeList;
		}


		/// <summary>
		/// Get xml node
		/// </summary>
		/// <param name="queryString">query to filter xml node</param>
		/// <returns>XmlNode searched with quesrystring</returns>
		public XmlNode SelectNode(string queryString)
		{
			XmlNode node = null;
			try
			{
				node = SelectNode2(xmlDoc,queryString);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
			return node;
		}

		/// <summary>
		/// Get xml node from parent node
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="queryString">query to filter xml node</param>
		/// <returns>XmlNode searched with quesrystring</returns>
		public XmlNode SelectNode2(XmlNode parent, string queryString)
		{
			XmlNode node = null;
			try
			{
				node = parent.SelectSingleNode(queryString);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
			return node;
		}

		/// <summary>
		/// Get xml DOM structure
		/// </summary>
		/// <returns>xml DOM structure</returns>
		public string GetOuterXml()
		{
			try
			{
				return GetOuterXml2(xmlDoc);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
				return null;
			}
		}

		/// <summary>
		/// Get xml structure with node
		/// </summary>
		/// <returns>xml structure with node</returns>
		public string GetOuterXml2(XmlNode node)
		{
			try
			{
				return node.OuterXml;
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
				return null;
			}
		}

		public XmlNode GetRoot()
		{
			try
			{
				return xmlDoc.DocumentElement;
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
				return null;
			}
		}


		/// <summary>
		/// Get node inner text in xml DOM structure
		/// </summary>
		/// <param name="queryString">query to get node in which to search inner text</param>
		/// <returns>inner text of node searched with queryString</returns>
		public string GetNodeInnerText(string queryString)
		{
			try
			{
				return GetNodeInnerText2(xmlDoc,queryString);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
				return null;
			}
		}

		/// <summary>
		/// Set node inner text in xml DOM structure
		/// </summary>
		/// <param name="queryString">query to get node in which to set inner text</param>
		/// <param name="nodeInnerText">inner text to set with node</param>
		public void SetNodeInnerText(string queryString, string nodeInnerText)
		{
			try
			{
				SetNodeInnerText2(xmlDoc,queryString,nodeInnerText);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
		}

		/// <summary>
		/// Get node inner text inside parent node in xml DOM structure
		/// </summary>
		/// <param name="node">node in which to search qnode in which to search inner text</param>
		/// <param name="queryString">query to get node in parent node (node argument) in which to search inner text</param>
		/// <returns>inner text of node searched with queryString</returns>
		public string GetNodeInnerText2(XmlNode node, string queryString)
		{
			try
			{
				// A query that matches no node throws here and the result is null, so callers
				// cannot tell "no node" from a node whose text is empty.
				return node.SelectSingleNode(queryString).InnerText;
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
				return null;
			}
		}

		/// <summary>
		/// Set node inner text inside parent node in xml DOM structure
		/// </summary>
		/// <param name="node">node in which to search qnode in which to set inner text</param>
		/// <param name="queryString">query to get node in parent node (node argument) in which to set inner text</param>
		/// <param name="nodeInnerText">inner text to set with node</param>
		public void SetNodeInnerText2(XmlNode node, string queryString, string nodeInnerText)
		{
			try
			{
				node.SelectSingleNode(queryString).InnerText = nodeInnerText;
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
		}

		/// <summary>
		/// Get attribute's value of node in xml DOM structure
		/// </summary>
		/// <param name="queryString">query to get node in which to search attribute</param>
		/// <param name="attributeName">attribute name</param>
		/// <returns>attribute's value of node searched with queryString</returns>
		public string GetNodeAttributeValue(string queryString, string attributeName)
		{
			try
			{
				// The query runs from the document itself, so relative paths are resolved against
				// the document node, not the root element.
				return GetNodeAttributeValue2(xmlDoc.SelectSingleNode(queryString),attributeName);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
				return null;
			}
		}

		/// <summary>
		/// Set attribute's value of node in xml DOM structure
		/// </summary>
		/// <param name="queryString">query to get node in which to set attribute</param>
		/// <param name="attributeName">attribute name</param>
		/// <param name="attributeValue">attribute value</param>
		public void SetNodeAttributeValue(string queryString, string attributeName, string attributeValue)
		{
			try
			{
				SetNodeAttributeValue2(xmlDoc.SelectSingleNode(queryString),attributeName, attributeValue);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
		}

		/// <summary>
		/// Get value of attribute inside parent node
		/// </summary>
		/// <param name="node">node in which to search qnode in which to search attribute</param>
		/// <param name="attributeName">attribute name</param>
		/// <returns>attribute's value of node searched with queryString</returns>
		public string GetNodeAttributeValue2(XmlNode node, string attributeName)
		{
			try
			{
				return node.Attributes.GetNamedItem(attributeName).Value;
			}
			catch (Exception ex)
			{				
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
				return null;
			}
		}

		/// <summary>
		/// Get attribute's value of node inside parent node
		/// </summary>
		/// <param name="node">node in which to search qnode in which to set attribute</param>
		/// <param name="attributeName">attribute name</param>
		/// <param name="attributeValue">attribute value</param>
		public void SetNodeAttributeValue2(XmlNode node, string attributeName, string attributeValue)
		{
			try
			{
				node.Attributes.GetNamedItem(attributeName).Value = attributeValue;
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
		}

		/// <summary>
		/// Get attribute's values list of filtered nodes in xml DOM structure
		/// </summary>
		/// <param name="queryString">query to filter nodes in wich to search attrbutes</param>
		/// <param name="attributeName">attribute name</param>
		/// <returns>attributes list of filtered nodes</returns>
		public ArrayList GetNodesAttributesValues(string queryString, string attributeName)
		{
			try
			{
				return GetNodesAttributesValues2(xmlDoc,queryString, attributeName);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
				return null;
			}
		}

		/// <summary>
		/// Get attribute's values list of filtered nodes in xml DOM structure
		/// </summary>
		/// <param name="node">node in wich to search child nodes</param>
		/// <param name="queryString">query to filter nodes in wich to search attrbutes</param>
		/// <param name="attributeName">attribute name</param>
		/// <returns>attributes list of filtered nodes</returns>
		public ArrayList GetNodesAttributesValues2(XmlNode node, string queryString, string attributeName)
		{
			ArrayList attrValueList = null;
			try
			{
				attrValueList = new ArrayList();
				foreach(XmlNode curNode in SelectNodes2(node,queryString))
				{
					// If any matched node lacks the attribute, the loop stops there and the values
					// gathered so far are returned, not null.
					attrValueList.Add(curNode.Attributes.GetNamedItem(attributeName).Value);
				}
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
			return attrValueList;
		}

		/// <summary>
		/// Copy node of one structure to another with all node underteeth
		/// </summary>
		/// <param name="srcNode">source node</param>
		/// <param name="cloneParent">node clone parent</param>
		/// <returns>created node</returns>
		private XmlNode internalCopyNode(XmlNode srcNode, XmlNode cloneParent)
		{
			XmlNode curNode = null;
			try
			{
				// CreateNode already appends the copy to cloneParent, so callers get a node that
				// is attached.
				if (!(srcNode is XmlElement))
				{
					curNode = xmlDoc.ImportNode(srcNode,true);
					cloneParent.AppendChild(curNode);
					return curNode;
				}
				curNode = CreateNode(srcNode.Name,cloneParent);
				// Attributes are rebuilt by name and value only; children that are not elements,
				// such as text, are imported as they are.
				foreach ( XmlAttribute attr in srcNode.Attributes)
				{
					AddAttribute(curNode,attr.Name,attr.Value);
				}

				for (XmlNode fc = srcNode.FirstChild; fc !=null; fc = fc.NextSibling)
				{
					internalCopyNode(fc,curNode);
				}
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}

			return curNode;
		}

		/// <summary>
		/// Copy node of one structure to another with all node underteeth
		/// ATTENTION !!! creates node new instance (means not link)
		/// </summary>
		/// <param name="node">node to clone</param>
		/// <param name="cloneParent">node clone parent</param>
		/// <returns>created node</returns>
		public XmlNode CopyNode(XmlNode node, XmlNode cloneParent)
		{
			XmlNode cloneNode = null;
			try
			{
				// CloneNode only works within the owner document; a node from another document has
				// to be rebuilt with this document's factory methods.
				if (node.OwnerDocument == cloneParent.OwnerDocument)
					cloneNode = node.CloneNode(true);
				else
					cloneNode = internalCopyNode(node, cloneParent);
				// When internalCopyNode was used the copy is already attached to cloneParent, so
				// this append only moves it to the end of the same list of children.
				cloneParent.AppendChild(cloneNode);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
			return cloneNode;
		}

		/// <summary>
		/// Remove node
		/// </summary>
		/// <param name="queryString">query to get removed node</param>
		public void RemoveNode( string queryString )
		{
			try
			{
				XmlNode node = xmlDoc.SelectSingleNode(queryString);
				// A query that matches nothing or matches the document node throws and is passed
				// to HandleException; nothing is removed.
				node.ParentNode.RemoveChild(node);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
		}

		/// <summary>
		/// Remove node passed child nodes under it
		/// </summary>
		/// <param name="parentNode">parent nodes with removing children</param>
		/// <param name="queryString">child nodes with removing children</param>
		public void RemoveNodes2( XmlNode parentNode, string queryString)
		{

			try
			{
				XmlNodeList removedNodes = SelectNodes2(parentNode,queryString);
				foreach( XmlNode node in removedNodes)
				{
					// RemoveChild throws for a match that is not a direct child of parentNode,
					// which stops the loop with earlier matches already removed.
					parentNode.RemoveChild(node);
				}
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Msc.HandleException(ex,true,true);
			}
		}

	}
}
