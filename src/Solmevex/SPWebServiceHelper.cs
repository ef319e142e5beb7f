using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Web;
using System.Web.Services;
using System.Windows.Forms;
using System.Net;

using Solmevex.OsmossisLists;
using Solmevex.OsmossisWebs;
using Solmevex.OsmossisViews;
using System.Data;

using Microsoft.SharePoint;

namespace Solmevex
{
    static class SPWebServiceHelper
    {
        internal static void PopulateTreeForWeb(TreeView SiteTreeCtrl, string url)
        {
            try
            {
                Webs webService = new Webs();
                if (SPHelper.m_currentUser)
                {
                    webService.Credentials = System.Net.CredentialCache.DefaultCredentials;
                }
                else
                {
                    webService.Credentials = new System.Net.NetworkCredential(SPHelper.m_user, SPHelper.m_password);
                }
                webService.Url = url + "/_vti_bin/Webs.asmx";
                // Each child element of the returned node stands for one web and carries the Title
                // and Url attributes read below.
                XmlNode childNodes = webService.GetAllSubWebCollection();

                TreeNode sTreeNode;

                foreach (XmlNode childNode in childNodes.ChildNodes)
                {
                    // Each web becomes a root node keyed and labelled by its title, with image
                    // index 2 and selected image index 3; a missing Title or Url attribute throws
                    // and drops into the catch below.
                    sTreeNode = SiteTreeCtrl.Nodes.Add(childNode.Attributes["Title"].Value, childNode.Attributes["Title"].Value, 2, 3);
                    // Tag must hold the web URL before PopulateListsInTree runs, because that
                    // method builds its Lists.asmx address from it.
                    sTreeNode.Tag = childNode.Attributes["Url"].Value;
                    sTreeNode.ToolTipText = childNode.Attributes["Url"].Value;
                    // A failure while listing one web's lists propagates to the catch here, so the
                    // message is shown and no later webs are added.
                    PopulateListsInTree(sTreeNode);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Adds one child node per list under tn, treating tn.Tag as the web URL; it has no catch
        /// of its own, so errors reach the caller.
        /// </summary>
        internal static void PopulateListsInTree(TreeNode tn)
        {
            Lists listService = new Lists();
            if (SPHelper.m_currentUser)
            {
                listService.Credentials = System.Net.CredentialCache.DefaultCredentials;
            }
            else
            {
                listService.Credentials = new System.Net.NetworkCredential(SPHelper.m_user, SPHelper.m_password);
            }
            listService.Url = tn.Tag.ToString() + "/_vti_bin/Lists.asmx";
            XmlNode childNodes = listService.GetListCollection();

            TreeNode sTreeNode;

            // Enumerating the XmlNode itself walks its child elements, one per list.
            foreach (XmlNode childNode in childNodes)
            {
                // List nodes use image index 4 for both the normal and selected state, and the
                // title serves as both key and text.
                sTreeNode = tn.Nodes.Add(childNode.Attributes["Title"].Value, childNode.Attributes["Title"].Value, 4, 4);
                sTreeNode.ToolTipText = childNode.Attributes["Title"].Value;
            }

        }

        /// <summary>
        /// Creates a generic list, adds a field per mapped column, then sets the field list of the
        /// view whose URL ends in AllItems.aspx. Shows the error and returns false if any step
        /// throws.
        /// </summary>
        internal static bool CreateList(string siteURL, string siteName, string listName, List<ColumnMapping> columnMappings)
        {
            try
            {
                Lists listService = new Lists();
                if (SPHelper.m_currentUser)
                {
                    listService.Credentials = System.Net.CredentialCache.DefaultCredentials;
                }
                else
                {
                    listService.Credentials = new System.Net.NetworkCredential(SPHelper.m_user, SPHelper.m_password);
                }
                listService.Url = siteURL + "/_vti_bin/Lists.asmx";
                // Both the title and the description of the new list are listName.
                listService.AddList(listName, listName, (int)SPListTemplateType.GenericList);

                XmlDocument xDoc = new XmlDocument();
                XmlNode xNewFields = xDoc.CreateNode(XmlNodeType.Element, "Fields", "");
                XmlNode xViewFields = xDoc.CreateNode(XmlNodeType.Element, "ViewFields", "");

                // Two fragments grow together: xViewFields gets a FieldRef for every mapping,
                // while xNewFields gets a field-definition Method only for non-Title columns.
                for (int i = 0; i < columnMappings.Count; i++)
                {
                    xViewFields.InnerXml = xViewFields.InnerXml +
                            @"<FieldRef Name=""" + System.Security.SecurityElement.Escape(columnMappings[i].m_SharePointColumn) + @""" />";

                    //Normal Strings
                    if (columnMappings[i].m_SharePointColumn.ToLower() != "title")
                    {
                        // Title is compared case-insensitively and skipped here but still
                        // referenced in the view; Method IDs follow the mapping index, so mappings
                        // [Title, Age] yield a single Method with ID 2.
                        xNewFields.InnerXml += string.Format("<Method ID='{0}'><Field DisplayName='{1}' Description='{1}' Type='{2}'></Field></Method>",
                            (i + 1),
                            System.Security.SecurityElement.Escape(columnMappings[i].m_SharePointColumn),
                            columnMappings[i].m_sharepointType);

                    }

                }

                // Only the new-fields argument is supplied; every other update argument is null.
                listService.UpdateList(listName, null, xNewFields, null, null, null);

                //Update the view, so we add the mapping fields

                //all Views
                Views viewService = new Views();
                if (SPHelper.m_currentUser)
                {
                    viewService.Credentials = System.Net.CredentialCache.DefaultCredentials;
                }
                else
                {
                    viewService.Credentials = new System.Net.NetworkCredential(SPHelper.m_user, SPHelper.m_password);
                }
                viewService.Url = siteURL + "/_vti_bin/Views.asmx";

                //Get all views
                XmlNode nodeViews = viewService.GetViewCollection(listName);
                // The first view whose URL ends with AllItems.aspx supplies the name; if none
                // matches, this empty string is what gets passed to UpdateView.
                string strViewName = string.Empty;

                //Foreach views
                //Look for the view whose url ends with AllItems.aspx
                foreach (XmlNode node in nodeViews.ChildNodes)
                {
                    if (node.Attributes["Url"].Value.EndsWith("AllItems.aspx"))
                    {
                        strViewName = node.Attributes["Name"].Value;
                        break;
                    }
                }

                // The ViewFields fragment built from all mappings is sent as the view's field
                // list.
                viewService.UpdateView(listName, strViewName, null, null, xViewFields, null, null, null);

                return true;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds up to limitRows rows of data as new items, with one UpdateListItems call per row
        /// and the DataTable column names used as field names. Failed rows are recorded in
        /// errorList. The method returns true once the loop ends, and false when a setup step such
        /// as GetList throws.
        /// </summary>
        internal static bool ImportDataIntoListSync(
            string siteURL,
            string siteName,
            string listName,
            System.Data.DataTable data, int limitRows, bool ignoreErrors,
            out List<string> errorList)
        {
            // Assigned first so the out parameter is set even when setup throws.
            errorList = new List<string>();
            try
            {
                Lists listService = new Lists();
                if (SPHelper.m_currentUser)
                {
                    listService.Credentials = System.Net.CredentialCache.DefaultCredentials;
                }
                else
                {
                    listService.Credentials = new System.Net.NetworkCredential(SPHelper.m_user, SPHelper.m_password);
                }

                listService.Url = siteURL + "/_vti_bin/Lists.asmx";

                // The returned List element supplies the list ID and is then reused below as the
                // batch container.
                XmlNode returnedNode = listService.GetList(listName);
                string listID = returnedNode.Attributes["ID"].Value;

                // Zero or negative means no limit: with 50 rows, limitRows 0 imports all 50, while
                // limitRows 5 imports rows 0 to 4.
                if (limitRows < 1)
                {
                    limitRows = int.MaxValue;
                }

                for (int i = 0; i < data.Rows.Count && i < limitRows; i++)
                {
                    //Add CAML data
                    StringBuilder strMethodBld = new StringBuilder(@"<Method ID='").Append(i + 1).Append(@"' Cmd='New'>");

                    for (int j = 0; j < data.Columns.Count; j++)
                    {
                        // Null and DBNull cells are left out of the Method, so that field gets no
                        // value from this row.
                        if (data.Rows[i][data.Columns[j].ColumnName] == null || data.Rows[i][data.Columns[j].ColumnName] == DBNull.Value)
                        {
                            continue;
                        }
                        // Column names are used as field names. The name and the value are
                        // XML-escaped.
                        strMethodBld.Append(@"<Field Name='").Append(System.Security.SecurityElement.Escape(data.Columns[j].ColumnName)).Append(@"'>").Append(System.Security.SecurityElement.Escape(data.Rows[i][data.Columns[j].ColumnName].ToString())).Append(@"</Field>");
                    }

                    strMethodBld.Append(@"</Method>");
                    // Replacing the inner XML on every row means each call carries exactly one
                    // Method, with ID i+1.
                    returnedNode.InnerXml = strMethodBld.ToString();
                    try
                    {
                        XmlNode result = listService.UpdateListItems(listID, returnedNode);
                        // A rejected row comes back as a non-zero ErrorCode in its Result, not as a fault.
                        XmlNode errorCode = result.SelectSingleNode(".//*[local-name()='ErrorCode']");
                        // Any code other than the all-zero one counts as failure; the next
                        // sibling's text becomes the message when present, otherwise the code
                        // itself.
                        if (errorCode != null && errorCode.InnerText != "0x00000000")
                        {
                            throw new Exception(errorCode.NextSibling != null ? errorCode.NextSibling.InnerText : errorCode.InnerText);
                        }
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show(exc.Message);
                        // The recorded index is zero-based, matching data.Rows.
                        errorList.Add("Error importing row[" + i.ToString() + "]");
                        if (!ignoreErrors)
                        {
                            // Without ignoreErrors, the first failed row ends the import, and the
                            // method still returns true with one entry in errorList.
                            i = int.MaxValue;
                            break;
                        }
                    }
                }

                return true;

            }
            catch (Exception exc)
            {
                // For example, when GetList throws, nothing has been added to errorList yet.
                MessageBox.Show(exc.Message);
                return false;
            }
        }
    }
}
