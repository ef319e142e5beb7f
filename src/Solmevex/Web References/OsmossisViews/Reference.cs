// Web reference: a SOAP client proxy for SharePoint's Views.asmx, with the operations the program calls.
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace Solmevex.OsmossisViews
{
	[WebServiceBinding(Name = "ViewsSoap", Namespace = NS)]
	public class Views : SoapHttpClientProtocol
	{
		private const string NS = "http://schemas.microsoft.com/sharepoint/soap/";

		/// <summary>
		/// SOAPAction is the namespace plus the operation name, with request and response in that
		/// namespace.
		/// </summary>
		[SoapDocumentMethod(NS + "GetViewCollection", RequestNamespace = NS, ResponseNamespace = NS)]
		public XmlNode GetViewCollection(string listName)
		{
			return (XmlNode)Invoke("GetViewCollection", new object[] { listName })[0];
		}

		[SoapDocumentMethod(NS + "UpdateView", RequestNamespace = NS, ResponseNamespace = NS)]
		public XmlNode UpdateView(string listName, string viewName, XmlNode viewProperties, XmlNode query, XmlNode viewFields, XmlNode aggregations, XmlNode formats, XmlNode rowLimit)
		{
			// The eight values go to Invoke in parameter order; element 0 of the returned array is
			// the view's result node.
			return (XmlNode)Invoke("UpdateView", new object[] { listName, viewName, viewProperties, query, viewFields, aggregations, formats, rowLimit })[0];
		}
	}
}
