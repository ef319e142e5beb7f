using System.Data.Common;

namespace Solmevex
{
	interface IDBParams
	{
		/// <summary>An unopened connection built from the control's values.</summary>
		DbConnection GetConnection();

		/// <summary>The provider's SQL for the first rows of a table; rows below 1 means every row.</summary>
		string GetTableQueryWithRowLimit(string tableName, int rows);

		/// <summary>The connection values for a person to read, without the password.</summary>
		string GetConnectionStringForDisplay();

		DbDataAdapter GetDataAdapter(DbCommand command);
	}
}
