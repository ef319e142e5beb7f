/*
 * Gives each database provider a settings control and builds its connection, adapter and
 * row-limited table query. The constructor lays out one label and one text box per keyword and
 * names each box after its keyword, so GetConnectionString can later read the boxes back as
 * keyword and value pairs. Connections and adapters come from the factory a subclass passes in.
 * Subclasses differ only in that factory, their keyword list and, for MySQL and Oracle, the SQL
 * for a row limit.
 */
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Solmevex
{
	/// <summary>
	/// A params control: a labelled text box for each connection string keyword its provider needs.
	/// </summary>
	abstract class DBParams : UserControl, IDBParams
	{
		private readonly DbProviderFactory m_factory;

		protected DBParams(DbProviderFactory factory, params string[] keywords)
		{
			m_factory = factory;
			for (int i = 0; i < keywords.Length; i++)
			{
				Controls.Add(new Label { Text = keywords[i], Location = new Point(3, 6 + 26 * i), AutoSize = true });
				// The box is named after its keyword, which is the key read back into the
				// connection string and the name the tests look the box up by.
				Controls.Add(new TextBox { Name = keywords[i], Location = new Point(100, 3 + 26 * i), Width = 200, UseSystemPasswordChar = keywords[i] == "Password" });
			}
			Size = new Size(310, 26 * keywords.Length + 6);
		}

		private string GetConnectionString(bool withPassword)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			foreach (TextBox box in Controls.OfType<TextBox>())
			{
				// Empty boxes are left out rather than set to an empty value, and so is the
				// password when the string is for display.
				if (box.Text != "" && (withPassword || box.Name != "Password"))
					builder[box.Name] = box.Text;
			}
			return builder.ConnectionString;
		}

		public DbConnection GetConnection()
		{
			DbConnection connection = m_factory.CreateConnection();
			connection.ConnectionString = GetConnectionString(true);
			return connection;
		}

		public string GetConnectionStringForDisplay()
		{
			return GetConnectionString(false);
		}

		public DbDataAdapter GetDataAdapter(DbCommand command)
		{
			DbDataAdapter adapter = m_factory.CreateDataAdapter();
			adapter.SelectCommand = command;
			return adapter;
		}

		/// <summary>The TOP form with bracket quoting, as SQL Server and Access (through OLE DB) take it.</summary>
		public virtual string GetTableQueryWithRowLimit(string tableName, int rows)
		{
			// With rows 5 and table a]b this gives SELECT TOP 5 * FROM [a]]b]; rows below 1 drop
			// the TOP clause.
			return "SELECT " + (rows < 1 ? "" : "TOP " + rows + " ") + "* FROM " + Quote(tableName, "[", "]");
		}

		protected static string Quote(string name, string open, string close)
		{
			return open + name.Replace(close, close + close) + close;
		}
	}

	class SQLServerParams : DBParams
	{
		public SQLServerParams() : base(System.Data.SqlClient.SqlClientFactory.Instance, "Data Source", "Initial Catalog", "User ID", "Password") { }
	}

	class MySQLParams : DBParams
	{
		public MySQLParams() : base(MySqlConnector.MySqlConnectorFactory.Instance, "Server", "Port", "Database", "User ID", "Password") { }

		public override string GetTableQueryWithRowLimit(string tableName, int rows)
		{
			return "SELECT * FROM " + Quote(tableName, "`", "`") + (rows < 1 ? "" : " LIMIT " + rows);
		}
	}

	class OracleParams : DBParams
	{
		public OracleParams() : base(System.Data.OracleClient.OracleClientFactory.Instance, "Data Source", "User ID", "Password") { }

		public override string GetTableQueryWithRowLimit(string tableName, int rows)
		{
			return "SELECT * FROM " + Quote(tableName, "\"", "\"") + (rows < 1 ? "" : " WHERE ROWNUM <= " + rows);
		}
	}

	class OleDBParams : DBParams
	{
		public OleDBParams() : base(System.Data.OleDb.OleDbFactory.Instance, "Provider", "Data Source", "User ID", "Password") { }
	}
}
