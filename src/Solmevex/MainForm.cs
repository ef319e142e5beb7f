/*
 * Lays out the whole window in code and sends each button to GUIHelper or the SharePoint helpers.
 * Choosing a database type swaps the params control in the panel. Tables fills the tables grid,
 * where a click picks a TABLE source, and Columns fills the mapping grid, which Create list and
 * Import read back as mappings. Picking a tree node sets the site URL, site name and list name
 * used by later calls. The SharePoint options on the form reach the helpers only through
 * SPHelper's static fields, so ApplySharePointSettings runs first in every SharePoint action.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.SharePoint;

namespace Solmevex
{
	/// <summary>
	/// The main window: database, source and column mapping on the left, SharePoint site and import on the right.
	/// </summary>
	class MainForm : Form
	{
		private readonly ComboBox m_dbType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
		private readonly Panel m_paramsPanel = new Panel();
		private readonly DataGridView m_tablesGrid = new DataGridView { ReadOnly = true, AllowUserToAddRows = false };
		private readonly ComboBox m_sourceType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
		private readonly TextBox m_source = new TextBox();
		private readonly DataGridView m_mappingGrid = new DataGridView { AllowUserToAddRows = false };
		private readonly TextBox m_siteUrl = new TextBox();
		/// <summary>
		/// Both check boxes start from SPHelper's current static values.
		/// </summary>
		private readonly CheckBox m_useObjectModel = new CheckBox { Text = "Use object model", Checked = SPHelper.m_UseObjectModel };
		private readonly CheckBox m_currentUser = new CheckBox { Text = "Current user", Checked = SPHelper.m_currentUser };
		private readonly TextBox m_user = new TextBox();
		private readonly TextBox m_password = new TextBox { UseSystemPasswordChar = true };
		private readonly TreeView m_tree = new TreeView();
		private readonly TextBox m_listName = new TextBox();
		private readonly NumericTextBox m_rowLimit = new NumericTextBox();
		private readonly CheckBox m_ignoreErrors = new CheckBox { Text = "Ignore errors" };
		/// <summary>
		/// Set only by selecting a tree node; after a URL is typed by hand it keeps its last value.
		/// </summary>
		private string m_siteName = string.Empty;

		public MainForm()
		{
			Text = "Solmevex";
			ClientSize = new Size(880, 580);

			Place(new Label { Text = "Database" }, 10, 13, 80);
			Place(m_dbType, 100, 10, 150);
			Place(new Button { Text = "Tables" }, 260, 9, 80).Click += (s, e) => m_tablesGrid.DataSource = GUIHelper.GetSchema();
			Place(m_paramsPanel, 10, 40, 420, 140);
			Place(m_tablesGrid, 10, 185, 420, 120);
			Place(m_sourceType, 10, 315, 150);
			Place(m_source, 170, 315, 180);
			Place(new Button { Text = "Columns" }, 360, 314, 70).Click += (s, e) => ShowColumns();
			Place(m_mappingGrid, 10, 345, 420, 225);

			Place(new Label { Text = "Site URL" }, 450, 13, 80);
			Place(m_siteUrl, 530, 10, 250);
			Place(new Button { Text = "Browse" }, 790, 9, 80).Click += (s, e) => Browse();
			Place(m_useObjectModel, 450, 40, 150);
			Place(m_currentUser, 610, 40, 150);
			Place(new Label { Text = "User" }, 450, 73, 80);
			Place(m_user, 530, 70, 120);
			Place(new Label { Text = "Password" }, 660, 73, 80);
			Place(m_password, 740, 70, 130);
			Place(m_tree, 450, 100, 420, 330);
			Place(new Label { Text = "List name" }, 450, 443, 80);
			Place(m_listName, 530, 440, 200);
			Place(new Label { Text = "Row limit" }, 450, 473, 80);
			Place(m_rowLimit, 530, 470, 80);
			Place(m_ignoreErrors, 620, 470, 150);
			Place(new Button { Text = "Create list" }, 450, 505, 100).Click += (s, e) => CreateList();
			Place(new Button { Text = "Import" }, 560, 505, 100).Click += (s, e) => Import();

			m_mappingGrid.Columns.Add("Database", "Database column");
			m_mappingGrid.Columns.Add("SharePoint", "SharePoint column");
			m_mappingGrid.Columns.Add("Type", "Type");
			// Only the SharePoint column stays editable; clearing a cell drops that column from
			// the mappings.
			m_mappingGrid.Columns[0].ReadOnly = true;
			m_mappingGrid.Columns[2].ReadOnly = true;

			m_tablesGrid.CellClick += (s, e) =>
			{
				// A header click gives row index -1.
				if (e.RowIndex < 0) return;
				m_sourceType.SelectedItem = ImportType.TABLE;
				m_source.Text = m_tablesGrid.Rows[e.RowIndex].Cells["TABLE_NAME"].Value.ToString();
			};
			m_tree.AfterSelect += (s, e) =>
			{
				// A list node's parent is its site.
				TreeNode site = e.Node.Parent ?? e.Node;
				// Tag holds the site's URL; choosing a list node also sets its site, and only a
				// child node sets the list name.
				m_siteUrl.Text = site.Tag.ToString();
				m_siteName = site.Text;
				if (e.Node.Parent != null) m_listName.Text = e.Node.Text;
			};
			m_dbType.SelectedIndexChanged += (s, e) =>
			{
				m_paramsPanel.Controls.Clear();
				m_paramsPanel.Controls.Add(GUIHelper.GetDBParamsCtrl((DBType)m_dbType.SelectedItem));
			};
			// Items are added after the handler is attached, so setting index 0 below fires it and
			// shows the SQL Server params at start.
			foreach (object type in Enum.GetValues(typeof(DBType))) m_dbType.Items.Add(type);
			foreach (object type in Enum.GetValues(typeof(ImportType))) m_sourceType.Items.Add(type);
			m_dbType.SelectedIndex = 0;
			m_sourceType.SelectedIndex = 0;
		}

		private T Place<T>(T control, int x, int y, int width, int height = 0) where T : Control
		{
			// A height of 0 keeps the control's own default height.
			control.SetBounds(x, y, width, height > 0 ? height : control.Height);
			Controls.Add(control);
			return control;
		}

		private void ShowColumns()
		{
			ImportType type = (ImportType)m_sourceType.SelectedItem;
			// Query and procedure text is passed as SQL, with the flag telling a procedure from a
			// query; a null result leaves the grid empty.
			DataTable columns = type == ImportType.TABLE ? GUIHelper.GetTableColumns(m_source.Text) : GUIHelper.GetSQLColumns(m_source.Text, type == ImportType.STOREDPROCEDURE);
			m_mappingGrid.Rows.Clear();
			if (columns == null) return;
			foreach (DataRow row in columns.Rows)
			{
				// Each row starts mapped to a SharePoint column of the same name, with SPTYPE cast
				// to SPFieldType so GetMappings can cast the Type cell back.
				m_mappingGrid.Rows.Add(row["ColumnName"], row["ColumnName"], (SPFieldType)row["SPTYPE"]);
			}
		}

		/// <summary>Rows whose SharePoint column is empty are not mapped.</summary>
		private List<ColumnMapping> GetMappings()
		{
			List<ColumnMapping> mappings = new List<ColumnMapping>();
			foreach (DataGridViewRow row in m_mappingGrid.Rows)
			{
				// A cell that is null or not a string reads as null here and is skipped.
				string sharePointColumn = row.Cells[1].Value as string;
				if (!string.IsNullOrEmpty(sharePointColumn))
				{
					mappings.Add(new ColumnMapping { m_DatabaseColumn = (string)row.Cells[0].Value, m_SharePointColumn = sharePointColumn, m_sharepointType = (SPFieldType)row.Cells[2].Value });
				}
			}
			return mappings;
		}

		private void ApplySharePointSettings()
		{
			SPHelper.m_UseObjectModel = m_useObjectModel.Checked;
			SPHelper.m_currentUser = m_currentUser.Checked;
			SPHelper.m_user = m_user.Text;
			SPHelper.m_password = m_password.Text;
		}

		private void Browse()
		{
			ApplySharePointSettings();
			m_tree.Nodes.Clear();
			SPWebServiceHelper.PopulateTreeForWeb(m_tree, m_siteUrl.Text);
		}

		private void CreateList()
		{
			ApplySharePointSettings();
			bool created = GUIHelper.CreateSPList(m_siteUrl.Text, m_siteName, m_listName.Text, GetMappings());
			MessageBox.Show(created ? "The list was created." : "The list was not created.");
		}

		private void Import()
		{
			ApplySharePointSettings();
			if (MessageBox.Show("Import from " + GUIHelper.GetConnectionParametersForDisplay() + "?", Text, MessageBoxButtons.OKCancel) != DialogResult.OK) return;

			ImportType type = (ImportType)m_sourceType.SelectedItem;
			// An empty row limit becomes 0, which the import takes as every row.
			int limit = m_rowLimit.Text == "" ? 0 : int.Parse(m_rowLimit.Text);
			DataTable data = GUIHelper.GetDataForImportSync(type, m_source.Text, limit);
			List<string> errors;
			// Short-circuit: the list import runs only if the column renaming succeeded.
			if (GUIHelper.MapColumnNamesForDataTable(data, GetMappings())
				&& GUIHelper.ImportDataIntoListSync(m_siteUrl.Text, m_siteName, m_listName.Text, data, limit, m_ignoreErrors.Checked, out errors))
			{
				// A limit of 2 over 3 fetched rows reports 2; a limit of 0 reports all 3.
				int rows = limit < 1 ? data.Rows.Count : Math.Min(limit, data.Rows.Count);
				// Without Ignore errors the import stops at the first failure, so no count is
				// shown; with it, 3 rows and one failure read "3 rows sent, 1 failed."
				string result = errors.Count > 0 && !m_ignoreErrors.Checked ? "The import stopped at the failed row." : rows + " rows sent, " + errors.Count + " failed.";
				MessageBox.Show(result + "\n" + string.Join("\n", errors));
			}
		}
	}
}
