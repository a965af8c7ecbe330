/*
 * Runs CREATE DATABASE ObdeRex over a SQL Server connection and closes the connection in
 * finally, even when opening or executing throws.
 */
using System.Data.SqlClient;

namespace Privivia.Data;

public class SqlClient : IDataClient
{
    public void CreateDatabase()
    {
        var connection = new SqlConnection("");
        var command = new SqlCommand("CREATE DATABASE ObdeRex", connection);

        try
        {
            connection.Open();
            command.ExecuteNonQuery();
        }
        finally
        {
            connection.Close();
        }
    }
}
