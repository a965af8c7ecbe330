using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using FirebirdSql.Data.FirebirdClient;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Services.Tools;
using Xunit;

namespace Privivia.ObdeRex.Tests.Data
{
    /// <summary>
    /// SystemGuidUpdater on a database of the older release, whose people and tests are keyed by
    /// integers (the tables and columns its SQL names, no constraints), made for this test.
    /// </summary>
    public class SystemGuidUpdaterTests
    {
        private static readonly string[] PersonTables = { "SPORT", "QUESTIONNAIRE", "PERSONPROTOCOL", "INJURY", "EMGNORMALIZATION", "BIOMETRICS", "BIOFEEDBACK", "DSTPOSITION" };
        private static readonly string[] ResultTables = { "ADVANCEDTESTRESULT", "DYNAMICSTRENGTHTESTRESULT", "GAITPHASESTESTRESULT", "ISOMETRICSTRENGTHTESTRESULT",
            "JOINTFLEXIBILITYTESTRESULT", "JUMPTESTRESULT", "MANUALTESTRESULT", "POSTURALSWAYTESTRESULT", "RUNNINGECONOMYTESTRESULT", "SPEEDTESTRESULT", "TAPPINGTESTRESULT", "POLINGTESTRESULT", "TESTDATA" };

        [Fact]
        public async Task StartUpdatePutsPeopleTestsAndResultsOnGuidsKeepingTheirLinks()
        {
            await new AppBootstrapper().Start();
            var older = TestDatabase.ConnectionString.Replace("tests-", "older-");
            FbConnection.CreateDatabase(older, 16384, true, false);
            using var connection = new FbConnection(older);
            connection.Open();
            foreach (var table in PersonTables)
                Execute(connection, $"CREATE TABLE {table} (PERSON INTEGER)");
            foreach (var table in ResultTables)
                Execute(connection, $"CREATE TABLE {table} ({table}ID INTEGER, TEST INTEGER)");
            Execute(connection, "CREATE TABLE PERSON (PERSONID INTEGER NOT NULL PRIMARY KEY)");
            Execute(connection, "CREATE TABLE \"Person_Group\" (\"Person\" INTEGER)");
            Execute(connection, "CREATE TABLE \"Test\" (TESTID INTEGER NOT NULL PRIMARY KEY, PERSON INTEGER)");
            Execute(connection, "CREATE TABLE \"Settings\" (SETTINGSID INTEGER NOT NULL PRIMARY KEY, ENABLETCP SMALLINT, AUTOSTARTTCPSERVER SMALLINT, TCPPORT INTEGER, TCPADDRESS VARCHAR(255), VERSION VARCHAR(255), COMPORT VARCHAR(255), ENABLEUSB SMALLINT, ENABLEDTR SMALLINT, READBUFFERSIZE INTEGER, SYSTEMOFMEASUREMENT INTEGER, LENGTHMEASUREMENT INTEGER, UNITOFMASS INTEGER, TIMEFORMAT INTEGER, TERMINOLOGY INTEGER, UPDATEDTOGUID SMALLINT, UPDATEDUNIVERSALID SMALLINT, OBSOLETETESTSISVISIBLE SMALLINT, DEBUGMODE SMALLINT, ADVANCEDMODE SMALLINT, UICULTURE INTEGER)");
            Execute(connection, "INSERT INTO \"Settings\" (SETTINGSID, UPDATEDTOGUID) VALUES (1, 0)");
            Execute(connection, "INSERT INTO PERSON VALUES (7)");
            Execute(connection, "INSERT INTO BIOMETRICS VALUES (7)");
            Execute(connection, "INSERT INTO \"Test\" VALUES (3, 7)");
            Execute(connection, "INSERT INTO JUMPTESTRESULT VALUES (5, 3)");
            var settings = IoC.Get<ISystemSettings>();
            settings.UpdatedToGuid = false;

            NHibernateHelper.CloseSessionFactory();
            NHibernateHelper.SchemaNeedsUpdate = false;
            TestDatabase.Use(older);
            try
            {
                SystemGuidUpdater.StartUpdate();
            }
            finally
            {
                NHibernateHelper.CloseSessionFactory();
                TestDatabase.Use(TestDatabase.ConnectionString);
            }

            var person = Scalar(connection, "SELECT PERSONID FROM PERSON");
            Assert.IsType<Guid>(person);
            Assert.Equal(person, Scalar(connection, "SELECT PERSON FROM BIOMETRICS"));
            Assert.Equal(person, Scalar(connection, "SELECT PERSON FROM \"Test\""));
            Assert.Equal(Scalar(connection, "SELECT TESTID FROM \"Test\""), Scalar(connection, "SELECT TEST FROM JUMPTESTRESULT"));
            Assert.IsType<Guid>(Scalar(connection, "SELECT JUMPTESTRESULTID FROM JUMPTESTRESULT"));
            Assert.Equal(1, Convert.ToInt32(Scalar(connection, "SELECT UPDATEDTOGUID FROM \"Settings\"")));
            connection.Close();
            FbConnection.ClearAllPools();
            FbConnection.DropDatabase(older);
        }

        private static void Execute(FbConnection connection, string sql) => new FbCommand(sql, connection).ExecuteNonQuery();

        private static object Scalar(FbConnection connection, string sql) => new FbCommand(sql, connection).ExecuteScalar();
    }
}
