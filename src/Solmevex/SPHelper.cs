/*
 * Adds an SPTYPE column to a schema-style DataTable and fills it with the SharePoint field type
 * chosen from each row's DATATYPE and COLUMNSIZE.
 */
using System;
using System.Data;

using Microsoft.SharePoint;

namespace Solmevex
{
	internal static class SPHelper
	{
		public static bool m_UseObjectModel = true;
		public static bool m_currentUser = true;
		public static string m_user = string.Empty;
		public static string m_password = string.Empty;

		public static DataTable MapDataColumns(DataTable dt)
		{
			// A null or empty table comes back unchanged, so a null input returns null.
			if(dt == null || dt.Rows.Count == 0)
				return dt;
			
			if(dt.Columns["DATATYPE"] == null)
				return dt;
			
			// The column is added only when absent, so running this again overwrites the earlier
			// SPTYPE values.
			if(dt.Columns["SPTYPE"] == null)
				dt.Columns.Add("SPTYPE", typeof(SPFieldType));

			Type datatype;
			SPFieldType fieldtype;
			foreach(DataRow drow in dt.Rows)
			{
				datatype = (Type)drow["DATATYPE"];
				fieldtype = SPFieldType.Text;
				// Each row must hold an int COLUMNSIZE and a Type DATATYPE. A size over 255 picks
				// Note, but the type checks below override it: a string of size 1000 stays Note,
				// while an int of size 300 becomes Number.
				if((int)drow["COLUMNSIZE"] > 255)
				{
					fieldtype = SPFieldType.Note;
				}
				if(datatype == typeof(byte))
					fieldtype = SPFieldType.Number;
				else if(datatype == typeof(int))
					fieldtype = SPFieldType.Number;
				else if(datatype == typeof(short))
					fieldtype = SPFieldType.Number;
				else if(datatype == typeof(long))
					fieldtype = SPFieldType.Number;
				else if(datatype == typeof(float))
					fieldtype = SPFieldType.Number;
				else if(datatype == typeof(double))
					fieldtype = SPFieldType.Number;
				else if(datatype == typeof(decimal))
					fieldtype = SPFieldType.Number;
				else if(datatype == typeof(DateTime))
					fieldtype = SPFieldType.DateTime;
				else if(datatype == typeof(bool))
					fieldtype = SPFieldType.Boolean;
				else if(datatype == typeof(Guid))
					fieldtype = SPFieldType.Guid;
				else if(datatype.IsArray)
					fieldtype = SPFieldType.Invalid;
				 
				drow["SPTYPE"] = fieldtype;
			}
			// The same table instance is returned after being changed in place.
			return dt;

		}

	}
}
