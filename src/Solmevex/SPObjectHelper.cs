/*
 * Creates a list and imports rows by opening the site and web directly through SPSite and OpenWeb.
 * Both methods show the message of any exception and return false, while a row that fails during
 * import is caught on its own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using Microsoft.SharePoint;

namespace Solmevex
{
	/// <summary>
	/// Works through SharePoint's server object model, so it runs on the SharePoint server itself.
	/// </summary>
	static class SPObjectHelper
	{
		internal static bool CreateList(string siteURL, string siteName, string listName, List<ColumnMapping> columnMappings)
		{
			try
			{
				using (SPSite site = new SPSite(siteURL))
				using (SPWeb web = site.OpenWeb())
				{
					SPList list = web.Lists[web.Lists.Add(listName, listName, SPListTemplateType.GenericList)];
					SPView view = list.DefaultView;
					foreach (ColumnMapping columnMapping in columnMappings)
					{
						// A generic list already has a Title field, so a mapping to Title in any
						// case is only added to the view.
						if (columnMapping.m_SharePointColumn.ToLower() != "title")
						{
							list.Fields.Add(columnMapping.m_SharePointColumn, columnMapping.m_sharepointType, false);
						}
						view.ViewFields.Add(columnMapping.m_SharePointColumn);
					}
					view.Update();
				}
				return true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				return false;
			}
		}

		/// <summary>
		/// Returns false only if the site or the list can't be opened. Failed rows are listed in errorList.
		/// </summary>
		internal static bool ImportDataIntoListSync(string siteURL, string siteName, string listName, DataTable data, int limitRows, bool ignoreErrors, out List<string> errorList)
		{
			errorList = new List<string>();
			try
			{
				using (SPSite site = new SPSite(siteURL))
				using (SPWeb web = site.OpenWeb())
				{
					SPListItemCollection items = web.Lists[listName].Items;
					// A limit below 1 becomes int.MaxValue, so every row is imported.
					if (limitRows < 1)
					{
						limitRows = int.MaxValue;
					}

					for (int i = 0; i < data.Rows.Count && i < limitRows; i++)
					{
						try
						{
							SPListItem item = items.Add();
							foreach (DataColumn column in data.Columns)
							{
								// DBNull values are skipped, leaving that field unset on the new
								// item.
								if (data.Rows[i][column] != DBNull.Value)
								{
									item[column.ColumnName] = data.Rows[i][column];
								}
							}
							item.Update();
						}
						catch (Exception exc)
						{
							MessageBox.Show(exc.Message);
							errorList.Add("Error importing row[" + i.ToString() + "]");
							// Without ignoreErrors the loop stops after the first failed row,
							// whose zero-based index was recorded; earlier rows stay in the list.
							if (!ignoreErrors)
							{
								break;
							}
						}
					}
				}
				return true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				return false;
			}
		}
	}
}
