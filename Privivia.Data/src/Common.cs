/*
 * Reads single settings out of connection strings for each engine. The public methods switch on
 * DataEngineType and pass the string to a private parser. Each parser splits the string on ';',
 * picks the one segment that starts with a key, and returns the trimmed text after the '='.
 * Engines without a parser get an empty string, while a parser whose key is absent returns null.
 */
using System.Linq;

namespace Privivia.Data;

public static class Common
{
    public static string SourceFromConnectionString(string connectionString, DataEngineType dbType)
    {
        switch (dbType)
        {
            case DataEngineType.Firebird:
                return SourceFromFirebird(connectionString);
            case DataEngineType.SqlServer:
            case DataEngineType.SqlServerExpress:
                return SourceFromMsSql(connectionString);
            default:
                return "";
        }
    }

    public static string ServerFromConnectionString(string connectionString, DataEngineType dbType)
    {
        switch (dbType)
        {
            case DataEngineType.Firebird:
                return ServerFromFirebird(connectionString);
            case DataEngineType.SqlServer:
            case DataEngineType.SqlServerExpress:
                return ServerFromMsSql(connectionString);
            default:
                return "";
        }
    }

    /// <summary>
    /// Server type, address and port are parsed for Firebird only; the SQL Server engines fall
    /// through to the default and get an empty string.
    /// </summary>
    public static string ServerTypeFromConnectionString(string connectionString, DataEngineType dbType)
    {
        switch (dbType)
        {
            case DataEngineType.Firebird:
                return ServerTypeFromFirebird(connectionString);
            case DataEngineType.SqlServer:
            case DataEngineType.SqlServerExpress:
            default:
                return "";
        }
    }

    public static string ServerAddressFromConnectionString(string connectionString, DataEngineType dbType)
    {
        switch (dbType)
        {
            case DataEngineType.Firebird:
                return ServerAddressFromFirebird(connectionString);
            case DataEngineType.SqlServer:
            case DataEngineType.SqlServerExpress:
            default:
                return "";
        }
    }

    public static string ServerPortFromConnectionString(string connectionString, DataEngineType dbType)
    {
        switch (dbType)
        {
            case DataEngineType.Firebird:
                return ServerPortFromFirebird(connectionString);
            case DataEngineType.SqlServer:
            case DataEngineType.SqlServerExpress:
            default:
                return "";
        }
    }

    static string SourceFromFirebird(string connectionString)
    {
        // StartsWith runs on untrimmed segments, so " Database=x" with a leading space is not
        // found, and two segments starting with "Database" make SingleOrDefault throw.
        var source = connectionString.Split(';')
            .SingleOrDefault(t => t.StartsWith("Database"));

        // Only the text between the first and second '=' is kept, e.g. "Database=C:/a.fdb" gives
        // "C:/a.fdb"; a bare "Database" with no '=' makes the index throw.
        return !string.IsNullOrEmpty(source) ? source.Split('=')[1].Trim() : source;
    }

    static string SourceFromMsSql(string connectionString)
    {
        var source = connectionString.Split(';')
            .SingleOrDefault(t => t.StartsWith("Initial Catalog"));

        return !string.IsNullOrEmpty(source) ? source.Split('=')[1].Trim() : source;
    }

    static string ServerFromFirebird(string connectionString)
    {
        var serverType = connectionString.Split(';')
            .SingleOrDefault(t => t.StartsWith("ServerType"));

        if (string.IsNullOrEmpty(serverType))
            return string.Empty;

        // There are three outcomes: no ServerType gives an empty string, "ServerType=1" gives
        // "Embedded", and any other value such as "0" gives null.
        return serverType.Split('=')[1].Trim() == "1" ? "Embedded" : null;
    }

    static string ServerFromMsSql(string connectionString)
    {
        var source = connectionString.Split(';')
            .SingleOrDefault(t => t.StartsWith("Data Source"));

        return !string.IsNullOrEmpty(source) ? source.Split('=')[1].Trim() : source;
    }

    static string ServerTypeFromFirebird(string connectionString)
    {
        var serverType = connectionString.Split(';')
            .SingleOrDefault(t => t.StartsWith("ServerType"));

        return !string.IsNullOrEmpty(serverType) ? serverType.Split('=')[1].Trim() : serverType;
    }

    static string ServerAddressFromFirebird(string connectionString)
    {
        var dataSource = connectionString.Split(';')
            .SingleOrDefault(t => t.StartsWith("DataSource"));

        return !string.IsNullOrEmpty(dataSource) ? dataSource.Split('=')[1].Trim() : dataSource;
    }

    static string ServerPortFromFirebird(string connectionString)
    {
        var port = connectionString.Split(';')
            .SingleOrDefault(t => t.StartsWith("Port"));

        return !string.IsNullOrEmpty(port) ? port.Split('=')[1].Trim() : port;
    }
}
