// Web reference: a SOAP client proxy for SharePoint's Webs.asmx, with the operations the program calls.
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace Solmevex.OsmossisWebs
{
	[WebServiceBinding(Name = "WebsSoap", Namespace = NS)]
	public class Webs : SoapHttpClientProtocol
	{
		private const string NS = "http://schemas.microsoft.com/sharepoint/soap/";

		[SoapDocumentMethod(NS + "GetAllSubWebCollection", RequestNamespace = NS, ResponseNamespace = NS)]
		public XmlNode GetAllSubWebCollection()
		{
			return (XmlNode)Invoke("GetAllSubWebCollection", new object[0])[0];
		}
	}
}
