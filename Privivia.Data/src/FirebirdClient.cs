/*
 * Creates the measurement database as an embedded Firebird file at a fixed path, using a 4096-byte
 * page size.
 */
using FirebirdSql.Data.FirebirdClient;

namespace Privivia.Data;

public class FirebirdClient : IDataClient
{
    public void CreateDatabase()
    {
        const string rootDb = "C:/Users/jdoe/Documents/Privivia/Software/VS/Resources/Data/ObdeRex.fdb";
        var connstr = $"Database={rootDb};ServerType=1";
        FbConnection.CreateDatabase(connstr, 4096, true, false);
    }
}
