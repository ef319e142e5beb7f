using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.SharePoint;
using Solmevex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solmevex.Tests
{
	/// <summary>The jobs, through GUIHelper, against MariaDB and the SharePoint stand-ins.</summary>
	public class JobTests
	{
		private static readonly string s_server;

		static JobTests()
		{
			string data = Path.Combine(Path.GetTempPath(), "solmevex-tests-" + Guid.NewGuid().ToString("N"));
			// The sub folder is the web at /sub that BrowsesSitesAndLists expects as the second
			// tree node.
			Directory.CreateDirectory(Path.Combine(data, "sub"));
			Environment.SetEnvironmentVariable("SHAREPOINT_DATA", data);
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			s_server = "http://localhost:" + ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			SharePointServer.Program.Start(s_server + "/");
		}

		public JobTests()
		{
			// Port is left empty, so it is left out of the connection string and the provider's
			// default port applies.
			UserControl control = GUIHelper.GetDBParamsCtrl(DBType.MYSQL);
			foreach (string[] value in new[] { new[] { "Server", "localhost" }, new[] { "Database", "solmevex" }, new[] { "User ID", "solmevex" }, new[] { "Password", "solmevex" } })
				control.Controls[value[0]].Text = value[1];
			using (IDbConnection connection = GUIHelper.Current.GetConnection())
			using (IDbCommand command = connection.CreateCommand())
			{
				connection.Open();
				// Row 2 has qty x, which cannot become a Number, so importing it fails as row[1];
				// row 1 has a NULL note.
				command.CommandText = "DROP TABLE IF EXISTS items; CREATE TABLE items (id INT, name VARCHAR(50), qty VARCHAR(10), notes TEXT, added DATETIME, active BOOL);"
					+ "INSERT INTO items VALUES (1, 'a', '1', NULL, '2024-01-02', 1), (2, 'b', 'x', 'n', '2024-01-03', 0), (3, 'c', '3', 'n', '2024-01-04', 1);"
					+ "DROP PROCEDURE IF EXISTS item_names; CREATE PROCEDURE item_names() SELECT name FROM items;";
				command.ExecuteNonQuery();
			}
		}

		/// <summary>Runs a call whose path shows message boxes, closing each one.</summary>
		private static T Dismissing<T>(Func<T> call)
		{
			// A Windows Forms timer ticks on this thread, so it can only close forms while a
			// message loop, such as a message box's, is running.
			using (Timer timer = new Timer { Interval = 300 })
			{
				timer.Tick += (s, e) => { foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Close(); };
				timer.Start();
				return call();
			}
		}

		private static Dictionary<string, SPFieldType> Types(DataTable columns)
		{
			return columns.Rows.Cast<DataRow>().ToDictionary(r => (string)r["ColumnName"], r => (SPFieldType)r["SPTYPE"]);
		}

		[Fact]
		public void ListsTables()
		{
			Assert.Contains(GUIHelper.GetSchema().Rows.Cast<DataRow>(), r => (string)r["TABLE_NAME"] == "items");
		}

		[Fact]
		public void ReadsColumnsOfTableAndQuery()
		{
			Dictionary<string, SPFieldType> table = Types(GUIHelper.GetTableColumns("items"));
			Assert.Equal("Number,Text,Text,Note,DateTime,Boolean", string.Join(",", table.Values));
			Assert.Equal(new[] { "name", "id" }, Types(GUIHelper.GetSQLColumns("SELECT name, id FROM items", false)).Keys);
		}

		[Fact]
		public void ReadsDataOfTableQueryAndProcedure()
		{
			Assert.Equal(2, GUIHelper.GetDataForImportSync(ImportType.TABLE, "items", 2).Rows.Count);
			Assert.Equal("c", GUIHelper.GetDataForImportSync(ImportType.QUERY, "SELECT name FROM items WHERE id = 3", 0).Rows[0][0]);
			Assert.Equal(3, GUIHelper.GetDataForImportSync(ImportType.STOREDPROCEDURE, "item_names", 0).Rows.Count);
		}

		[Fact]
		public void MapsColumnNames()
		{
			DataTable data = GUIHelper.GetDataForImportSync(ImportType.QUERY, "SELECT id, name, qty FROM items", 0);
			// NAME differs in case from name yet is expected to map, and the unmapped id column is
			// expected to be dropped.
			List<ColumnMapping> mappings = new List<ColumnMapping> { new ColumnMapping { m_DatabaseColumn = "NAME", m_SharePointColumn = "Title" }, new ColumnMapping { m_DatabaseColumn = "qty", m_SharePointColumn = "qty" } };
			Assert.True(GUIHelper.MapColumnNamesForDataTable(data, mappings));
			Assert.Equal(new[] { "Title", "qty" }, data.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void CreatesListAndImportsRows(bool useObjectModel)
		{
			// Runs once through the object model and once through the web services, each with its
			// own list name, since adding an existing title throws.
			SPHelper.m_UseObjectModel = useObjectModel;
			string listName = "Items " + useObjectModel;
			List<ColumnMapping> mappings = new List<ColumnMapping>
			{
				new ColumnMapping { m_DatabaseColumn = "name", m_SharePointColumn = "Title", m_sharepointType = SPFieldType.Text },
				new ColumnMapping { m_DatabaseColumn = "qty", m_SharePointColumn = "Quantity", m_sharepointType = SPFieldType.Number },
				new ColumnMapping { m_DatabaseColumn = "added", m_SharePointColumn = "Added", m_sharepointType = SPFieldType.DateTime },
			};
			Assert.True(GUIHelper.CreateSPList(s_server, "", listName, mappings));
			DataTable data = GUIHelper.GetDataForImportSync(ImportType.TABLE, "items", 0);
			Assert.True(GUIHelper.MapColumnNamesForDataTable(data, mappings));

			List<string> errors = null;
			// With ignoreErrors the bad row 1 is skipped and a and c are added; without it the
			// loop stops at row 1 after adding a, and the call still returns true.
			Assert.True(Dismissing(() => GUIHelper.ImportDataIntoListSync(s_server, "", listName, data, 0, true, out errors)));
			Assert.Equal(new[] { "Error importing row[1]" }, errors);
			Assert.True(Dismissing(() => GUIHelper.ImportDataIntoListSync(s_server, "", listName, data, 0, false, out errors)));
			Assert.Equal(new[] { "Error importing row[1]" }, errors);

			SPList list = new SPSite(s_server).OpenWeb().Lists[listName];
			Assert.Equal(SPFieldType.Number, list.Fields.Single(f => f.Title == "Quantity").Type);
			Assert.Equal(new[] { "Title", "Quantity", "Added" }, list.DefaultView.ViewFields);
			Assert.Equal(new[] { "a", "c", "a" }, list.Items.Select(i => i["Title"]));
			Assert.Equal("2024-01-04T00:00:00", list.Items[1]["Added"]);

			// An apostrophe and an ampersand check that the name passes through XML and field
			// creation unchanged.
			List<ColumnMapping> special = new List<ColumnMapping> { new ColumnMapping { m_DatabaseColumn = "notes", m_SharePointColumn = "Owner's & notes", m_sharepointType = SPFieldType.Note } };
			Assert.True(Dismissing(() => GUIHelper.CreateSPList(s_server, "", "Notes " + useObjectModel, special)));
			Assert.Contains(new SPSite(s_server).OpenWeb().Lists["Notes " + useObjectModel].Fields, f => f.Title == "Owner's & notes");
		}

		[Fact]
		public void BrowsesSitesAndLists()
		{
			new SPSite(s_server).OpenWeb().Lists.Add("Browsed", "", SPListTemplateType.GenericList);
			SPHelper.m_currentUser = false;
			TreeView tree = new TreeView();
			SPWebServiceHelper.PopulateTreeForWeb(tree, s_server);
			// Node 0 is the root web and node 1 the sub web, whose Tag is the server URL plus
			// /sub.
			Assert.Equal(s_server + "/sub", tree.Nodes[1].Tag);
			Assert.Contains(tree.Nodes[0].Nodes.Cast<TreeNode>(), n => n.Text == "Browsed");
		}
	}
}
