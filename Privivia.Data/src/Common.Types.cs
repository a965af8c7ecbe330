/*
 * Enums select the storage engine and the file database's server mode, and an interface declares
 * database creation.
 */
namespace Privivia.Data;


public enum DataEngineType
{
    Firebird,
    MSSQL2005,
    MSSQL2008,
    SqlServer,
    SqlServerExpress
}

public enum FirebirdServerType
{
    Classic,
    Embedded
}

public interface IDataClient
{
    void CreateDatabase();
}
