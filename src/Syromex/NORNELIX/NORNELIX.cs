/*
 * Builds XML message text. NorneLixUnit owns the document, its declaration and a root element.
 * CreateObject and CreateObjectArray make detached elements wrapped in NorneLixObject that share
 * that document. The Append overloads attach child elements and GetContent returns the document as
 * a string. WsXMLHandler escapes the five XML special characters separately.
 */
using System;
using System.Xml;

namespace Syromex.NORNELIX
{
	public class WsXMLHandler
	{
		public WsXMLHandler()
		{
	
		}
		public static string replaceSpecialChar(string strSource)
		{
			string doc = strSource;
			// The ampersand must be replaced first; otherwise "<" would become "&lt;" and then
			// "&amp;lt;".
			doc = doc.Replace("&", "&amp;");
			doc = doc.Replace("<", "&lt;");
			doc = doc.Replace(">", "&gt;");
			doc = doc.Replace("'", "&apos;");
			doc = doc.Replace("\"", "&quot;");

			return doc;
	
		}
	}

	public class NorneLixObject
	{
		public XmlDocument doc;
		public XmlElement nodeRoot;

		public NorneLixObject()
		{
		}

		public NorneLixObject Append(string nodeName, string nodeValue)
		{
			// An object made with the bare constructor has no doc or nodeRoot, so Append returns
			// null for it. A null nodeName throws at the Length check.
			if(doc == null || nodeRoot == null || nodeName.Length == 0)
				return null;

			NorneLixObject obj = new NorneLixObject();
			obj.doc = doc;
			obj.nodeRoot = doc.CreateElement(nodeName);
			// InnerText escapes when saving, so a value like "a&b" ends up as "a&amp;b"
			// in the output.
			obj.nodeRoot.InnerText = nodeValue;
			
			nodeRoot.AppendChild(obj.nodeRoot);

			return obj;
		}
		public void Append(string nodeName, DateTime dTime)
		{
			if(doc == null || nodeRoot == null || nodeName.Length == 0)
				return;
			XmlElement objDate = doc.CreateElement(nodeName);
			// Tick holds whole seconds from 1970-01-01 00:00, taken from dTime as it is with no
			// time-zone conversion. For example, 1970-01-02 00:00:30 gives 86430. Floor rounds
			// earlier dates downward, so -0.5 seconds becomes -1.
			TimeSpan ts = dTime - new System.DateTime(1970, 1, 1, 0, 0, 0);
			
			string strTick = Convert.ToString(System.Math.Floor(ts.TotalSeconds));
			XmlElement objDateTick = doc.CreateElement("Tick");
			objDateTick.InnerText = strTick;
			objDate.AppendChild(objDateTick);

			XmlElement objDateDateTimeString = doc.CreateElement("DateTimeString");
			objDateDateTimeString.InnerText = dTime.ToString("yyyy-MM-dd HH:mm:ss");
			XmlNode node = objDate.AppendChild(objDateDateTimeString);
			XmlNode nodeNew = nodeRoot.AppendChild(objDate);
			
		}

		//在没有子节点对象的情况下，设置子节点对象，这样子节点对象会放到数据单元里
		public NorneLixObject Append(NorneLixObject nodeObject)
		{
			// If the element already has a parent, AppendChild moves it here. An element created
			// by another XmlDocument makes AppendChild throw.
			if(doc == null || nodeRoot == null || nodeObject == null)
				return null;
			XmlNode node = nodeRoot.AppendChild(nodeObject.nodeRoot);
			return nodeObject;	
		}

	}

	/// <summary>
	/// Message root. Every object it creates shares its single XmlDocument, so they can only be
	/// attached inside this unit.
	/// </summary>
	public class NorneLixUnit
	{
		private XmlDocument doc = new XmlDocument();
		private XmlElement rootMessage;

		public NorneLixUnit(string messageNode)
		{
			// The GB2312 declaration only labels the text. GetContent returns a string, so the
			// declaration appears in it and no bytes are encoded here.
			XmlDeclaration xmldecl= doc.CreateXmlDeclaration( "1.0", "GB2312", null );
			XmlNode root = doc.AppendChild( xmldecl );

			rootMessage = doc.CreateElement(messageNode);
			XmlNode node = doc.AppendChild(rootMessage);
	
		}
		
		public NorneLixObject CreateObject(string nodeName)
		{
			if (nodeName.Length == 0)
				return null;
			NorneLixObject obj = new NorneLixObject();
			obj.doc = doc;
			obj.nodeRoot = doc.CreateElement(nodeName);
	
			return obj;
		}

		/// <summary>
		/// The element named ObjectArray stays detached. Items are appended to it first, and the
		/// array itself is added later through Append(NorneLixObject).
		/// </summary>
		public NorneLixObject CreateObjectArray()
		{
			NorneLixObject obj = new NorneLixObject();
			obj.doc = doc;
			obj.nodeRoot = doc.CreateElement("ObjectArray");
	
			return obj;
		}

		public NorneLixObject Append(string nodeName, string nodeValue)
		{
			// Unlike NorneLixObject.Append, this needs no doc or root check because the
			// constructor always sets both.
			if (nodeName.Length == 0)
				return null;

			NorneLixObject obj = new NorneLixObject();
			obj.doc = doc;
			obj.nodeRoot = doc.CreateElement(nodeName);
			obj.nodeRoot.InnerText = nodeValue;
			
			XmlNode node = rootMessage.AppendChild(obj.nodeRoot);

			return obj;
		}

		public void Append(string nodeName, DateTime dTime)
		{
			if(doc == null || rootMessage == null || nodeName.Length == 0)
				return;
			XmlElement objDate = doc.CreateElement(nodeName);
			TimeSpan ts = dTime - new System.DateTime(1970, 1, 1, 0, 0, 0);
			
			string strTick = Convert.ToString(System.Math.Floor(ts.TotalSeconds));
			XmlElement objDateTick = doc.CreateElement("Tick");
			objDateTick.InnerText = strTick;
			XmlNode nodetick = objDate.AppendChild(objDateTick);

			XmlElement objDateDateTimeString = doc.CreateElement("DateTimeString");
			objDateDateTimeString.InnerText = dTime.ToString("yyyy-MM-dd HH:mm:ss");
			XmlNode node = objDate.AppendChild(objDateDateTimeString);
			rootMessage.AppendChild(objDate);
			
		}

		//在没有子节点对象的情况下，设置子节点对象，这样子节点对象会放到数据单元里
		public NorneLixObject Append(NorneLixObject nodeObject)
		{
			if(nodeObject == null)
				return null;
			XmlNode node = rootMessage.AppendChild(nodeObject.nodeRoot);
			return nodeObject;	
		}

		public string GetContent()
		{
			// InnerXml includes the declaration and has no indentation.
			return doc.InnerXml;
		}

	}
}
