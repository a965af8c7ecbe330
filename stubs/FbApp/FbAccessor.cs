// Stand-in for FbApp.exe's FbAccessor: opens the database of a connection string and gives the rows of a table as INSERT statements.
using System.Globalization;
using FirebirdSql.Data.FirebirdClient;

namespace FbApp;

public class FbAccessor : IDisposable
{
    public enum ExportType
    {
        FileNameSql,
        MemoryMappedFile
    }

    public enum ExitCode
    {
        Success,
        FbClientNotFound,
        ConstructorIvalidArgs,
        DatabaseOpenFailed,
        PipeOpenFailed,
        TableListFailed,
        PrimaryKeyFailed,
        GuidsConvertFailed,
        ExportTableDataFailed,
        InsertStatementFailed,
        GetValueFailed,
        SelectSqlFailed,
        ColumnListFailed,
        RowCountFailed,
        ExportFailed
    }

    private readonly FbConnection _connection;

    public FbAccessor(string connectionString)
    {
        _connection = new FbConnection(connectionString);
        _connection.Open();
    }

    /// <summary>
    /// One line per row, e.g. INSERT INTO "PERSON" ("ID", "NAME") VALUES (1, 'O''Neil');. Binary
    /// values and Guids are written as ~x'HEX'~, which DataHelper binds as binary parameters.
    /// </summary>
    public IEnumerable<string> InsertStatements(string tableName)
    {
        using var command = new FbCommand($"SELECT * FROM \"{tableName}\"", _connection);
        using var reader = command.ExecuteReader();
        var columns = string.Join(", ", Enumerable.Range(0, reader.FieldCount).Select(i => $"\"{reader.GetName(i)}\""));

        while (reader.Read())
        {
            var values = Enumerable.Range(0, reader.FieldCount).Select(i => Literal(reader.GetValue(i)));
            yield return $"INSERT INTO \"{tableName}\" ({columns}) VALUES ({string.Join(", ", values)});";
        }
    }

    private static string Literal(object value) => value switch
    {
        DBNull => "NULL",
        string text => $"'{text.Replace("'", "''")}'",
        DateTime date => $"'{date.ToString("yyyy-MM-dd HH:mm:ss.ffff", CultureInfo.InvariantCulture)}'",
        TimeSpan time => $"'{time.ToString(@"hh\:mm\:ss\.ffff", CultureInfo.InvariantCulture)}'",
        bool flag => flag ? "TRUE" : "FALSE",
        byte[] bytes => $"~x'{Convert.ToHexString(bytes)}'~",
        Guid guid => $"~x'{Convert.ToHexString(guid.ToByteArray())}'~",
        IFormattable number => number.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString()
    };

    public void Dispose()
    {
        _connection.Dispose();
    }
}
