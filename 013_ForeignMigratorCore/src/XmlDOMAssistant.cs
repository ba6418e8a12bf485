using System;
using System.Xml;
using System.Collections;

namespace ForeignMigratorCore {
	/// <summary>
	/// Summary description for XmlDomAssistant
	/// </summary>
	public class XmlDomAssistant {
		
		private const String defaultXmlConst = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
		private System.Xml.XmlDocument xmlDoc = null;

		/// <summary>
		/// Constructor that loads XML information from a file or a string
		/// </summary>
		public XmlDomAssistant (String data, bool fromFile) {
			try {
				xmlDoc = new XmlDocument();
				// With no resolver, external DTDs and entities in loaded or built documents are
				// not fetched.
				xmlDoc.XmlResolver = null;
				if (fromFile) {
					xmlDoc.Load(data);
				} else {
					xmlDoc.LoadXml(data);
				}
			} catch (Exception e) {
				xmlDoc = null;
				Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Constructor that loads XML information into an empty document
		/// </summary>
		public XmlDomAssistant(String root) {
			try {
				xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				// root is inserted into the markup as is, so it must be a valid element name;
				// anything else fails to parse.
				String xmlBody = defaultXmlConst + "<"+root+"/>";
				xmlDoc.LoadXml(xmlBody);
			} catch (Exception e) {
				xmlDoc = null;
				Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Creates a node and append it to the parent node
		/// </summary>
		/// <param name="nodeName">name of the node to add in the _xmlDoc_</param>
		/// <param name="parent">parent node</param>
		/// <returns>inserted node</returns>
		public XmlNode CreateNode(String nodeName, XmlNode parent)
		{
			XmlNode newNode = null;
			try {
				// A null namespace URI creates the element in no namespace.
				newNode = xmlDoc.CreateNode(XmlNodeType.Element, nodeName, null);
				if (parent != null) {
					parent.AppendChild(newNode);
				}
				else {
					// With no parent the node becomes a top-level node of the document, which the
					// DOM allows only if no document element exists yet.
					xmlDoc.AppendChild(newNode);
				}
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
			return newNode;
		}
		

		/// <summary>
		/// Creates a node, assigns a InnerText value and append it to the parent node
		/// </summary>
		/// <param name="nodeName">name of the node to add in the _xmlDoc_</param>
		/// <param name="parent">parent node</param>
		/// <param name="nodeInnerText">InnerText value for the added node</param>
		/// <returns>inserted node</returns>
		public XmlNode CreateNodeWithInnerText(String nodeName, XmlNode parent, String nodeInnerText)
		{
			XmlNode tmpNode = null;
			try {
				tmpNode = CreateNode(nodeName, parent);
				tmpNode.InnerText = nodeInnerText;
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
			return tmpNode;
		}

		/// <summary>
		/// Create an empty node with an attribute, and append it to a given parent node.
		/// </summary>
		/// <param name="nodeName">name of the node to add in the _xmlDoc_</param>
		/// <param name="parent">parent node</param>
		/// <param name="attributeName">name of the new attribute</param>
		/// <param name="attributeValue">value of the new attribute</param>
		/// <returns>inserted node</returns>
		public XmlNode CreateNodeWithAttribute(String nodeName, XmlNode parent, String attributeName, String attributeValue)
		{
			XmlNode tmpNode = null;
			try {
				tmpNode = CreateNode(nodeName, parent);
				AddAttribute(tmpNode, attributeName, attributeValue);
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}

			return tmpNode;
		}

		/// <summary>
		/// Adds an attribute to an exisiting node
		/// </summary>
		/// <param name="node">node, which request tu update</param>
		/// <param name="attributeName">name of the new attribute</param>
		/// <param name="attributeValue">value of the new attribute</param>
		public void AddAttribute(XmlNode node, String attributeName, String attributeValue)
		{
			try {
				XmlAttribute attribute = xmlDoc.CreateAttribute(attributeName);
				attribute.Value = attributeValue;
				// SetNamedItem replaces an existing attribute of the same name, so calling this
				// twice updates rather than duplicates.
				node.Attributes.SetNamedItem(attribute);
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Sets an attribute to a node
		/// </summary>
		/// <param name="queryString">query string to get the node, which will be update</param>
		/// <param name="attributeName">name of the new attribute</param>
		/// <param name="attributeValue">value of the new attribute</param>
		public void SetAttribute(String queryString, String attributeName, String attributeValue, bool checkExistance)
		{
			try {
				XmlNode nd = SelectNode(queryString);
				// Both branches do the same assignment; the attribute must already exist, since
				// GetNamedItem returns null when it is missing and setting Value on that throws
				// into the handler.
				if (checkExistance) {
					nd.Attributes.GetNamedItem(attributeName).Value = attributeValue;
				} else if (nd != null) {
					nd.Attributes.GetNamedItem(attributeName).Value = attributeValue;
				}
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Selects a list of nodes matching the XPath expression
		/// </summary>
		/// <param name="queryString">query string to get the nodes</param>
		public XmlNodeList SelectNodes(String queryString)
		{
			XmlNodeList selectedNodes = null;
			try {
				selectedNodes = SelectNodes2(xmlDoc, queryString);
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
			return selectedNodes;
		}

		/// <summary>
		/// Selects a list of nodes matching the XPath expression in a node
		/// </summary>
		/// <param name="parent">node with XPath query string</param>
		/// <param name="queryString">query string to get the nodes</param>
		public XmlNodeList SelectNodes2(XmlNode  parent, String queryString)
		{
			XmlNodeList selectedNodes = null;
			try {
				selectedNodes = parent.SelectNodes(queryString);
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
			return selectedNodes;
		}

		/// <summary>
		/// Selects the first node matching the XPath expression in _xmlDoc_
		/// </summary>
		/// <param name="queryString">query string to get the node</param>
		public XmlNode SelectNode(String queryString)
		{
			XmlNode selectedNode = null;
			try {
				selectedNode = SelectNode2(xmlDoc, queryString);
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
			return selectedNode;
		}

		/// <summary>
		/// Selects the first node matching the XPath expression in a node
		/// </summary>
		/// <param name="parent">node with XPath query string</param>
		/// <param name="queryString">query string to get the node</param>
		public XmlNode SelectNode2(XmlNode parent, String queryString)
		{
			XmlNode selectedNode = null;
			try {
				selectedNode = parent.SelectSingleNode(queryString);
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
			return selectedNode;
		}

		/// <summary>
		/// Gets the markup of _xmlDoc_
		/// </summary>
		public String GetOuterXml()
		{
			try {
				return GetOuterXml2(xmlDoc);
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
				return null;
			}
		}

		/// <summary>
		/// Gets the markup of the node and all its child nodes
		/// </summary>
		/// <param name="node">node with XPath query string</param>
		public String GetOuterXml2(XmlNode node)
		{
			try {
				return node.OuterXml;
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
				return null;
			}
		}

		/// <summary>
		/// Gets a handle to the document element for _xmlDoc_
		/// </summary>
		public XmlNode GetRoot()
		{
			try {
				return xmlDoc.DocumentElement;
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
				return null;
			}
		}
		/// <summary>
		/// Gets the concatenated values of the first node matching the XPath expression and all its child nodes in _xmlDoc_
		/// </summary>
		/// <param name="queryString">query string to get the node</param>
		public String GetNodeInnerText(String queryString)
		{
			try {
				return GetNodeInnerText2(xmlDoc, queryString);
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
				return null;
			}
		}

		/// <summary>
		/// Sets the the concatenated values of the first node matching the XPath expression and all its child nodes in _xmlDoc_
		/// </summary>
		/// <param name="queryString">query string to get the node</param>
		/// <param name="nodeInnerText">new node value</param>
		public void SetNodeInnerText(String queryString, String nodeInnerText)
		{
			try {
				SetNodeInnerText2(xmlDoc, queryString, nodeInnerText);
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Gets the concatenated values of the first node matching the XPath expression and all its child nodes
		/// </summary>
		/// <param name="node">parent node, where _queryString_ is searched for</param>
		/// <param name="queryString">query string to get the node</param>
		public String GetNodeInnerText2(XmlNode node, String queryString)
		{
			try {
				// A query that matches nothing makes SelectSingleNode return null, and the
				// resulting exception goes to the handler; the method then returns null.
				return node.SelectSingleNode(queryString).InnerText;
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
				return null;
			}
		}

		/// <summary>
		/// Sets the the concatenated values of the first node matching the XPath expression and all its child nodes
		/// </summary>
		/// <param name="node">parent node, where _queryString_ is searched for</param>
		/// <param name="queryString">query string to get the node</param>
		/// <param name="nodeInnerText">new node value</param>
		public void SetNodeInnerText2(XmlNode node, String queryString, String nodeInnerText)
		{
			try {
				node.SelectSingleNode(queryString).InnerText = nodeInnerText;
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Gets the value of attribute of the first node matching the XPath expression in _xmlDoc_
		/// </summary>
		/// <param name="queryString">query string to get the node</param>
		/// <param name="attributeName">attribute name</param>
		public String GetNodeAttributeValue(String queryString, String attributeName)
		{
			try {
				return GetNodeAttributeValue2(xmlDoc.SelectSingleNode(queryString), attributeName);
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
				return null;
			}
		}

		/// <summary>
		/// Sets the value of attribute of the first node matching the XPath expression in _xmlDoc_
		/// </summary>
		/// <param name="queryString">query string to get the node</param>
		/// <param name="attributeName">attribute name</param>
		/// <param name="attributeValue">new attribute value</param>
		public void SetNodeAttributeValue(String queryString, String attributeName, String attributeValue)
		{
			try {
				SetNodeAttributeValue2(xmlDoc.SelectSingleNode(queryString), attributeName, attributeValue);
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
		}
		
		/// <summary>
		/// Gets the value of attribute of the node
		/// </summary>
		/// <param name="node">parent node, where _queryString_ is searched for</param>
		/// <param name="attributeName">attribute name</param>
		public String GetNodeAttributeValue2(XmlNode node, String attributeName)
		{
			try {
				return node.Attributes.GetNamedItem(attributeName).Value;
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
				return null;
			}
		}

		/// <summary>
		/// Sets the value of attribute of the node
		/// </summary>
		/// <param name="node">parent node, where _queryString_ is searched for</param>
		/// <param name="attributeName">attribute name</param>
		/// <param name="attributeValue">new attribute value</param>
		public void SetNodeAttributeValue2(XmlNode node, String attributeName, String attributeValue)
		{
			try {
				node.Attributes.GetNamedItem(attributeName).Value = attributeValue;
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Gets the values of attribute matching the XPath expression in _xmlDoc_
		/// </summary>
		/// <param name="queryString">query string to get the node</param>
		/// <param name="attributeName">attribute name</param>
		public ArrayList GetNodesAttributesValues(String queryString, String attributeName)
		{
			try {
				return GetNodesAttributesValues2(xmlDoc, queryString, attributeName);
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
				return null;
			}
		}

		/// <summary>
		/// Gets the values of attribute matching the XPath expression
		/// </summary>
		/// <param name="node">parent node</param>
		/// <param name="queryString">query string to get the node</param>
		/// <param name="attributeName">attribute name</param>
		public ArrayList GetNodesAttributesValues2(XmlNode node, String queryString, String attributeName)
		{
			ArrayList valuesArray = null;
			try {
				valuesArray = new ArrayList();
				XmlNodeList selectedNodes = SelectNodes2(node, queryString);
				// Every selected node must carry the attribute, or the loop stops at the first
				// that lacks it; values collected so far are still returned.
				foreach (XmlNode curNode in selectedNodes) {
					valuesArray.Add(curNode.Attributes.GetNamedItem(attributeName).Value);
				}
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
			return valuesArray;
		}

		/// <summary>
		/// Copies the node from the _srcDoc_ to a new node in _xmlDoc_
		/// </summary>
		/// <param name="srcNode">Node to copy</param>
		/// <param name="cloneParent">name of the new created clone</param>
		private XmlNode internalCopyNode(XmlNode srcNode, XmlNode cloneParent)
		{
			XmlNode clone = null;
			try {
				// CreateNode already attaches the copy to cloneParent, so recursion builds the
				// tree in place.
				clone = CreateNode(srcNode.Name, cloneParent);
				//copy all nodes attributes
				foreach (XmlAttribute sAttr in srcNode.Attributes) {
					AddAttribute(clone, sAttr.Name, sAttr.Value); 
				}
				//copy recursively all child nodes
				for (XmlNode child = srcNode.FirstChild; child != null; child = child.NextSibling) {
					if (child.NodeType == XmlNodeType.Element) {
						internalCopyNode(child, clone);
					} else {
						clone.AppendChild(xmlDoc.ImportNode(child, true));
					}
				}
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
			return clone;
		}

		/// <summary>
		/// Copies the node from the _srcDoc_ to a new node in _xmlDoc_
		/// </summary>
		/// <param name="node">Node to copy</param>
		/// <param name="cloneParent">Parent for created node</param>
		public XmlNode CopyNode(XmlNode node, XmlNode cloneParent)
		{
			XmlNode clone = null;
			try {
				// CloneNode only suits nodes of the same document; other documents' nodes go
				// through internalCopyNode.
				if (node.OwnerDocument == cloneParent.OwnerDocument) { //source nodes las same xml document
					clone = node.CloneNode(true);
				} else {
					clone = internalCopyNode(node, cloneParent);
				}
				// In the cross-document branch the clone is already attached by CreateNode;
				// AppendChild moves it to the end of the same parent, so it is not added twice.
				cloneParent.AppendChild(clone);
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
			return clone;
		}

		/// <summary>
		/// Removes a node from _xmlDoc_
		/// </summary>
		/// <param name="queryString">query string to get the node</param>
		public void RemoveNode(String queryString)
		{
			try {
				XmlNode node = xmlDoc.SelectSingleNode(queryString);
				node.ParentNode.RemoveChild(node);
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Removes nodes from xmlDoc matching the XPath expression in a node
		/// </summary>
		/// <param name="parent">node with XPath query string</param>
		/// <param name="queryString">query string to get the node</param>
		public void RemoveNodes2(XmlNode parentNode, String queryString)
		{
			try {
				XmlNodeList nodesArr = SelectNodes2(parentNode, queryString);
				// SelectNodes returns a snapshot, so removing while iterating is allowed. Only
				// direct children of parentNode can be removed; a deeper match makes RemoveChild
				// throw, ending the loop.
				foreach (XmlNode node in nodesArr) {
					parentNode.RemoveChild(node);
				}
			} catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
		}

	}
}
