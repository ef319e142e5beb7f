// Web reference: a SOAP client proxy for SharePoint's Lists.asmx, with the operations the program calls.
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace Solmevex.OsmossisLists
{
	[WebServiceBinding(Name = "ListsSoap", Namespace = NS)]
	public class Lists : SoapHttpClientProtocol
	{
		private const string NS = "http://schemas.microsoft.com/sharepoint/soap/";

		/// <summary>
		/// The SOAPAction header is the namespace followed by the operation name, and the request
		/// and response elements sit in that namespace.
		/// </summary>
		[SoapDocumentMethod(NS + "GetListCollection", RequestNamespace = NS, ResponseNamespace = NS)]
		public XmlNode GetListCollection()
		{
			// Invoke returns the response's values in an array; element 0 is the operation's
			// result node, handed back as raw XML.
			return (XmlNode)Invoke("GetListCollection", new object[0])[0];
		}

		[SoapDocumentMethod(NS + "AddList", RequestNamespace = NS, ResponseNamespace = NS)]
		public XmlNode AddList(string listName, string description, int templateID)
		{
			// The template is sent as its numeric id.
			return (XmlNode)Invoke("AddList", new object[] { listName, description, templateID })[0];
		}

		[SoapDocumentMethod(NS + "UpdateList", RequestNamespace = NS, ResponseNamespace = NS)]
		public XmlNode UpdateList(string listName, XmlNode listProperties, XmlNode newFields, XmlNode updateFields, XmlNode deleteFields, string listVersion)
		{
			// Arguments go to Invoke in the same order as the method's parameters, which it uses
			// to name the request elements.
			return (XmlNode)Invoke("UpdateList", new object[] { listName, listProperties, newFields, updateFields, deleteFields, listVersion })[0];
		}

		[SoapDocumentMethod(NS + "GetList", RequestNamespace = NS, ResponseNamespace = NS)]
		public XmlNode GetList(string listName)
		{
			return (XmlNode)Invoke("GetList", new object[] { listName })[0];
		}

		[SoapDocumentMethod(NS + "UpdateListItems", RequestNamespace = NS, ResponseNamespace = NS)]
		public XmlNode UpdateListItems(string listName, XmlNode updates)
		{
			return (XmlNode)Invoke("UpdateListItems", new object[] { listName, updates })[0];
		}
	}
}
