// Stand-in for SharePoint's lists (Microsoft.SharePoint.dll): each list is an XML file in its web's folder
// holding its id, its fields, its default view's fields and its items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
	public class SPListCollection : IEnumerable<SPList>
	{
		private readonly string m_path;

		internal SPListCollection(string path) { m_path = path; }

		public SPList this[string title]
		{
			get { return this.FirstOrDefault(l => l.Title == title) ?? throw new ArgumentException("List '" + title + "' does not exist at this site."); }
		}

		public SPList this[Guid id]
		{
			get { return this.FirstOrDefault(l => l.ID == id) ?? throw new ArgumentException("List " + id + " does not exist at this site."); }
		}

		/// <summary>
		/// The description is ignored here, while SharePoint stores it on the new list.
		/// </summary>
		public Guid Add(string title, string description, SPListTemplateType templateType)
		{
			if (this.Any(l => l.Title == title))
				throw new InvalidOperationException("A list titled '" + title + "' already exists.");
			Guid id = Guid.NewGuid();
			new SPList(Path.Combine(m_path, id + ".list"), new XElement("List", new XAttribute("ID", id), new XAttribute("Title", title),
				new XElement("Field", new XAttribute("Name", "Title"), new XAttribute("Type", SPFieldType.Text)),
				new XElement("View", new XAttribute("ID", Guid.NewGuid())))).Save();
			return id;
		}

		public IEnumerator<SPList> GetEnumerator()
		{
			return Directory.GetFiles(m_path, "*.list").Select(f => new SPList(f, XElement.Load(f))).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class SPList
	{
		private readonly string m_file;
		internal readonly XElement m_xml;

		internal SPList(string file, XElement xml)
		{
			m_file = file;
			m_xml = xml;
		}

		public Guid ID { get { return (Guid)m_xml.Attribute("ID"); } }
		public string Title { get { return (string)m_xml.Attribute("Title"); } }
		public SPFieldCollection Fields { get { return new SPFieldCollection(this); } }
		public SPView DefaultView { get { return new SPView(this); } }
		public SPListItemCollection Items { get { return new SPListItemCollection(this); } }

		internal void Save() { m_xml.Save(m_file); }
	}

	public class SPField
	{
		public string Title { get; internal set; }
		public SPFieldType Type { get; internal set; }
	}

	public class SPFieldCollection : List<SPField>
	{
		private readonly SPList m_list;

		internal SPFieldCollection(SPList list)
			: base(list.m_xml.Elements("Field").Select(f => new SPField { Title = (string)f.Attribute("Name"), Type = (SPFieldType)Enum.Parse(typeof(SPFieldType), (string)f.Attribute("Type")) }))
		{
			m_list = list;
		}

		/// <summary>
		/// bRequired is ignored and the display name is returned as given; SharePoint makes the
		/// column required when asked and returns its internal name, which can differ.
		/// </summary>
		public string Add(string strDisplayName, SPFieldType type, bool bRequired)
		{
			m_list.m_xml.Add(new XElement("Field", new XAttribute("Name", strDisplayName), new XAttribute("Type", type)));
			m_list.Save();
			return strDisplayName;
		}
	}

	public class SPViewFieldCollection : List<string> { }

	public class SPView
	{
		private readonly SPList m_list;
		private readonly XElement m_xml;

		internal SPView(SPList list)
		{
			m_list = list;
			m_xml = list.m_xml.Element("View");
			ViewFields.AddRange(m_xml.Elements("FieldRef").Select(f => (string)f.Attribute("Name")));
		}

		public Guid ID { get { return (Guid)m_xml.Attribute("ID"); } }
		public string Title { get { return "All Items"; } }
		public string Url { get { return "Lists/" + m_list.Title + "/AllItems.aspx"; } }
		public SPViewFieldCollection ViewFields { get; } = new SPViewFieldCollection();

		public void Update()
		{
			m_xml.ReplaceNodes(ViewFields.Select(n => new XElement("FieldRef", new XAttribute("Name", n))));
			m_list.Save();
		}
	}

	public class SPListItemCollection : List<SPListItem>
	{
		private readonly SPList m_list;

		internal SPListItemCollection(SPList list)
			: base(list.m_xml.Elements("Item").Select(i => new SPListItem(list, i)))
		{
			m_list = list;
		}

		public SPListItem Add() { return new SPListItem(m_list, new XElement("Item")); }
	}

	public class SPListItem
	{
		private readonly SPList m_list;
		private readonly XElement m_xml;

		internal SPListItem(SPList list, XElement xml)
		{
			m_list = list;
			m_xml = xml;
		}

		public object this[string fieldName]
		{
			// Reading always gives a string here, such as a date in sortable form; SharePoint
			// gives typed values, such as a DateTime for a date column.
			get { return (string)m_xml.Elements("Value").FirstOrDefault(v => (string)v.Attribute("Field") == fieldName); }
			set
			{
				SPField field = m_list.Fields.Find(f => f.Title == fieldName) ?? throw new ArgumentException("Column '" + fieldName + "' does not exist.");
				m_xml.Elements("Value").Where(v => (string)v.Attribute("Field") == fieldName).Remove();
				m_xml.Add(new XElement("Value", new XAttribute("Field", fieldName), ToText(field.Type, value)));
			}
		}

		public void Update()
		{
			if (m_xml.Parent == null)
				m_list.m_xml.Add(m_xml);
			m_list.Save();
		}

		private static string ToText(SPFieldType type, object value)
		{
			CultureInfo c = CultureInfo.InvariantCulture;
			switch (type)
			{
				case SPFieldType.Number: return Convert.ToDouble(value, c).ToString(c);
				case SPFieldType.DateTime: return Convert.ToDateTime(value, c).ToString("s");
				case SPFieldType.Boolean: return Convert.ToBoolean(value, c).ToString();
				case SPFieldType.Guid: return new Guid(value.ToString()).ToString();
				default: return Convert.ToString(value, c);
			}
		}
	}
}
