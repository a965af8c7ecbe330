/*
 * Rewrites key columns of a Firebird database in place, using raw SQL on NHibernate sessions from
 * the ActiveRecord session factory. StartUpdate and UniversalIdUpdate run the same fixed sequence.
 * PERSON and then "Test" get new keys through temporary columns, every referencing column is
 * carried over, primary keys are restored, and the own id column of each test result table is
 * replaced. Each step commits its own transaction, so an exception stops the run with all earlier
 * steps already applied. On success a settings flag is saved and a restart message is published,
 * and MergePerson repoints person references from one id to another.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Castle.ActiveRecord;
using Castle.Core.Logging;
using Privivia.Common;
using Privivia.ObdeRex.Messages;
using NHibernate;
using Environment = System.Environment;

namespace Privivia.ObdeRex
{
	/// <summary>
	/// Updates databases to use unique identifier Guid.
	/// </summary>
	public static class SystemGuidUpdater
	{
		/// <summary>
		/// Updates the database type ids
		/// </summary>
		public static void StartUpdate()
		{
			// Tables whose rows refer to a person and must keep that link. "\"Person_Group\"" is
			// the only one whose column is the quoted, case-sensitive "Person", so every step
			// below branches on it. The quotes must match exactly in those string comparisons.
			var keepDataTable = new[]
			                          {
			                              "\"Test\"", "SPORT", "QUESTIONNAIRE", "\"Person_Group\"", "PERSONPROTOCOL", "INJURY", "EMGNORMALIZATION", "BIOMETRICS"
			                          };


			using (var session = ActiveRecordMediator.GetSessionFactoryHolder().CreateSession(typeof(ActiveRecordBase)))
			{

				// Add temporary columns
				using (var tr = session.BeginTransaction())
				{
					// Holds each person's new key beside the old PERSONID, so referencing rows can
					// still be joined on the old key while the new one is built. CHAR(16)
					// CHARACTER SET OCTETS is a 16-byte binary column, the size GEN_UUID returns.
					var sql = string.Format("ALTER TABLE PERSON ADD PERSONID_TEMP CHAR(16) CHARACTER SET OCTETS;");
					session.CreateSQLQuery(sql).ExecuteUpdate();

					foreach (var table in keepDataTable)
					{
						// Each referencing table gets a PERSON_TEMP column of the same type to
						// carry its translated reference.
						sql = string.Format("ALTER TABLE {0} ADD PERSON_TEMP CHAR(16) CHARACTER SET OCTETS;", table);
						session.CreateSQLQuery(sql).ExecuteUpdate();
					}

					// The new columns are committed before any UPDATE writes to them, which
					// happens in the next transaction.
					tr.Commit();
				}

				// Update PERSON id columns
				using (var tr = session.BeginTransaction())
				{
					// GEN_UUID is evaluated per row, so every person gets a distinct new key. The
					// old PERSONID stays untouched for the mapping below.
					var sql = string.Format("UPDATE PERSON SET PERSONID_TEMP=GEN_UUID();");
					session.CreateSQLQuery(sql).ExecuteUpdate();

					foreach (var table in keepDataTable)
					{
						if (table == "\"Person_Group\"")
						{
							// Correlated subquery: each row looks up its person by the old key and
							// copies that person's new key. For example, a row with "Person" = 5
							// receives the PERSONID_TEMP of the PERSON row whose PERSONID is 5.
							// Rows with a null reference or no matching person get null.
							sql = string.Format("UPDATE {0} C SET C.PERSON_TEMP=( SELECT M.PERSONID_TEMP FROM PERSON M WHERE C.\"Person\" = M.PERSONID);", table);
						}
						else
						{
							sql = string.Format("UPDATE {0} C SET C.PERSON_TEMP=( SELECT M.PERSONID_TEMP FROM PERSON M WHERE C.PERSON = M.PERSONID);", table);
						}
						session.CreateSQLQuery(sql).ExecuteUpdate();
					}
					tr.Commit();
				}

				// Remove foreign keys columns
				foreach (var table in keepDataTable)
				{
					// The old reference columns are dropped, each in its own transaction, only
					// after every table is translated. The translation joins on PERSONID, which is
					// dropped next.
					using (var tr = session.BeginTransaction())
					{
						if (table == "\"Person_Group\"")
						{
							var sql = string.Format("ALTER TABLE {0} DROP \"Person\";", table);
							session.CreateSQLQuery(sql).ExecuteUpdate();
						}
						else
						{
							var sql = string.Format("ALTER TABLE {0} DROP PERSON;", table);
							session.CreateSQLQuery(sql).ExecuteUpdate();
						}
						tr.Commit();
					}
				}

				// Remove Primary Key index
				using (var tr = session.BeginTransaction())
				{
					// After this drop the new keys exist only in PERSONID_TEMP and the PERSON_TEMP
					// columns, and the old key values are gone.
					var sql = string.Format("ALTER TABLE PERSON DROP PERSONID;");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				using (var tr = session.BeginTransaction())
				{
					// Re-created under the same name with the new type, and committed before the
					// copy below fills it.
					var sql = string.Format("ALTER TABLE PERSON ADD PERSONID CHAR(16) CHARACTER SET OCTETS NOT NULL;");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				// Update PERSON id columns
				using (var tr = session.BeginTransaction())
				{
					// Copies the generated keys into the real key column. PERSONID_TEMP can only
					// be dropped after this.
					var sql = string.Format("UPDATE PERSON SET PERSONID = PERSONID_TEMP;");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				// Remove temporary column from PERSON table and move PERSONID to first position
				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("ALTER TABLE PERSON DROP PERSONID_TEMP;");
					session.CreateSQLQuery(sql).ExecuteUpdate();

					// Moves the re-created key column back to the first position, since ADD
					// appended it at the end.
					sql = string.Format("ALTER TABLE PERSON ALTER COLUMN PERSONID POSITION 1;");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				// For each referencing table, three commits run in turn: re-create the reference
				// column with the new type, fill it from PERSON_TEMP, then drop the temporary
				// column. Each column thus exists before it is written or removed.
				foreach (var table in keepDataTable)
				{
					using (var tr = session.BeginTransaction())
					{
						if (table == "\"Person_Group\"")
						{
							var sql = string.Format("ALTER TABLE {0} ADD \"Person\" CHAR(16) CHARACTER SET OCTETS;", table);
							session.CreateSQLQuery(sql).ExecuteUpdate();
						}
						else
						{
							var sql = string.Format("ALTER TABLE {0} ADD PERSON CHAR(16) CHARACTER SET OCTETS;", table);
							session.CreateSQLQuery(sql).ExecuteUpdate();
						}
						tr.Commit();
					}
					using (var tr = session.BeginTransaction())
					{
						if (table == "\"Person_Group\"")
						{
							var sql = string.Format("UPDATE {0} SET \"Person\" = PERSON_TEMP;", table);
							session.CreateSQLQuery(sql).ExecuteUpdate();
						}
						else
						{
							var sql = string.Format("UPDATE {0} SET PERSON = PERSON_TEMP;", table);
							session.CreateSQLQuery(sql).ExecuteUpdate();
						}
						tr.Commit();
					}
					using (var tr = session.BeginTransaction())
					{
						var sql = string.Format("ALTER TABLE {0} DROP PERSON_TEMP;", table);
						session.CreateSQLQuery(sql).ExecuteUpdate();
						tr.Commit();
					}
				}

				session.Close();
			}
			// The primary key is added in a fresh session after the first one closes. It comes
			// only once PERSONID holds a value on every row, since a primary key needs unique
			// non-null values.
			using (var session = ActiveRecordMediator.GetSessionFactoryHolder().CreateSession(typeof(ActiveRecordBase)))
			{
				// Add last primary key
				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("ALTER TABLE PERSON ADD PRIMARY KEY(PERSONID);");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				session.Close();
			}

			// Update table "Test"
			keepDataTable = new[]
			                   {
			                       "ADVANCEDTESTRESULT", "DYNAMICSTRENGTHTESTRESULT", "GAITPHASESTESTRESULT", "ISOMETRICSTRENGTHTESTRESULT", "JOINTFLEXIBILITYTESTRESULT", "JUMPTESTRESULT",
			                       "MANUALTESTRESULT", "POSTURALSWAYTESTRESULT", "RUNNINGECONOMYTESTRESULT", "SPEEDTESTRESULT", "TAPPINGTESTRESULT", "TESTDATA"
			                   };

			// Repeats the PERSON procedure for "Test" and TESTID. The result tables in
			// keepDataTable refer to a test through a TEST column, and TESTDATA is their last
			// entry.
			using (var session = ActiveRecordMediator.GetSessionFactoryHolder().CreateSession(typeof(ActiveRecordBase)))
			{

				// Add temporary column
				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("ALTER TABLE \"Test\" ADD TESTID_TEMP CHAR(16) CHARACTER SET OCTETS;");
					session.CreateSQLQuery(sql).ExecuteUpdate();


					foreach (var table in keepDataTable)
					{
						sql = string.Format("ALTER TABLE {0} ADD TEST_TEMP CHAR(16) CHARACTER SET OCTETS;", table);
						session.CreateSQLQuery(sql).ExecuteUpdate();
					}
					tr.Commit();
				}

				// Update TEST id columns
				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("UPDATE \"Test\" SET TESTID_TEMP=GEN_UUID();");
					session.CreateSQLQuery(sql).ExecuteUpdate();


					foreach (var table in keepDataTable)
					{
						// Maps each result row's old TEST value to the new TESTID_TEMP of its
						// test. Rows without a matching test get null.
						sql = string.Format("UPDATE {0} C SET C.TEST_TEMP=( SELECT M.TESTID_TEMP FROM \"Test\" M WHERE C.TEST = M.TESTID);", table);
						session.CreateSQLQuery(sql).ExecuteUpdate();
					}
					tr.Commit();
				}

				// Remove foreign keys columns
				foreach (var table in keepDataTable)
				{
					using (var tr = session.BeginTransaction())
					{
						var sql = string.Format("ALTER TABLE {0} DROP TEST;", table);
						session.CreateSQLQuery(sql).ExecuteUpdate();
						tr.Commit();
					}
				}

				// Remove index
				using (var tr = session.BeginTransaction())
				{
					// Dropping TESTID discards the old test keys, and only TESTID_TEMP and the
					// TEST_TEMP columns hold the mapping from here on.
					var sql = string.Format("ALTER TABLE \"Test\" DROP TESTID;");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("ALTER TABLE \"Test\" ADD TESTID CHAR(16) CHARACTER SET OCTETS NOT NULL;");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				// Update TEST id columns
				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("UPDATE \"Test\" SET TESTID = TESTID_TEMP;");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				// Remove temporary column from table "Test" and move TESTID to first position
				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("ALTER TABLE \"Test\" DROP TESTID_TEMP;");
					session.CreateSQLQuery(sql).ExecuteUpdate();

					// Puts the re-created TESTID back at the first column position.
					sql = string.Format("ALTER TABLE \"Test\" ALTER COLUMN TESTID POSITION 1;");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				// Re-creates TEST in each result table with the new type and copies the translated
				// references back, in the same three commits as the PERSON loop.
				foreach (var table in keepDataTable)
				{
					using (var tr = session.BeginTransaction())
					{
						var sql = string.Format("ALTER TABLE {0} ADD TEST CHAR(16) CHARACTER SET OCTETS;", table);
						session.CreateSQLQuery(sql).ExecuteUpdate();
						tr.Commit();
					}
					using (var tr = session.BeginTransaction())
					{
						var sql = string.Format("UPDATE {0} SET TEST = TEST_TEMP;", table);
						session.CreateSQLQuery(sql).ExecuteUpdate();
						tr.Commit();
					}
					using (var tr = session.BeginTransaction())
					{
						var sql = string.Format("ALTER TABLE {0} DROP TEST_TEMP;", table);
						session.CreateSQLQuery(sql).ExecuteUpdate();
						tr.Commit();
					}
				}
				session.Close();

			}

			// The primary key on the new TESTID is added in its own session once every row has a
			// value, as for PERSON.
			using (var session = ActiveRecordMediator.GetSessionFactoryHolder().CreateSession(typeof(ActiveRecordBase)))
			{
				// Add last primary key
				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("ALTER TABLE \"Test\" ADD PRIMARY KEY(TESTID);");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				session.Close();
			}


			// Update table left
			keepDataTable = keepDataTable.Take(keepDataTable.Length - 1).ToArray();
			// Remove old type id columns

			using (var session = ActiveRecordMediator.GetSessionFactoryHolder().CreateSession(typeof(ActiveRecordBase)))
			{
				// keepDataTable now holds the result tables without TESTDATA, since Take(Length -
				// 1) drops the last entry, 12 down to 11. Only these get their own id column
				// replaced. The default branch builds the column name by appending "ID", so
				// SPEEDTESTRESULT gives SPEEDTESTRESULTID.
				foreach (var table in keepDataTable)
				{
					using (var tr = session.BeginTransaction())
					{

						if (table == "JUMPTESTRESULT")
						{
							var sql = string.Format("ALTER TABLE {0} DROP JUMPTESTRESULTID;", table);
							session.CreateSQLQuery(sql).ExecuteUpdate();
						}
						else if (table == "RUNNINGECONOMYTESTRESULT")
						{
							// EXECUTE BLOCK checks the system table RDB$RELATION_FIELDS and drops
							// TREADMILLTESTRESULTID only when this table has it, so a table
							// without it passes without error. RUNNINGECONOMYTESTRESULTID itself
							// is not dropped here.
							var sql = string.Format("EXECUTE BLOCK AS BEGIN IF(EXISTS(select 1 from RDB$RELATION_FIELDS rf where rf.RDB$RELATION_NAME = '{0}' and rf.RDB$FIELD_NAME = 'TREADMILLTESTRESULTID')) THEN EXECUTE STATEMENT 'ALTER TABLE {1} DROP TREADMILLTESTRESULTID'; END", table, table);
							session.CreateSQLQuery(sql).ExecuteUpdate();
						}
						else
						{
							var sql = string.Format("ALTER TABLE {0} DROP {1};", table, table + "ID");
							session.CreateSQLQuery(sql).ExecuteUpdate();
						}
						tr.Commit();
					}
				}

				session.Close();
			}

			// Add new type id columns

			using (var session = ActiveRecordMediator.GetSessionFactoryHolder().CreateSession(typeof(ActiveRecordBase)))
			{
				foreach (var table in keepDataTable)
				{
					using (var tr = session.BeginTransaction())
					{
						// Adds the own id column only when RDB$RELATION_FIELDS does not list it
						// yet, matching table and column names as stored in upper case. It is
						// absent for tables whose column was dropped above. For
						// RUNNINGECONOMYTESTRESULT, an existing RUNNINGECONOMYTESTRESULTID is left
						// in place.
						var sql = string.Format("EXECUTE BLOCK AS BEGIN IF(NOT EXISTS(select 1 from RDB$RELATION_FIELDS rf where rf.RDB$RELATION_NAME = '{0}' and rf.RDB$FIELD_NAME = '{1}')) THEN EXECUTE STATEMENT 'ALTER TABLE {2} ADD {3} CHAR(16) CHARACTER SET OCTETS NOT NULL'; END", table, table + "ID", table, table + "ID");
						session.CreateSQLQuery(sql).ExecuteUpdate();

						// Moves the id column to first position whether it was just added or
						// already existed.
						sql = string.Format("ALTER TABLE {0} ALTER COLUMN {1} POSITION 1;", table, table + "ID");
						session.CreateSQLQuery(sql).ExecuteUpdate();
						tr.Commit();
					}

					using (var tr = session.BeginTransaction())
					{

						// Every row gets a fresh value, and the previous own ids of these rows are
						// not carried over.
						var sql = string.Format("UPDATE {0} SET {1}=GEN_UUID();", table, table + "ID");
						session.CreateSQLQuery(sql).ExecuteUpdate();
						tr.Commit();
					}

				}
				session.Close();
			}

			// The flag is reached only if every step above ran without an exception. The settings
			// object comes from the Caliburn.Micro container, and SaveAndFlush writes it to the
			// database at once.
			var settings = Caliburn.Micro.IoC.Get<ISystemSettings>();
			settings.UpdatedToGuid = true;

			ActiveRecordMediator.SaveAndFlush(settings);

			// Asks the main view to restart through the event aggregator. Since this method
			// returns nothing, this message is its only signal of completion.
			var msg = new MessageForMainView(MessageActions.RestartApp);
			Caliburn.Micro.IoC.Get<IEventAggregator>().Publish(msg);
		}

		/// <summary>
		/// Updates the database type ids
		/// </summary>
		public static bool UniversalIdUpdate()
		{
			// Set when dropping the CHARNN domain fails. It then suppresses the restart message
			// and becomes the return value, so true means the update ran through with that error.
			bool throwErrorOnRestart = false;

			// The same reference tables as StartUpdate plus BIOFEEDBACK and DSTPOSITION, here
			// converted to INTEGER keys.
			var keepDataTable = new[]
			                          {
			                              "\"Test\"", "SPORT", "QUESTIONNAIRE", "\"Person_Group\"", "PERSONPROTOCOL", "INJURY", "EMGNORMALIZATION", "BIOMETRICS", "BIOFEEDBACK", "DSTPOSITION"
			                          };


			using (var session = ActiveRecordMediator.GetSessionFactoryHolder().CreateSession(typeof(ActiveRecordBase)))
			{

				// Add temporary columns
				using (var tr = session.BeginTransaction())
				{
					// Declared INTEGER NOT NULL here, unlike the nullable binary column in
					// StartUpdate.
					var sql = string.Format("ALTER TABLE PERSON ADD PERSONID_TEMP INTEGER NOT NULL;");
					session.CreateSQLQuery(sql).ExecuteUpdate();

					foreach (var table in keepDataTable)
					{
						sql = string.Format("ALTER TABLE {0} ADD PERSON_TEMP INTEGER;", table);
						session.CreateSQLQuery(sql).ExecuteUpdate();
					}

					tr.Commit();
				}

				// Update PERSON id columns
				using (var tr = session.BeginTransaction())
				{
					// GEN_ID advances HIBERNATE_SEQUENCE by one per row, so every person gets a
					// distinct integer. For example, with the sequence at 100 and three persons,
					// they receive 101, 102 and 103. Persons, tests and the result tables' own ids
					// all draw from this one sequence, so values do not repeat between them within
					// a run.
					var sql = string.Format("UPDATE PERSON SET PERSONID_TEMP=GEN_ID(HIBERNATE_SEQUENCE,1);");
					session.CreateSQLQuery(sql).ExecuteUpdate();

					foreach (var table in keepDataTable)
					{
						if (table == "\"Person_Group\"")
						{
							// Same lookup as in StartUpdate: the old key goes in and the new
							// integer key comes out, with null when no person matches.
							sql = string.Format("UPDATE {0} C SET C.PERSON_TEMP=( SELECT M.PERSONID_TEMP FROM PERSON M WHERE C.\"Person\" = M.PERSONID);", table);
						}
						else
						{
							sql = string.Format("UPDATE {0} C SET C.PERSON_TEMP=( SELECT M.PERSONID_TEMP FROM PERSON M WHERE C.PERSON = M.PERSONID);", table);
						}
						session.CreateSQLQuery(sql).ExecuteUpdate();
					}
					tr.Commit();
				}

				// Remove foreign keys columns
				foreach (var table in keepDataTable)
				{
					using (var tr = session.BeginTransaction())
					{
						if (table == "\"Person_Group\"")
						{
							var sql = string.Format("ALTER TABLE {0} DROP \"Person\";", table);
							session.CreateSQLQuery(sql).ExecuteUpdate();
						}
						else
						{
							var sql = string.Format("ALTER TABLE {0} DROP PERSON;", table);
							session.CreateSQLQuery(sql).ExecuteUpdate();
						}
						tr.Commit();
					}
				}

				// Remove Primary Key index
				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("ALTER TABLE PERSON DROP PERSONID;");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				using (var tr = session.BeginTransaction())
				{
					// Re-created as INTEGER NOT NULL and committed before the copy below fills it.
					var sql = string.Format("ALTER TABLE PERSON ADD PERSONID INTEGER NOT NULL;");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				// Update PERSON id columns
				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("UPDATE PERSON SET PERSONID = PERSONID_TEMP;");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				// Remove temporary column from PERSON table and move PERSONID to first position
				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("ALTER TABLE PERSON DROP PERSONID_TEMP;");
					session.CreateSQLQuery(sql).ExecuteUpdate();

					sql = string.Format("ALTER TABLE PERSON ALTER COLUMN PERSONID POSITION 1;");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				foreach (var table in keepDataTable)
				{
					using (var tr = session.BeginTransaction())
					{

						if (table == "\"Person_Group\"")
						{
							var sql = string.Format("ALTER TABLE {0} ADD \"Person\" INTEGER;", table);
							session.CreateSQLQuery(sql).ExecuteUpdate();
						}
						else
						{
							var sql = string.Format("ALTER TABLE {0} ADD PERSON INTEGER;", table);
							session.CreateSQLQuery(sql).ExecuteUpdate();
						}
						tr.Commit();
					}
					using (var tr = session.BeginTransaction())
					{
						if (table == "\"Person_Group\"")
						{
							var sql = string.Format("UPDATE {0} SET \"Person\" = PERSON_TEMP;", table);
							session.CreateSQLQuery(sql).ExecuteUpdate();
						}
						else
						{
							var sql = string.Format("UPDATE {0} SET PERSON = PERSON_TEMP;", table);
							session.CreateSQLQuery(sql).ExecuteUpdate();
						}
						tr.Commit();
					}
					using (var tr = session.BeginTransaction())
					{
						var sql = string.Format("ALTER TABLE {0} DROP PERSON_TEMP;", table);
						session.CreateSQLQuery(sql).ExecuteUpdate();
						tr.Commit();
					}
				}

				session.Close();
			}
			using (var session = ActiveRecordMediator.GetSessionFactoryHolder().CreateSession(typeof(ActiveRecordBase)))
			{
				// Add last primary key
				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("ALTER TABLE PERSON ADD PRIMARY KEY(PERSONID);");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				session.Close();
			}

			// Update table "Test"
			keepDataTable = new[]
			                   {
			                       "ADVANCEDTESTRESULT", "DYNAMICSTRENGTHTESTRESULT", "GAITPHASESTESTRESULT", "ISOMETRICSTRENGTHTESTRESULT", "JOINTFLEXIBILITYTESTRESULT", "JUMPTESTRESULT",
			                       "MANUALTESTRESULT", "POSTURALSWAYTESTRESULT", "RUNNINGECONOMYTESTRESULT", "SPEEDTESTRESULT", "TAPPINGTESTRESULT","POLINGTESTRESULT", "TESTDATA"
			                   };

			// The "Test" pass repeats the PERSON steps with INTEGER columns. Its list adds
			// POLINGTESTRESULT, giving thirteen tables with TESTDATA last.
			using (var session = ActiveRecordMediator.GetSessionFactoryHolder().CreateSession(typeof(ActiveRecordBase)))
			{

				// Add temporary column
				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("ALTER TABLE \"Test\" ADD TESTID_TEMP INTEGER;");
					session.CreateSQLQuery(sql).ExecuteUpdate();


					foreach (var table in keepDataTable)
					{
						sql = string.Format("ALTER TABLE {0} ADD TEST_TEMP INTEGER;", table);
						session.CreateSQLQuery(sql).ExecuteUpdate();
					}
					tr.Commit();
				}

				// Update TEST id columns
				using (var tr = session.BeginTransaction())
				{
					// Continues HIBERNATE_SEQUENCE after the person keys; in the example above,
					// the first test gets 104.
					var sql = string.Format("UPDATE \"Test\" SET TESTID_TEMP=GEN_ID(HIBERNATE_SEQUENCE,1);");
					session.CreateSQLQuery(sql).ExecuteUpdate();


					foreach (var table in keepDataTable)
					{
						sql = string.Format("UPDATE {0} C SET C.TEST_TEMP=( SELECT M.TESTID_TEMP FROM \"Test\" M WHERE C.TEST = M.TESTID);", table);
						session.CreateSQLQuery(sql).ExecuteUpdate();
					}
					tr.Commit();
				}

				// Remove foreign keys columns
				foreach (var table in keepDataTable)
				{
					using (var tr = session.BeginTransaction())
					{
						var sql = string.Format("ALTER TABLE {0} DROP TEST;", table);
						session.CreateSQLQuery(sql).ExecuteUpdate();
						tr.Commit();
					}
				}

				// Remove index
				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("ALTER TABLE \"Test\" DROP TESTID;");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("ALTER TABLE \"Test\" ADD TESTID INTEGER NOT NULL;");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				// Update TEST id columns
				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("UPDATE \"Test\" SET TESTID = TESTID_TEMP;");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				// Remove temporary column from table "Test" and move TESTID to first position
				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("ALTER TABLE \"Test\" DROP TESTID_TEMP;");
					session.CreateSQLQuery(sql).ExecuteUpdate();

					sql = string.Format("ALTER TABLE \"Test\" ALTER COLUMN TESTID POSITION 1;");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				foreach (var table in keepDataTable)
				{
					using (var tr = session.BeginTransaction())
					{
						// Re-creates TEST as INTEGER and copies the translated references back in
						// three commits, as for PERSON.
						var sql = string.Format("ALTER TABLE {0} ADD TEST INTEGER;", table);
						session.CreateSQLQuery(sql).ExecuteUpdate();
						tr.Commit();
					}
					using (var tr = session.BeginTransaction())
					{
						var sql = string.Format("UPDATE {0} SET TEST = TEST_TEMP;", table);
						session.CreateSQLQuery(sql).ExecuteUpdate();
						tr.Commit();
					}
					using (var tr = session.BeginTransaction())
					{
						var sql = string.Format("ALTER TABLE {0} DROP TEST_TEMP;", table);
						session.CreateSQLQuery(sql).ExecuteUpdate();
						tr.Commit();
					}
				}
				session.Close();

			}

			using (var session = ActiveRecordMediator.GetSessionFactoryHolder().CreateSession(typeof(ActiveRecordBase)))
			{
				// Add last primary key
				using (var tr = session.BeginTransaction())
				{
					// The primary key on TESTID is added in its own session once every test row
					// has a value.
					var sql = string.Format("ALTER TABLE \"Test\" ADD PRIMARY KEY(TESTID);");
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				session.Close();
			}


			// Update table left
			keepDataTable = keepDataTable.Take(keepDataTable.Length - 1).ToArray();
			// Remove old type id columns

			using (var session = ActiveRecordMediator.GetSessionFactoryHolder().CreateSession(typeof(ActiveRecordBase)))
			{
				// After Take(Length - 1) the list holds the twelve result tables without TESTDATA.
				// Each drops its own "ID" column without an existence check, so a table lacking it
				// throws and ends the method before the settings flag is saved.
				foreach (var table in keepDataTable)
				{
					using (var tr = session.BeginTransaction())
					{
						var sql = string.Format("ALTER TABLE {0} DROP {1};", table, table + "ID");
						session.CreateSQLQuery(sql).ExecuteUpdate();
						tr.Commit();
					}
				}
				// This is the only guarded step. A failure to drop the CHARNN domain is logged as
				// fatal and recorded in throwErrorOnRestart instead of being thrown, and the
				// remaining steps still run.
				try
				{
				    using(var tr = session.BeginTransaction())
				    {
					string sql = "DROP DOMAIN CHARNN";
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				    }
				}
				catch (Exception ex)
				{
					IoC.Get<ILogger>().FatalFormat("Failed to DROP DOMAIN CHARNN");
					IoC.Get<ILogger>().FatalFormat(ex.Message);
					throwErrorOnRestart = true;
				}
				
				session.Close();
			}

			// Add new type id columns

			using (var session = ActiveRecordMediator.GetSessionFactoryHolder().CreateSession(typeof(ActiveRecordBase)))
			{
				foreach (var table in keepDataTable)
				{
					using (var tr = session.BeginTransaction())
					{
						// Same conditional add as in StartUpdate, with INTEGER NOT NULL. Because
						// every column in this list was dropped just above, it is added each time.
						var sql = string.Format("EXECUTE BLOCK AS BEGIN IF(NOT EXISTS(select 1 from RDB$RELATION_FIELDS rf where rf.RDB$RELATION_NAME = '{0}' and rf.RDB$FIELD_NAME = '{1}')) THEN EXECUTE STATEMENT 'ALTER TABLE {2} ADD {3} INTEGER NOT NULL'; END", table, table + "ID", table, table + "ID");
						session.CreateSQLQuery(sql).ExecuteUpdate();

						sql = string.Format("ALTER TABLE {0} ALTER COLUMN {1} POSITION 1;", table, table + "ID");
						session.CreateSQLQuery(sql).ExecuteUpdate();
						tr.Commit();
					}

					using (var tr = session.BeginTransaction())
					{

						// Every result row gets the next sequence value, continuing after the test
						// keys.
						var sql = string.Format("UPDATE {0} SET {1}=GEN_ID(HIBERNATE_SEQUENCE,1);", table, table + "ID");
						session.CreateSQLQuery(sql).ExecuteUpdate();
						tr.Commit();
					}

				}
				session.Close();
			}

			// Saved even when throwErrorOnRestart is true, so the flag marks the update as done in
			// both cases.
			var settings = Caliburn.Micro.IoC.Get<ISystemSettings>();
			settings.UpdatedUniversalId = true;

			ActiveRecordMediator.SaveAndFlush(settings);
			// A restart is requested only when no error was recorded; otherwise the caller
			// receives true and handles it.
			if (!throwErrorOnRestart)
			{
				var msg = new MessageForMainView(MessageActions.RestartApp);
				Caliburn.Micro.IoC.Get<IEventAggregator>().Publish(msg);	
			}

			return throwErrorOnRestart;
		}


		/// <summary>
		/// Moves every person reference in the listed tables from oldId to replaceWithId, then
		/// deletes the PERSON row oldId. For example, MergePerson(7, 12) sets the reference to 7
		/// wherever it was 12 and then removes person 12.
		/// </summary>
		public static void MergePerson(int replaceWithId, int oldId)
		{
			var longEndianConverter = new LittleEndianGuidConverter();

			// Each table is updated with a WHERE on the old id; "\"Person_Group\"" again uses its
			// case-sensitive "Person" column.
			var keepDataTable = new[]
			                          {
			                              "\"Test\"", "SPORT", "QUESTIONNAIRE", "\"Person_Group\"", "PERSONPROTOCOL", "INJURY", "EMGNORMALIZATION", "BIOMETRICS", "BIOFEEDBACK", "DSTPOSITION"
			                          };


			using (var session = ActiveRecordMediator.GetSessionFactoryHolder().CreateSession(typeof(ActiveRecordBase)))
			{
				using (var tr = session.BeginTransaction())
				{
					var sql = string.Empty;
					foreach (var table in keepDataTable)
					{

						if (table == "\"Person_Group\"")
						{
							// The table name is repeated as column qualifier in SET and WHERE, and
							// both ids are written into the statement as quoted literals.
							sql = string.Format("UPDATE {0} SET {1}.\"Person\"='{2}' WHERE {3}.\"Person\"='{4}'", table, table, replaceWithId, table, oldId);
						}
						else
						{
							sql = string.Format("UPDATE {0} SET {1}.PERSON='{2}' WHERE {3}.PERSON='{4}'", table, table, replaceWithId, table, oldId);
						}
						session.CreateSQLQuery(sql).ExecuteUpdate();
					}


					// All reference updates commit together, so either every listed table is
					// repointed or none is.
					tr.Commit();
				}

				session.Close();
			}

			// The person is deleted in a separate session only after the repointing has committed,
			// so no listed table still refers to oldId when it goes. If both ids are equal, the
			// updates change nothing and that person is deleted.
			using (var session = ActiveRecordMediator.GetSessionFactoryHolder().CreateSession(typeof(ActiveRecordBase)))
			{
				using (var tr = session.BeginTransaction())
				{
					var sql = string.Format("DELETE FROM PERSON WHERE PERSONID='{0}'", oldId);
					session.CreateSQLQuery(sql).ExecuteUpdate();
					tr.Commit();
				}

				session.Close();
			}
		}
	}
}
