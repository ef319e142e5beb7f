/*
 * Static helper that links the Windows Forms screens to a chosen database provider and to the list
 * import back ends. GetDBParamsCtrl picks, caches and makes current one parameter control per
 * DBType. The schema, column and data methods all work through that current instance, so it must
 * be selected first. Most data-access failures are shown in a message box and reported as null or
 * false instead of being thrown. List creation and import go to one of two back ends, chosen by
 * SPHelper.m_UseObjectModel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Data.Common;

namespace Solmevex
{
    class GUIHelper
    {
        /// <summary>
        /// Maps each DBType to the control type created for it; the static constructor fills it
        /// with four entries.
        /// </summary>
        private static Dictionary<DBType, Type> m_dbParamsControls = new Dictionary<DBType,Type>();
        /// <summary>
        /// Instance last selected by GetDBParamsCtrl, shared by the other methods; null until the
        /// first selection.
        /// </summary>
        private static IDBParams m_currentDBParams = null;
        /// <summary>
        /// Cache of created instances, one per DBType, so selecting a type again returns the same
        /// instance rather than a new one.
        /// </summary>
        private static Dictionary<DBType, IDBParams> m_dbParams = new Dictionary<DBType,IDBParams>();

        static GUIHelper()
        {
            m_dbParamsControls[DBType.SQLSERVER] = typeof(SQLServerParams);
            m_dbParamsControls[DBType.MYSQL] = typeof(MySQLParams);
            m_dbParamsControls[DBType.ORACLE] = typeof(OracleParams);
            m_dbParamsControls[DBType.OLEDB] = typeof(OleDBParams);
        }

        /// <summary>
        /// Creates the control by reflection only on the first request for a type, then makes it
        /// current. A DBType with no entry in m_dbParamsControls throws KeyNotFoundException. The
        /// result is null if the instance is not a UserControl.
        /// </summary>
        internal static UserControl GetDBParamsCtrl(DBType type)
        {
            if (!m_dbParams.ContainsKey(type))
            {
                m_dbParams[type] = Activator.CreateInstance(m_dbParamsControls[type]) as IDBParams;
            }

            m_currentDBParams = m_dbParams[type];

            return m_currentDBParams as UserControl;
        }

        /// <summary>
        /// Reads the "Tables" schema collection; the using block closes the connection before the
        /// table is returned. Returns null when no provider is selected or on any error.
        /// </summary>
        internal static DataTable GetSchema()
        {
            if (m_currentDBParams == null)
            {
                return null;
            }

            DataTable dataTable = null;

            try
            {
                using (DbConnection connection = m_currentDBParams.GetConnection())
                {
                    connection.Open();
                    dataTable = connection.GetSchema("Tables");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
            
            return dataTable;
        }

        /// <summary>
        /// Asks the provider for its own one-row query on the table, because only the column
        /// metadata is needed here, not the data.
        /// </summary>
        internal static DataTable GetTableColumns(String tableName)
        {
            if (m_currentDBParams == null)
            {
                return null;
            }

            return GetSQLColumns(m_currentDBParams.GetTableQueryWithRowLimit(tableName, 1), false);
        }

        internal static DataTable GetSQLColumns(String sql, bool storedProc)
        {
            if (m_currentDBParams == null)
            {
                return null;
            }

            DataTable dataTable = null;

            try
            {
                using (DbConnection connection = m_currentDBParams.GetConnection())
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    // Without this the name in sql would be run as plain command text.
                    if (storedProc) command.CommandType = CommandType.StoredProcedure;
                    connection.Open();
                    DbDataReader dataReader = command.ExecuteReader();
                    // GetSchemaTable gives one row per result column describing that column, not
                    // the data rows; these rows are then passed to SPHelper.MapDataColumns.
                    dataTable = dataReader.GetSchemaTable();
                    dataReader.Close();
                }

                SPHelper.MapDataColumns(dataTable);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

                return null;
            }

            return dataTable;
        }

        internal static string GetConnectionParametersForDisplay()
        {
            return m_currentDBParams.GetConnectionStringForDisplay();
        }

        /// <summary>
        /// The meaning of source depends on sourceType: a table name, SQL text or a procedure name.
        /// limitRows is used only for TABLE. The provider's adapter fills a DataSet, and its first
        /// table is returned; otherwise the result is null, including after an error.
        /// </summary>
        internal static DataTable GetDataForImportSync(ImportType sourceType, String source, int limitRows)
        {
            try
            {
                DbConnection connection = m_currentDBParams.GetConnection();
                DbCommand command = connection.CreateCommand();
                command.CommandType = CommandType.Text;

                if (sourceType == ImportType.TABLE)
                {
                    command.CommandText = m_currentDBParams.GetTableQueryWithRowLimit(source, limitRows);
                }
                if (sourceType == ImportType.QUERY)
                {
                    command.CommandText = source;
                }
                if (sourceType == ImportType.STOREDPROCEDURE)
                {
                    command.CommandText = source;
                    command.CommandType = CommandType.StoredProcedure;
                }

                DataSet dataSet = new DataSet();
                DataAdapter dataAdapter = m_currentDBParams.GetDataAdapter(command);

                dataAdapter.Fill(dataSet);
                dataAdapter.Dispose();
                command.Dispose();
                connection.Dispose();

                // The returned table still belongs to dataSet, which is disposed only when no
                // table came back.
                if (dataSet.Tables.Count > 0)
                {
                    return dataSet.Tables[0];
                }

                dataSet.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return null;
        }

        internal static bool CreateSPList(String siteURL, String siteName, String listName, List<ColumnMapping> columnMappings)
        {
            if (SPHelper.m_UseObjectModel)
            {
                return SPObjectHelper.CreateList(siteURL, siteName, listName, columnMappings);
            }
            else
            {
                return SPWebServiceHelper.CreateList(siteURL, siteName, listName, columnMappings);
            }
        }

        /// <summary>
        /// Renames each column whose name matches a mapping's m_DatabaseColumn, ignoring case, to
        /// that mapping's m_SharePointColumn, using the first match, and drops unmatched columns.
        /// Example: columns Id and Name, with a single mapping from "name" to "Title", leave one
        /// column, Title.
        /// </summary>
        internal static bool MapColumnNamesForDataTable(DataTable data, List<ColumnMapping> columnMappings)
        {
            if (data == null)
            {
                return false;
            }

            try
            {
                for (int colIndex = 0; colIndex < data.Columns.Count; colIndex++)
                {
                    string colName = data.Columns[colIndex].ColumnName.ToLower();

                    bool colMatched = false;

                    //look up a matching column mapping
                    foreach (ColumnMapping columnMapping in columnMappings)
                    {
                        if (columnMapping.m_DatabaseColumn.ToLower() == colName)
                        {
                            data.Columns[colIndex].ColumnName = columnMapping.m_SharePointColumn;
                            colMatched = true;
                            break;
                        }
                    }

                    //remove it if not matched
                    if (!colMatched)
                    {
                        // The post-decrement steps back after the removal, so the loop's increment
                        // revisits the same index, which now holds the next column.
                        data.Columns.Remove(data.Columns[colIndex--]);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// errorList is filled by whichever back end the flag selects.
        /// </summary>
        internal static bool ImportDataIntoListSync(String siteURL, String siteName, String listName, DataTable data, int limitRows, bool ignoreErrors, out List<string> errorList)
        {
            if (SPHelper.m_UseObjectModel)
            {
                return SPObjectHelper.ImportDataIntoListSync(siteURL, siteName, listName, data, limitRows, ignoreErrors, out errorList);
            }
            else
            {
                return SPWebServiceHelper.ImportDataIntoListSync(siteURL, siteName, listName, data, limitRows, ignoreErrors, out errorList);
            }
        }

        /// <summary>
        /// Returns the instance made current by GetDBParamsCtrl, or null before any selection.
        /// </summary>
        internal static IDBParams Current
        {
            get
            {
                return m_currentDBParams;
            }
        }
    }
}
