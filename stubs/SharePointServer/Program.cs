// Stand-in for SharePoint's web services (Webs.asmx, Lists.asmx, Views.asmx): an HttpListener that answers
// their SOAP operations from the Microsoft.SharePoint stand-in's data folder (SHAREPOINT_DATA).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Microsoft.SharePoint;

namespace SharePointServer
{
	public static class Program
	{
		private static readonly XNamespace NS = "http://schemas.microsoft.com/sharepoint/soap/";
		private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

		public static void Main(string[] args)
		{
			Start(args.Length > 0 ? args[0] : "http://localhost:8080/");
			Console.WriteLine("Serving; Ctrl+C stops.");
			Thread.Sleep(Timeout.Infinite);
		}

		public static HttpListener Start(string prefix)
		{
			// No credentials are checked, unlike SharePoint's web services, which require an
			// authenticated user.
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			new Thread(() =>
			{
				while (listener.IsListening)
					Answer(listener.GetContext(), prefix.TrimEnd('/'));
			}) { IsBackground = true }.Start();
			return listener;
		}

		private static void Answer(HttpListenerContext context, string prefix)
		{
			HttpListenerRequest request = context.Request;
			XElement body;
			try
			{
				string op = request.Headers["SOAPAction"].Trim('"').Split('/').Last();
				XElement call = XDocument.Load(request.InputStream).Descendants().First(e => e.Name.LocalName == op);
				string path = request.Url.AbsolutePath;
				using (SPWeb web = new SPSite(prefix + path.Substring(0, path.IndexOf("/_vti_bin/"))).OpenWeb())
					body = new XElement(NS + (op + "Response"), new XElement(NS + (op + "Result"), Run(op, web, name => call.Elements().FirstOrDefault(e => e.Name.LocalName == name), prefix)));
			}
			catch (Exception exc)
			{
				context.Response.StatusCode = 500;
				body = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", exc.Message));
			}
			byte[] bytes = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body)).ToString(SaveOptions.DisableFormatting));
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		private static XElement Run(string op, SPWeb web, Func<string, XElement> arg, string prefix)
		{
			if (op == "GetAllSubWebCollection")
				return new XElement(NS + "Webs", AllWebs(web).Select(w => new XElement(NS + "Web", new XAttribute("Title", w.Title), new XAttribute("Url", prefix + w.ServerRelativeUrl.TrimEnd('/')))));
			if (op == "GetListCollection")
				return new XElement(NS + "Lists", web.Lists.Select(ListElement));
			string listName = arg("listName").Value;
			if (op == "AddList")
				return ListElement(web.Lists[web.Lists.Add(listName, arg("description").Value, SPListTemplateType.GenericList)]);
			Guid id;
			SPList list = Guid.TryParse(listName, out id) ? web.Lists[id] : web.Lists[listName];
			SPView view = list.DefaultView;
			switch (op)
			{
				case "GetList":
					return ListElement(list);
				case "UpdateList":
					// Only newFields is read; SharePoint also applies listProperties, updateFields
					// and deleteFields.
					foreach (XElement field in Named(arg("newFields"), "Field"))
						list.Fields.Add((string)field.Attribute("DisplayName"), (SPFieldType)Enum.Parse(typeof(SPFieldType), (string)field.Attribute("Type")), false);
					return ListElement(list);
				case "GetViewCollection":
					return new XElement(NS + "Views", new XElement(NS + "View", new XAttribute("Name", view.ID.ToString("B")), new XAttribute("DisplayName", view.Title), new XAttribute("Url", view.Url)));
				case "UpdateView":
					view.ViewFields.Clear();
					view.ViewFields.AddRange(Named(arg("viewFields"), "FieldRef").Select(f => (string)f.Attribute("Name")));
					view.Update();
					return new XElement(NS + "View", new XAttribute("Name", view.ID.ToString("B")));
				case "UpdateListItems":
					// As the real service does, a rejected row is reported in its Result, not as a fault.
					return new XElement(NS + "Results", Named(arg("updates"), "Method").Where(m => (string)m.Attribute("Cmd") == "New").Select(method =>
					{
						// Only New methods reach this point; SharePoint also updates and deletes
						// items for Update and Delete methods, which are dropped here with no
						// Result.
						XElement result = new XElement(NS + "Result", new XAttribute("ID", method.Attribute("ID").Value + ",New"), new XElement(NS + "ErrorCode", "0x00000000"));
						try
						{
							SPListItem item = list.Items.Add();
							foreach (XElement field in Named(method, "Field"))
								item[(string)field.Attribute("Name")] = field.Value;
							item.Update();
						}
						catch (Exception exc)
						{
							result.SetElementValue(NS + "ErrorCode", "0x80070057");
							result.Add(new XElement(NS + "ErrorText", exc.Message));
						}
						return result;
					}).ToList());
			}
			throw new NotSupportedException(op);
		}

		private static IEnumerable<SPWeb> AllWebs(SPWeb web)
		{
			return new[] { web }.Concat(web.Webs.SelectMany(AllWebs));
		}

		private static IEnumerable<XElement> Named(XElement parent, string localName)
		{
			return parent == null ? Enumerable.Empty<XElement>() : parent.Descendants().Where(e => e.Name.LocalName == localName);
		}

		private static XElement ListElement(SPList list)
		{
			return new XElement(NS + "List", new XAttribute("ID", list.ID.ToString("B")), new XAttribute("Title", list.Title));
		}
	}
}
