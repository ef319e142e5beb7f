using Microsoft.SharePoint;

namespace Solmevex
{
	/// <summary>
	/// One database column and the list column it is imported into.
	/// </summary>
	class ColumnMapping
	{
		public string m_DatabaseColumn;
		public string m_SharePointColumn;
		public SPFieldType m_sharepointType;
	}
}
