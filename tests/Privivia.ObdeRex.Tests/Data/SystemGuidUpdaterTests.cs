/*
 * Builds a database in the older release's layout on the test server, points the program at it,
 * and checks that a start upgrades it while keeping the links between one person, one test and one
 * jump result. The schema has only bare tables and columns with integer keys. The finally block
 * switches the program back to the run's own database and drops the older one.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using FirebirdSql.Data.FirebirdClient;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Services.Tools;
using Xunit;

namespace Privivia.ObdeRex.Tests.Data
{
    /// <summary>
    /// The start on a database of the older release, whose people and tests are keyed by integers
    /// (the tables and columns SystemGuidUpdater's SQL and the settings read name, no constraints),
    /// made for this test.
    /// </summary>
    public class SystemGuidUpdaterTests
    {
        /// <summary>
        /// Each of these tables gets only a PERSON integer column.
        /// </summary>
        private static readonly string[] PersonTables = { "SPORT", "QUESTIONNAIRE", "PERSONPROTOCOL", "INJURY", "EMGNORMALIZATION", "BIOMETRICS", "BIOFEEDBACK", "DSTPOSITION" };
        /// <summary>
        /// Each of these gets an id column named after the table plus a TEST column;
        /// JUMPTESTRESULT, for example, gets JUMPTESTRESULTID and TEST.
        /// </summary>
        private static readonly string[] ResultTables = { "ADVANCEDTESTRESULT", "DYNAMICSTRENGTHTESTRESULT", "GAITPHASESTESTRESULT", "ISOMETRICSTRENGTHTESTRESULT",
            "JOINTFLEXIBILITYTESTRESULT", "JUMPTESTRESULT", "MANUALTESTRESULT", "POSTURALSWAYTESTRESULT", "RUNNINGECONOMYTESTRESULT", "SPEEDTESTRESULT", "TAPPINGTESTRESULT", "POLINGTESTRESULT", "TESTDATA" };

        [Fact]
        public async Task StartUpgradesAnOlderReleaseDatabaseAndReadsItsPeopleTestsAndResults()
        {
            // Swapping the prefix names a sibling file in the same server folder, so
            // .../tests-abc.fdb becomes .../older-abc.fdb.
            var older = TestDatabase.ConnectionString.Replace("tests-", "older-");
            // Page size 16384, forced writes on and no overwrite, so creation fails if the file
            // already exists.
            FbConnection.CreateDatabase(older, 16384, true, false);
            using var connection = new FbConnection(older);
            connection.Open();
            foreach (var table in PersonTables)
                Execute(connection, $"CREATE TABLE {table} (PERSON INTEGER)");
            foreach (var table in ResultTables)
                Execute(connection, $"CREATE TABLE {table} ({table}ID INTEGER, TEST INTEGER)");
            Execute(connection, "CREATE TABLE PERSON (PERSONID INTEGER NOT NULL PRIMARY KEY)");
            Execute(connection, "CREATE TABLE \"Person_Group\" (\"Person\" INTEGER)");
            Execute(connection, "CREATE TABLE \"Test\" (TESTID INTEGER NOT NULL PRIMARY KEY, PERSON INTEGER, TYPE INTEGER)");
            Execute(connection, "CREATE TABLE \"Settings\" (SETTINGSID INTEGER NOT NULL PRIMARY KEY, ENABLETCP SMALLINT, AUTOSTARTTCPSERVER SMALLINT, TCPPORT INTEGER, TCPADDRESS VARCHAR(255), VERSION VARCHAR(255), COMPORT VARCHAR(255), ENABLEUSB SMALLINT, ENABLEDTR SMALLINT, READBUFFERSIZE INTEGER, SYSTEMOFMEASUREMENT INTEGER, LENGTHMEASUREMENT INTEGER, UNITOFMASS INTEGER, TIMEFORMAT INTEGER, TERMINOLOGY INTEGER, UPDATEDTOGUID SMALLINT, UPDATEDUNIVERSALID SMALLINT, OBSOLETETESTSISVISIBLE SMALLINT, DEBUGMODE SMALLINT, ADVANCEDMODE SMALLINT, UICULTURE INTEGER)");
            Execute(connection, "CREATE TABLE LANGUAGE (LANGUAGEID INTEGER NOT NULL PRIMARY KEY, NAME VARCHAR(255), DISPLAYNAME VARCHAR(255), NATIVENAME VARCHAR(255))");
            Execute(connection, "CREATE SEQUENCE HIBERNATE_SEQUENCE");
            // Only the id and the two update flags are set in the settings row, and every other
            // settings column stays null.
            Execute(connection, "INSERT INTO \"Settings\" (SETTINGSID, UPDATEDTOGUID, UPDATEDUNIVERSALID) VALUES (1, 0, 0)");
            Execute(connection, "INSERT INTO PERSON VALUES (7)");
            // Test 3 points at person 7, and result 5 below points at test 3: the integer links
            // the upgrade has to carry over.
            Execute(connection, "INSERT INTO \"Test\" VALUES (3, 7, 6)");
            Execute(connection, "INSERT INTO JUMPTESTRESULT VALUES (5, 3)");
            connection.Close();
            // The session factory is closed before Use rewrites the connection setting, so the
            // start below builds a new one for the older database.
            NHibernateHelper.CloseSessionFactory();
            TestDatabase.Use(older);
            try
            {
                await new AppBootstrapper().Start();

                var dataManager = IoC.Get<IAppDataManager>();
                var person = Assert.Single(dataManager.People);
                var test = Assert.Single(dataManager.Tests);
                Assert.Equal(person.PersonId, test.Person.PersonId);
                Assert.Single(dataManager.GetTestResults(test));
            }
            finally
            {
                NHibernateHelper.CloseSessionFactory();
                TestDatabase.Use(TestDatabase.ConnectionString);
                // Pooled connections keep the older file open, so they are cleared before the
                // drop.
                FbConnection.ClearAllPools();
                FbConnection.DropDatabase(older);
            }
        }

        private static void Execute(FbConnection connection, string sql) => new FbCommand(sql, connection).ExecuteNonQuery();
    }
}
