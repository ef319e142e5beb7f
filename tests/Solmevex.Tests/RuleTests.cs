/*
 * Checks the helper rules through their public entry points: column type mapping on a hand-built
 * schema table, each provider's query text and connection display after the parameter control is
 * filled, and key filtering on the numeric box. The provider test expects the control call to
 * choose the provider that GUIHelper.Current and the display call then read, so it must come
 * first.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Microsoft.SharePoint;
using Xunit;

namespace Solmevex.Tests
{
	/// <summary>The rules the jobs rest on: type mapping, each provider's SQL and display, digits only.</summary>
	public class RuleTests
	{
		[Fact]
		public void MapsDataTypesToFieldTypes()
		{
			DataTable schema = new DataTable();
			schema.Columns.Add("DataType", typeof(Type));
			schema.Columns.Add("ColumnSize", typeof(int));
			// An empty schema yields no SPTYPE column at all.
			Assert.Null(SPHelper.MapDataColumns(schema).Columns["SPTYPE"]);
			foreach (object[] row in new[] { new object[] { typeof(string), 255 }, new object[] { typeof(string), 256 }, new object[] { typeof(int), 300 },
				new object[] { typeof(byte), 1 }, new object[] { typeof(DateTime), 8 }, new object[] { typeof(bool), 1 }, new object[] { typeof(Guid), 16 }, new object[] { typeof(byte[]), 10 } })
				schema.Rows.Add(row);
			// The two string rows show the split: size 255 maps to Text and 256 to Note.
			Assert.Equal("Text,Note,Number,Number,DateTime,Boolean,Guid,Invalid", string.Join(",", SPHelper.MapDataColumns(schema).Rows.Cast<DataRow>().Select(r => (SPFieldType)r["SPTYPE"])));
		}

		[Theory]
		[InlineData("SQLSERVER", "SELECT TOP 5 * FROM [a]]b]", "SELECT * FROM [a]]b]")]
		[InlineData("MYSQL", "SELECT * FROM `a]b` LIMIT 5", "SELECT * FROM `a]b`")]
		[InlineData("ORACLE", "SELECT * FROM \"a]b\" WHERE ROWNUM <= 5", "SELECT * FROM \"a]b\"")]
		[InlineData("OLEDB", "SELECT TOP 5 * FROM [a]]b]", "SELECT * FROM [a]]b]")]
		public void BuildsProviderSqlAndDisplay(string type, string limited, string all)
		{
			UserControl control = GUIHelper.GetDBParamsCtrl((DBType)Enum.Parse(typeof(DBType), type));
			control.Controls["User ID"].Text = "u";
			control.Controls["Password"].Text = "secret";
			// Bracket quoting doubles the "]" while backtick and double-quote quoting keep it.
			Assert.Equal(limited, GUIHelper.Current.GetTableQueryWithRowLimit("a]b", 5));
			// A zero limit drops the row limit entirely.
			Assert.Equal(all, GUIHelper.Current.GetTableQueryWithRowLimit("a]b", 0));
			Assert.Contains("User ID=u", GUIHelper.GetConnectionParametersForDisplay());
			Assert.DoesNotContain("secret", GUIHelper.GetConnectionParametersForDisplay());
		}

		/// <summary>
		/// The subclass reaches the protected OnKeyPress, and a handled event means the key is
		/// refused.
		/// </summary>
		private class KeyProbe : NumericTextBox
		{
			public bool Refuses(char key)
			{
				KeyPressEventArgs e = new KeyPressEventArgs(key);
				OnKeyPress(e);
				return e.Handled;
			}
		}

		[Fact]
		public void RowLimitTakesDigitsOnly()
		{
			KeyProbe box = new KeyProbe();
			Assert.True(box.Refuses('a'));
			Assert.False(box.Refuses('7'));
			// Backspace passes so entered digits can still be erased.
			Assert.False(box.Refuses('\b'));
		}
	}
}
