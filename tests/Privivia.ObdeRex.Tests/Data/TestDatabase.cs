using System;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using FirebirdSql.Data.FirebirdClient;

namespace Privivia.ObdeRex.Tests.Data
{
    /// <summary>
    /// Every test run gets its own fresh database on the Firebird server (.ci/firebird), named by
    /// the settings the program reads: the app setting activeRecordConfigSource points at an
    /// ActiveRecord XML file holding its connection string. The database is dropped at exit.
    /// </summary>
    internal static class TestDatabase
    {
        public static readonly string ConnectionString =
            $"DataSource=127.0.0.1;Port=3050;Database=/var/lib/firebird/3.0/data/tests-{Guid.NewGuid():N}.fdb;User=SYSDBA;Password=masterkey;Charset=UTF8";

        [ModuleInitializer]
        internal static void Create()
        {
            FbConnection.CreateDatabase(ConnectionString, 16384, true, false);
            AppDomain.CurrentDomain.ProcessExit += (_, _) =>
            {
                FbConnection.ClearAllPools();
                FbConnection.DropDatabase(ConnectionString);
            };

            var xml = Path.Combine(AppContext.BaseDirectory, "ActiveRecord.tests.xml");
            File.WriteAllText(xml, $"<activerecord><config><add key=\"connection.connection_string\" value=\"{ConnectionString}\" /></config></activerecord>");
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("activeRecordConfigSource");
            config.AppSettings.Settings.Add("activeRecordConfigSource", xml);
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
