/*
 * Database providers to choose from, and the kinds of import source.
 */
namespace Solmevex
{
	enum DBType { SQLSERVER, MYSQL, ORACLE, OLEDB }

	enum ImportType { TABLE, QUERY, STOREDPROCEDURE }
}
