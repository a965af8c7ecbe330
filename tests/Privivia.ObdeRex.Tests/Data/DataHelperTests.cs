using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.Core.Logging;
using FbApp;
using FirebirdSql.Data.FirebirdClient;
using Privivia.Data;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Services.Tools;
using Xunit;

namespace Privivia.ObdeRex.Tests.Data
{
    /// <summary>
    /// DataHelper with Debian's gbak, isql-fb and libfbclient standing where it looks for the
    /// Windows tools (firebird2|5 next to the program) and the FbApp stand-in beside it.
    /// </summary>
    public class DataHelperTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("DataHelper").FullName;
        private readonly Func<Type, string, object> _getInstance = IoC.GetInstance;

        public DataHelperTests()
        {
            // DataHelper asks IoC for nothing but its logger.
            IoC.GetInstance = (service, key) => NullLogger.Instance;
        }

        public void Dispose()
        {
            IoC.GetInstance = _getInstance;
            FbConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task CreateDefaultDatabaseMakesADatabaseTheProgramOpens()
        {
            var expected = Path.Combine(Constants.CommonApplicationDataFolder, Constants.DefaultDatabaseFile);
            var folder = Path.GetDirectoryName(expected);
            var existed = File.Exists(expected);
            // The installer makes the data folder on Windows.
            Directory.CreateDirectory(folder);

            var database = DataHelper.CreateDefaultDatabase();

            try
            {
                Assert.Equal(expected, database);
                // The program opens the file through the Firebird server, which runs as its own user (rw-rw-rw-).
                ReleaseFiles();
                File.SetUnixFileMode(database, (UnixFileMode)0b110_110_110);
                NHibernateHelper.CloseSessionFactory();
                TestDatabase.Use($"DataSource=127.0.0.1;Port=3050;Database={database};User=SYSDBA;Password=masterkey;Charset=UTF8");
                await new AppBootstrapper().Start();
                var person = new Person(0) { FirstName = "Ada", LastName = "Berg" };
                person.Save();

                Assert.Equal(3620, IoC.Get<ICommunicationSettings>().TcpPort);
                Assert.Equal("Berg", NHibernateHelper.FindAll<Person>().Single(p => p.PersonId == person.PersonId).LastName);
            }
            finally
            {
                NHibernateHelper.CloseSessionFactory();
                TestDatabase.Use(TestDatabase.ConnectionString);
                FbConnection.ClearAllPools();
                if (!existed)
                {
                    File.Delete(database);
                }
            }
        }

        [Fact]
        public void BackupThenRestoreKeepsAPerson()
        {
            var database = DataHelper.CreateDatabase(Path.Combine(_folder, "Lab.fdb5"));
            Scalar(database, "INSERT INTO PERSON (PERSONID, FIRSTNAME) VALUES (7, 'Ada') RETURNING PERSONID");
            ReleaseFiles();

            var backup = DataHelper.DbBackup(database);
            // The backup has let go of the database file.
            using (File.Open(database, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
            var restored = DataHelper.DbRestore(backup);

            Assert.Equal(Path.ChangeExtension(backup, ".fdb5"), restored);
            Assert.Equal("Ada", Scalar(restored, "SELECT FIRSTNAME FROM PERSON WHERE PERSONID = 7"));
        }

        [Fact]
        public void NamesStepPastExistingFiles()
        {
            var lab = Path.Combine(_folder, "Lab.fdb");
            File.WriteAllText(Path.Combine(_folder, "Lab.fdb5"), "");
            File.WriteAllText(Path.Combine(_folder, "Lab(1).fdb5"), "");

            Assert.Equal(Path.Combine(_folder, "Lab(2).fdb5"), DataHelper.UpdateFileNameIfExists(lab));
            Assert.Equal(Path.Combine(_folder, "Lab(2).fdb5"), DataHelper.CreateRestoreName(lab));
            Assert.Equal("", DataHelper.CreateRestoreName(""));
            Assert.Matches(@"^MlBackup_Lab_\d{8}-\d{6}\.fbk$", Path.GetFileName(DataHelper.CreateBackupName(lab)));
            Assert.Equal(_folder, Path.GetDirectoryName(DataHelper.CreateBackupName(lab)));
        }

        [Fact]
        public async Task ConvertToNewerCarriesTheRowsOfAnOldFile()
        {
            // An old-format file: the default database under the old extension, with a person added.
            var database = DataHelper.CreateDatabase(Path.Combine(_folder, "Old.fdb5"));
            Scalar(database, "INSERT INTO PERSON (PERSONID, FIRSTNAME) VALUES (3, 'O''Neil') RETURNING PERSONID");
            // and a member of a team, with foreign keys (one over two columns, cascading) to keep.
            Scalar(database, "CREATE TABLE TEAM (CLUBID INTEGER NOT NULL, TEAMNO INTEGER NOT NULL, PRIMARY KEY (CLUBID, TEAMNO))");
            Scalar(database, "CREATE TABLE MEMBER (PERSONID INTEGER NOT NULL PRIMARY KEY, CLUBID INTEGER, TEAMNO INTEGER, " +
                "FOREIGN KEY (CLUBID, TEAMNO) REFERENCES TEAM (CLUBID, TEAMNO) ON DELETE CASCADE, FOREIGN KEY (PERSONID) REFERENCES PERSON)");
            Scalar(database, "EXECUTE BLOCK AS BEGIN INSERT INTO TEAM VALUES (1, 2); INSERT INTO MEMBER VALUES (3, 1, 2); END");
            ReleaseFiles();
            var old = Path.Combine(_folder, "Old.fdb");
            File.Move(database, old);

            var converted = await DataHelper.DbConvertToNewer(old, FbAccessor.ExportType.FileNameSql);
            ReleaseFiles();

            Assert.Equal(database, converted);
            Assert.Equal("O'Neil", Scalar(converted, "SELECT FIRSTNAME FROM PERSON WHERE PERSONID = 3"));
            Assert.Equal(1, Scalar(converted, "SELECT SETTINGSID FROM \"Settings\""));
            Scalar(converted, "DELETE FROM TEAM");
            Assert.Equal(0L, Scalar(converted, "SELECT COUNT(*) FROM MEMBER"));
        }

        [Fact]
        public async Task ConvertToNewerLeavesAnExistingNewFileAsItIs()
        {
            var old = Path.Combine(_folder, "Lab.fdb");
            File.WriteAllText(old, "old");
            File.WriteAllText(Path.Combine(_folder, "Lab.fdb5"), "new");

            Assert.Equal(Path.Combine(_folder, "Lab.fdb5"), await DataHelper.DbConvertToNewer(old, FbAccessor.ExportType.FileNameSql));
            Assert.Equal("new", File.ReadAllText(Path.Combine(_folder, "Lab.fdb5")));
        }

        [Fact]
        public async Task AFailedConversionLeavesNoNewFile()
        {
            // A row older than the check that the new file's schema sets before its rows come in.
            var database = DataHelper.CreateDatabase(Path.Combine(_folder, "Old.fdb5"));
            Scalar(database, "CREATE TABLE A (A INTEGER)");
            Scalar(database, "INSERT INTO A VALUES (-1)");
            Scalar(database, "ALTER TABLE A ADD CHECK (A > 0)");
            ReleaseFiles();
            var old = Path.Combine(_folder, "Old.fdb");
            File.Move(database, old);

            Assert.Equal("", await DataHelper.DbConvertToNewer(old, FbAccessor.ExportType.FileNameSql));
            Assert.False(File.Exists(database));
        }

        [Fact]
        public void BackupOfAMissingFileGivesNoName()
        {
            Assert.Equal("", DataHelper.DbBackup(Path.Combine(_folder, "Missing.fdb5")));
            Assert.Empty(Directory.GetFiles(_folder));
        }

        /// <summary>
        /// Closes this process's connections; the embedded engine lets go of a database file a
        /// moment after its last connection, and another process (gbak, isql, FbApp) or a new
        /// connection can only open the file then.
        /// </summary>
        private static void ReleaseFiles()
        {
            FbConnection.ClearAllPools();
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Opens the file the way DataHelper does (embedded, the client beside the program).
        /// </summary>
        private static object Scalar(string database, string sql)
        {
            var client = Path.Combine(AppContext.BaseDirectory, "firebird5", "fbclient.dll");
            using var connection = new FbConnection(
                $"User=SYSDBA;Password=masterkey;Database={database};ServerType=1;Charset=UTF8;ClientLibrary={client};");
            connection.Open();
            using var transaction = connection.BeginTransaction();
            using var command = new FbCommand(sql, connection, transaction);
            var result = command.ExecuteScalar();
            transaction.Commit();
            return result;
        }
    }
}
