using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FirebirdSql.Data.FirebirdClient;

namespace Privivia.ObdeRex.Tests.Data
{
    /// <summary>
    /// Every test run gets its own fresh database on the Firebird server (.ci/firebird), named by
    /// the settings the program reads: the app setting activeRecordConfigSource points at an
    /// ActiveRecord XML file holding its connection string. The test runner ends the
    /// process before a drop could run, so the file stays in the server's data folder.
    /// </summary>
    internal static class TestDatabase
    {
        public static readonly string ConnectionString =
            $"DataSource=127.0.0.1;Port=3050;Database=/var/lib/firebird/3.0/data/tests-{Guid.NewGuid():N}.fdb;User=SYSDBA;Password=masterkey;Charset=UTF8";

        private static readonly string Xml = Path.Combine(AppContext.BaseDirectory, "ActiveRecord.tests.xml");

        /// <summary> Points the program at the database the connection string names. </summary>
        public static void Use(string connectionString) =>
            File.WriteAllText(Xml, $"<activerecord><config><add key=\"connection.connection_string\" value=\"{connectionString}\" /></config></activerecord>");

        /// <summary>
        /// Points the settings row at a unit link's address and port, as the user sets them before
        /// a start; a fresh database gets its row (and tables) from a first start of the program.
        /// </summary>
        public static async Task PointSettingsAt(IPAddress address, int port)
        {
            if (!SettingsExist())
            {
                var first = new AppBootstrapper();
                await first.Start();
                first.Stop();
            }

            using var connection = new FbConnection(ConnectionString);
            connection.Open();
            using var command = new FbCommand("UPDATE \"Settings\" SET TCPADDRESS = @address, TCPPORT = @port", connection);
            command.Parameters.Add("@address", address.ToString());
            command.Parameters.Add("@port", port);
            command.ExecuteNonQuery();
        }

        private static bool SettingsExist()
        {
            using var connection = new FbConnection(ConnectionString);
            connection.Open();
            using var command = new FbCommand("SELECT COUNT(*) FROM RDB$RELATIONS WHERE TRIM(RDB$RELATION_NAME) = 'Settings'", connection);
            return Convert.ToInt64(command.ExecuteScalar()) > 0;
        }

        [ModuleInitializer]
        internal static void Create()
        {
            FbConnection.CreateDatabase(ConnectionString, 16384, true, false);
            Use(ConnectionString);
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("activeRecordConfigSource");
            config.AppSettings.Settings.Add("activeRecordConfigSource", Xml);
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
