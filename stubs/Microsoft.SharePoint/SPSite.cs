// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll), which needs a SharePoint host.
// The data folder (SHAREPOINT_DATA) is the root web, a sub-folder a sub-web, a .list file a list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint
{
	public enum SPFieldType { Invalid, Text, Note, Number, DateTime, Boolean, Guid }

	public enum SPListTemplateType { GenericList = 100 }

	public class SPSite : IDisposable
	{
		private readonly string m_path;
		private readonly string m_webPath;

		/// <summary>
		/// Any URL is accepted and only its path is used; SharePoint's SPSite throws
		/// FileNotFoundException when no site answers at the URL.
		/// </summary>
		public SPSite(string url)
		{
			string root = Environment.GetEnvironmentVariable("SHAREPOINT_DATA") ?? Path.Combine(Path.GetTempPath(), "sharepoint");
			Directory.CreateDirectory(root);
			m_webPath = Uri.UnescapeDataString(new Uri(url).AbsolutePath).Trim('/');
			m_path = Path.Combine(root, m_webPath);
		}

		public SPWeb OpenWeb()
		{
			if (!Directory.Exists(m_path))
				throw new FileNotFoundException("There is no web at " + m_path);
			return new SPWeb(m_path, "/" + m_webPath);
		}

		public void Dispose() { }
	}

	public class SPWeb : IDisposable
	{
		private readonly string m_path;

		internal SPWeb(string path, string serverRelativeUrl)
		{
			m_path = path;
			ServerRelativeUrl = serverRelativeUrl;
		}

		public string Title { get { return Path.GetFileName(m_path.TrimEnd(Path.DirectorySeparatorChar)); } }
		public string ServerRelativeUrl { get; private set; }
		public SPListCollection Lists { get { return new SPListCollection(m_path); } }

		public IEnumerable<SPWeb> Webs
		{
			get { return Directory.GetDirectories(m_path).Select(d => new SPWeb(d, ServerRelativeUrl.TrimEnd('/') + "/" + Path.GetFileName(d))); }
		}

		public void Dispose() { }
	}
}
