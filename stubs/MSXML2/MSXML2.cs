// Stand-in for the MSXML2 COM library, doing the work on System.Xml. One node class serves the IXMLDOMNode of
// every library (MSXML2, CarAPILib, CarExchangeStorageLib, ECUConfiguratorLib) so that casts between them hold.
using System.Xml;

namespace MSXML2
{
	public interface IXMLDOMNode
	{
		IXMLDOMNode firstChild { get; }
		IXMLDOMNode appendChild(IXMLDOMNode newChild);
	}

	public interface IXMLDOMDocument : IXMLDOMNode
	{
		bool loadXML(string xml);
		bool load(object path);
		void save(object destination);
		IXMLDOMNode documentElement { get; }
	}

	public class DOMNodeClass : IXMLDOMNode, CarAPILib.IXMLDOMNode, CarExchangeStorageLib.IXMLDOMNode, ECUConfiguratorLib.IXMLDOMNode
	{
		public DOMNodeClass(XmlNode node) { Node = node; }

		/// <summary>The System.Xml node behind this one.</summary>
		public XmlNode Node { get; protected set; }

		public IXMLDOMNode firstChild { get { return Wrap(Node.FirstChild); } }

		public IXMLDOMNode appendChild(IXMLDOMNode newChild)
		{
			XmlNode child = ((DOMNodeClass)newChild).Node;
			XmlDocument owner = Node as XmlDocument ?? Node.OwnerDocument;
			if (child.OwnerDocument != owner) child = owner.ImportNode(child, true);
			return Wrap(Node.AppendChild(child));
		}

		protected static IXMLDOMNode Wrap(XmlNode node) { return node == null ? null : new DOMNodeClass(node); }
	}

	public class DOMDocumentClass : DOMNodeClass, IXMLDOMDocument
	{
		public DOMDocumentClass() : base(new XmlDocument()) { }

		private XmlDocument Document { get { return (XmlDocument)Node; } }

		public IXMLDOMNode documentElement { get { return Wrap(Document.DocumentElement); } }

		public bool loadXML(string xml)
		{
			try { Document.LoadXml(xml); return true; }
			catch (System.Exception) { return false; }
		}

		public bool load(object path)
		{
			try { Document.Load((string)path); return true; }
			catch (System.Exception) { return false; }
		}

		public void save(object destination) { Document.Save((string)destination); }
	}
}
