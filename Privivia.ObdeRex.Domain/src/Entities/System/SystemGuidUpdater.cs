/*
 * Rewrites the key columns of PERSON and "Test" and every column that refers to them, using raw
 * SQL run through NHibernate sessions rather than mapped entities. StartUpdate and
 * UniversalIdUpdate follow the same nine steps: add temporary columns, give the parent new keys,
 * copy them into child temp columns by matching the old key, drop the old columns, recreate the
 * key column, copy the values back, and add the primary key in a fresh session. The two differ
 * only in key type: 16-byte octet values from GEN_UUID, or integers drawn from HIBERNATE_SEQUENCE.
 * Both then rebuild each result table's own ID column and record completion in ISystemSettings
 * through EmergencySave. TransitionUpdate rebuilds only the jump result key. MergePerson re-points
 * every dependent row from one person to another, deletes the second person, then saves the first
 * with duplicate biometrics removed.
 */
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Tools;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privivia.ObdeRex.Domain.Entities.System;

/// <summary>
/// Holds no state between calls. Every method opens its own sessions through NHibernateHelper and
/// expects the tables and columns named in its SQL to exist in the shape it assumes.
/// </summary>
public static class SystemGuidUpdater
{
    /// <summary>
    /// Converts PERSONID, TESTID and the columns that refer to them to CHAR(16) OCTETS values made
    /// by GEN_UUID, then gives each result table a fresh GUID key. A failing statement throws out
    /// of the method. Because each step commits on its own, the steps before the failure stay
    /// applied.
    /// </summary>
    public static void StartUpdate()
    {
        #region PERSON

        // These are the tables holding a PERSON foreign key column. "Test" and "Person_Group" are
        // quoted identifiers, so they keep their mixed case. Person_Group's key column is also the
        // quoted "Person", which is why each step below special-cases it.
        var arr = new String[] { "\"Test\"", "SPORT", "QUESTIONNAIRE", "\"Person_Group\"", "PERSONPROTOCOL", "INJURY",
            "EMGNORMALIZATION", "BIOMETRICS", "BIOFEEDBACK", "DSTPOSITION" };

        // This is assigned only at the very end, after every schema change has committed.
        MessageForMainView message2;
        // One session carries steps one to eight. The primary key in step nine is added in a new
        // session after this one closes.
        using (ISession s = NHibernateHelper.GetSession())
        {
            #region STEP1

            using (ITransaction tx = s.BeginTransaction())
            {
                // The temporary column holds the new key while the old PERSONID still exists. That
                // lets step two match children on the old value.
                String sql = $"ALTER TABLE PERSON ADD PERSONID_TEMP CHAR(16) CHARACTER SET OCTETS;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                foreach (string item in arr)
                {
                    // Each dependent table gets a PERSON_TEMP column of the same type. All of
                    // these ADDs share one transaction and commit together.
                    sql = $"ALTER TABLE {item} ADD PERSON_TEMP CHAR(16) CHARACTER SET OCTETS;";
                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                }

                tx.Commit();
            }

            #endregion

            #region STEP2

            using (ITransaction tx = s.BeginTransaction())
            {
                // GEN_UUID is evaluated once per row, so every person receives a distinct 16-byte
                // value.
                string sql = $"UPDATE PERSON SET PERSONID_TEMP=GEN_UUID();";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                foreach (String table in arr)
                {
                    // Person_Group names its reference column with the quoted "Person"; every
                    // other table uses PERSON.
                    if (table == "\"Person_Group\"")
                    {
                        // This correlated subquery looks up each child row's parent by the old key
                        // and copies the parent's new value. A child whose PERSON value matches no
                        // person, or is NULL, gets NULL, because the subquery returns no row.
                        sql = $"UPDATE {table} C SET C.PERSON_TEMP=( SELECT M.PERSONID_TEMP FROM PERSON M WHERE C.\"Person\" = M.PERSONID);";
                    }
                    else
                    {
                        sql = $"UPDATE {table} C SET C.PERSON_TEMP=( SELECT M.PERSONID_TEMP FROM PERSON M WHERE C.PERSON = M.PERSONID);";
                    }
                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                }

                tx.Commit();
            }

            #endregion

            #region STEP3

            // The old reference columns are removed one table per commit, before step four drops
            // the parent key. From here on, the only link between child and parent is the
            // PERSON_TEMP to PERSONID_TEMP pairing.
            foreach (String table in arr)
            {

                using (ITransaction tx = s.BeginTransaction())
                {
                    if (table == "\"Person_Group\"")
                    {
                        String sql = $"ALTER TABLE {table} DROP \"Person\";";

                        _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                    }
                    else
                    {
                        String sql = $"ALTER TABLE {table} DROP PERSON;";

                        _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                    }

                    tx.Commit();
                }
            }

            #endregion

            #region STEP4

            using (ITransaction tx = s.BeginTransaction())
            {
                // After this PERSON has no PERSONID column at all, which is why step nine adds the
                // primary key again.
                String sql = $"ALTER TABLE PERSON DROP PERSONID;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }
            #endregion

            #region STEP5

            using (ITransaction tx = s.BeginTransaction())
            {
                // The key column is recreated with the new type here. Step six fills it from
                // PERSONID_TEMP in a later commit.
                // Firebird 3 and later add a NOT NULL column to a table with rows only with a
                // default; the next step overwrites it.
                String sql = $"ALTER TABLE PERSON ADD PERSONID CHAR(16) CHARACTER SET OCTETS DEFAULT x'00000000000000000000000000000000' NOT NULL;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            #endregion

            #region STEP6

            using (ITransaction tx = s.BeginTransaction())
            {
                // Copies each person's generated value into the new key, which leaves
                // PERSONID_TEMP with nothing more to hold.
                string sql = $"UPDATE PERSON SET PERSONID = PERSONID_TEMP;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            #endregion

            #region STEP7

            using (ITransaction tx = s.BeginTransaction())
            {
                string sql = $"ALTER TABLE PERSON DROP PERSONID_TEMP;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                // ADD appends a column at the end of the table, so POSITION 1 moves the recreated
                // key back to the front.
                sql = $"ALTER TABLE PERSON ALTER COLUMN PERSONID POSITION 1;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            #endregion

            #region STEP8

            // For each table, the new column is added, filled and the temporary column dropped,
            // each step in its own commit. This way the UPDATE only runs after the ADD that
            // created its target column has committed.
            foreach (String table in arr)
            {
                using (ITransaction tx = s.BeginTransaction())
                {
                    if (table == "\"Person_Group\"")
                    {
                        String sql = $"ALTER TABLE {table} ADD \"Person\" CHAR(16) CHARACTER SET OCTETS;";
                        _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                    }
                    else
                    {
                        String sql = $"ALTER TABLE {table} ADD PERSON CHAR(16) CHARACTER SET OCTETS;";
                        _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                    }

                    tx.Commit();
                }

                using (ITransaction tx = s.BeginTransaction())
                {
                    if (table == "\"Person_Group\"")
                    {
                        String sql = $"UPDATE {table} SET \"Person\" = PERSON_TEMP;";
                        _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                    }
                    else
                    {
                        String sql = $"UPDATE {table} SET PERSON = PERSON_TEMP;";
                        _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                    }

                    tx.Commit();
                }

                using (ITransaction tx = s.BeginTransaction())
                {
                    String sql = $"ALTER TABLE {table} DROP PERSON_TEMP;";
                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                    tx.Commit();
                }

            }

            #endregion

            // The session is closed before step nine opens another one.
            s.Close();
        }

        #region STEP9

        // The primary key is added only after all column changes have committed. It needs PERSONID
        // to be filled and unique, which the per-row GEN_UUID values provide.
        using (ISession s = NHibernateHelper.GetSession())
        {

            using (ITransaction tx = s.BeginTransaction())
            {
                String sql = $"ALTER TABLE PERSON ADD PRIMARY KEY(PERSONID);";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            s.Close();
        }

        #endregion

        #endregion

        // These are the tables holding a TEST reference. TESTDATA must stay last, because the
        // RESULT IDS section removes the final entry to get the result tables.
        var arr2 = new String[] { "ADVANCEDTESTRESULT", "DYNAMICSTRENGTHTESTRESULT", "GAITPHASESTESTRESULT", "ISOMETRICSTRENGTHTESTRESULT",
            "JOINTFLEXIBILITYTESTRESULT", "JUMPTESTRESULT", "MANUALTESTRESULT", "POSTURALSWAYTESTRESULT",
            "RUNNINGECONOMYTESTRESULT",
            "SPEEDTESTRESULT", "TAPPINGTESTRESULT", "POLINGTESTRESULT",
            "TESTDATA" };

        // This repeats the same nine steps for "Test".TESTID and the TEST column of each table in
        // arr2. No table here needs the mixed-case special case.
        using (ISession s = NHibernateHelper.GetSession())
        {
            #region STEP1

            using (ITransaction tx = s.BeginTransaction())
            {
                String sql = $"ALTER TABLE \"Test\" ADD TESTID_TEMP CHAR(16) CHARACTER SET OCTETS;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                foreach (string item in arr2)
                {
                    sql = $"ALTER TABLE {item} ADD TEST_TEMP CHAR(16) CHARACTER SET OCTETS;";
                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                }

                tx.Commit();
            }

            #endregion

            #region STEP2

            using (ITransaction tx = s.BeginTransaction())
            {
                // Each test gets its own GUID, evaluated per row as for PERSON.
                String sql = $"UPDATE \"Test\" SET TESTID_TEMP=GEN_UUID();";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                foreach (String table in arr2)
                {
                    // Each row takes its test's new value by matching the old TEST against the old
                    // TESTID. Rows with no matching test get NULL.
                    sql = $"UPDATE {table} C SET C.TEST_TEMP=( SELECT M.TESTID_TEMP FROM \"Test\" M WHERE C.TEST = M.TESTID);";

                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                }

                tx.Commit();
            }

            #endregion

            #region STEP3

            foreach (String table in arr2)
            {
                using (ITransaction tx = s.BeginTransaction())
                {
                    // Old TEST columns go first, one commit per table, before "Test".TESTID is
                    // dropped in step four.
                    String sql = $"ALTER TABLE {table} DROP TEST;";

                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                    tx.Commit();
                }
            }

            #endregion

            #region STEP4

            using (ITransaction tx = s.BeginTransaction())
            {
                String sql = $"ALTER TABLE \"Test\" DROP TESTID;";

                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            #endregion

            #region STEP5

            using (ITransaction tx = s.BeginTransaction())
            {
                // The recreated TESTID is filled from TESTID_TEMP in step six, in a separate
                // commit.
                String sql = $"ALTER TABLE \"Test\" ADD TESTID CHAR(16) CHARACTER SET OCTETS DEFAULT x'00000000000000000000000000000000' NOT NULL;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            #endregion

            #region STEP6

            using (ITransaction tx = s.BeginTransaction())
            {
                String sql = $"UPDATE \"Test\" SET TESTID = TESTID_TEMP;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            #endregion

            #region STEP7

            using (ITransaction tx = s.BeginTransaction())
            {
                string sql = $"ALTER TABLE \"Test\" DROP TESTID_TEMP;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                sql = $"ALTER TABLE \"Test\" ALTER COLUMN TESTID POSITION 1;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            #endregion

            #region STEP8

            // The TEST column is re-added, filled from TEST_TEMP and cleaned up in three commits
            // per table, mirroring the person step eight.
            foreach (String table in arr2)
            {
                using (ITransaction tx = s.BeginTransaction())
                {
                    String sql = $"ALTER TABLE {table} ADD TEST CHAR(16) CHARACTER SET OCTETS;";

                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                    tx.Commit();
                }

                using (ITransaction tx = s.BeginTransaction())
                {
                    String sql = $"UPDATE {table} SET TEST = TEST_TEMP;";

                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                    tx.Commit();
                }

                using (ITransaction tx = s.BeginTransaction())
                {
                    String sql = $"ALTER TABLE {table} DROP TEST_TEMP;";

                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                    tx.Commit();
                }
            }

            #endregion

            s.Close();
        }

        #region STEP9

        // As for PERSON, the primary key comes last in a fresh session, once TESTID holds unique
        // values.
        using (ISession s = NHibernateHelper.GetSession())
        {
            using (ITransaction tx = s.BeginTransaction())
            {
                String sql = $"ALTER TABLE \"Test\" ADD PRIMARY KEY(TESTID);";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            s.Close();
        }

        #endregion

        #region RESULT IDS

        // This is every entry of arr2 except the last, TESTDATA. With 13 entries, Take(12) keeps
        // ADVANCEDTESTRESULT through POLINGTESTRESULT. Each kept table has an ID column named
        // after the table plus "ID".
        var arr3 = arr2.Take(arr2.Length - 1).ToArray();

        #region STEP1

        using (ISession s = NHibernateHelper.GetSession())
        {
            foreach (String table in arr3)
            {
                #region STEP 1st

                using (ITransaction tx = s.BeginTransaction())
                {
                    String sql;
                    // The table name decides which ID column is dropped. RUNNINGECONOMYTESTRESULT
                    // is the only one whose dropped column is named differently and the only one
                    // checked for existence first.
                    if (table == "JUMPTESTRESULT")
                    {
                        sql = $"ALTER TABLE {table} DROP JUMPTESTRESULTID;";
                        var query = s.CreateSQLQuery(sql).ExecuteUpdate();
                    }
                    else if (table == "RUNNINGECONOMYTESTRESULT")
                    {
                        // PSQL cannot run DDL directly, so the ALTER is wrapped in EXECUTE
                        // STATEMENT inside an EXECUTE BLOCK. The RDB$RELATION_FIELDS lookup drops
                        // TREADMILLTESTRESULTID only if that column exists, so a database without
                        // it passes this step. RUNNINGECONOMYTESTRESULTID itself is not dropped
                        // here.
                        sql = $"EXECUTE BLOCK AS BEGIN IF(EXISTS(select 1 from RDB$RELATION_FIELDS rf where rf.RDB$RELATION_NAME = '{table}' and rf.RDB$FIELD_NAME = 'TREADMILLTESTRESULTID')) THEN EXECUTE STATEMENT 'ALTER TABLE {table} DROP TREADMILLTESTRESULTID'; END";
                        var query = s.CreateSQLQuery(sql).ExecuteUpdate();
                    }
                    else
                    {
                        // In the general case the column named table plus "ID" is dropped; for
                        // example, SPEEDTESTRESULT loses SPEEDTESTRESULTID. This throws if that
                        // column is missing.
                        sql = $"ALTER TABLE {table} DROP {table + "ID"};";
                        var query = s.CreateSQLQuery(sql).ExecuteUpdate();
                    }

                    tx.Commit();
                }

                #endregion
            }

            s.Close();
        }
        #endregion

        #region STEP2

        // The ID columns are added back in a new session, once every drop has committed.
        using (ISession s = NHibernateHelper.GetSession())
        {
            foreach (String table in arr3)
            {
                #region STEP 2nd

                using (ITransaction tx = s.BeginTransaction())
                {
                    // The ADD runs only when the system table shows the column is absent. A table
                    // that kept its ID column, such as RUNNINGECONOMYTESTRESULT, is left with it.
                    // Existing values are still overwritten by the UPDATE below.
                    string sql = $"EXECUTE BLOCK AS BEGIN IF(NOT EXISTS(select 1 from RDB$RELATION_FIELDS rf where rf.RDB$RELATION_NAME = '{table}' and rf.RDB$FIELD_NAME = '{table + "ID"}')) THEN EXECUTE STATEMENT 'ALTER TABLE {table} ADD {table + "ID"} CHAR(16) CHARACTER SET OCTETS DEFAULT x''00000000000000000000000000000000'' NOT NULL'; END";
                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                    // A new column lands at the end, so it is moved to the first position,
                    // matching the PERSON and "Test" keys.
                    sql = $"ALTER TABLE {table} ALTER COLUMN {table + "ID"} POSITION 1;";
                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                    tx.Commit();
                }

                using (ITransaction tx = s.BeginTransaction())
                {
                    // Every result row gets a fresh GUID. No other table's column is rewritten to
                    // follow these new values.
                    string sql = $"UPDATE {table} SET {table + "ID"}=GEN_UUID();";
                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                    tx.Commit();
                }
                #endregion
            }

            s.Close();
        }
        #endregion

        // Completion is recorded through EmergencySave before the main view is asked, through the
        // event aggregator on the UI thread, to restart the application.
        var systemSettings = IoC.Get<ISystemSettings>();
        systemSettings.UpdatedToGuid = true;
        NHibernateHelper.EmergencySave(systemSettings);

        message2 = new MessageForMainView(MessageActions.RestartApplication);
        IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(message2);

        #endregion
    }

    /// <summary>
    /// Runs the same procedure as StartUpdate but with INTEGER keys drawn from HIBERNATE_SEQUENCE.
    /// It returns true only when dropping the CHARNN domain failed; any other failing statement
    /// throws instead. Unlike StartUpdate, it publishes no restart message.
    /// </summary>
    public static Boolean UniversalIdUpdate()
    {
        // This is set only in the DROP DOMAIN handler below.
        Boolean failed = false;
        #region PERSON

        var arr = new String[] { "\"Test\"", "SPORT", "QUESTIONNAIRE", "\"Person_Group\"", "PERSONPROTOCOL", "INJURY",
            "EMGNORMALIZATION", "BIOMETRICS", "BIOFEEDBACK", "DSTPOSITION" };

        using (ISession s = NHibernateHelper.GetSession())
        {
            #region STEP1

            using (ITransaction tx = s.BeginTransaction())
            {
                // The person temporary key is declared NOT NULL here, unlike the nullable child
                // temp columns added below. Firebird 3 and later add a NOT NULL column to a table
                // with rows only with a default, as do the key columns added below; step two
                // overwrites it.
                String sql = $"ALTER TABLE PERSON ADD PERSONID_TEMP INTEGER DEFAULT 0 NOT NULL;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                foreach (string item in arr)
                {
                    sql = $"ALTER TABLE {item} ADD PERSON_TEMP INTEGER;";
                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                }

                tx.Commit();
            }

            #endregion

            #region STEP2

            using (ITransaction tx = s.BeginTransaction())
            {
                // GEN_ID(HIBERNATE_SEQUENCE,1) advances the shared sequence once per row. With the
                // sequence at 100 and three persons, they get 101, 102 and 103 in whatever order
                // the update visits the rows. Tests and result rows later continue from where
                // persons stopped, so the new ids are distinct across all these tables.
                string sql = $"UPDATE PERSON SET PERSONID_TEMP=GEN_ID(HIBERNATE_SEQUENCE,1);";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                foreach (String table in arr)
                {
                    if (table == "\"Person_Group\"")
                    {
                        // Each child finds its person by the old key and takes the new integer.
                        // Unmatched or NULL references become NULL.
                        sql = $"UPDATE {table} C SET C.PERSON_TEMP=( SELECT M.PERSONID_TEMP FROM PERSON M WHERE C.\"Person\" = M.PERSONID);";
                    }
                    else
                    {
                        sql = $"UPDATE {table} C SET C.PERSON_TEMP=( SELECT M.PERSONID_TEMP FROM PERSON M WHERE C.PERSON = M.PERSONID);";
                    }
                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                }

                tx.Commit();
            }

            #endregion

            #region STEP3

            // Old PERSON columns are dropped one table per commit before PERSONID goes in step
            // four.
            foreach (String table in arr)
            {

                using (ITransaction tx = s.BeginTransaction())
                {
                    if (table == "\"Person_Group\"")
                    {
                        String sql = $"ALTER TABLE {table} DROP \"Person\";";

                        _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                    }
                    else
                    {
                        String sql = $"ALTER TABLE {table} DROP PERSON;";

                        _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                    }

                    tx.Commit();
                }
            }

            #endregion

            #region STEP4

            using (ITransaction tx = s.BeginTransaction())
            {
                String sql = $"ALTER TABLE PERSON DROP PERSONID;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }
            #endregion

            #region STEP5

            using (ITransaction tx = s.BeginTransaction())
            {
                // This is the integer replacement for the dropped key. Step six fills it from
                // PERSONID_TEMP in a later commit.
                String sql = $"ALTER TABLE PERSON ADD PERSONID INTEGER DEFAULT 0 NOT NULL;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            #endregion

            #region STEP6

            using (ITransaction tx = s.BeginTransaction())
            {
                string sql = $"UPDATE PERSON SET PERSONID = PERSONID_TEMP;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            #endregion

            #region STEP7

            using (ITransaction tx = s.BeginTransaction())
            {
                string sql = $"ALTER TABLE PERSON DROP PERSONID_TEMP;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                sql = $"ALTER TABLE PERSON ALTER COLUMN PERSONID POSITION 1;";
                // The key is moved back to the first column, since ADD put it last.
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            #endregion

            #region STEP8

            // Each child table gets a nullable INTEGER reference, so rows left NULL in step two
            // stay NULL. Each change commits before the next statement uses it.
            foreach (String table in arr)
            {
                using (ITransaction tx = s.BeginTransaction())
                {
                    if (table == "\"Person_Group\"")
                    {
                        String sql = $"ALTER TABLE {table} ADD \"Person\" INTEGER;";
                        _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                    }
                    else
                    {
                        String sql = $"ALTER TABLE {table} ADD PERSON INTEGER;";
                        _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                    }

                    tx.Commit();
                }

                using (ITransaction tx = s.BeginTransaction())
                {
                    if (table == "\"Person_Group\"")
                    {
                        String sql = $"UPDATE {table} SET \"Person\" = PERSON_TEMP;";
                        _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                    }
                    else
                    {
                        String sql = $"UPDATE {table} SET PERSON = PERSON_TEMP;";
                        _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                    }

                    tx.Commit();
                }

                using (ITransaction tx = s.BeginTransaction())
                {
                    String sql = $"ALTER TABLE {table} DROP PERSON_TEMP;";
                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                    tx.Commit();
                }

            }

            #endregion

            s.Close();
        }

        #region STEP9

        // The primary key is added in its own session after every column change has committed.
        using (ISession s = NHibernateHelper.GetSession())
        {

            using (ITransaction tx = s.BeginTransaction())
            {
                String sql = $"ALTER TABLE PERSON ADD PRIMARY KEY(PERSONID);";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            s.Close();
        }

        #endregion

        #endregion

        var arr2 = new String[] { "ADVANCEDTESTRESULT", "DYNAMICSTRENGTHTESTRESULT", "GAITPHASESTESTRESULT", "ISOMETRICSTRENGTHTESTRESULT",
            "JOINTFLEXIBILITYTESTRESULT", "JUMPTESTRESULT", "MANUALTESTRESULT", "POSTURALSWAYTESTRESULT",
            "RUNNINGECONOMYTESTRESULT",
            "SPEEDTESTRESULT", "TAPPINGTESTRESULT", "POLINGTESTRESULT",
            "TESTDATA" };

        using (ISession s = NHibernateHelper.GetSession())
        {
            #region STEP1

            using (ITransaction tx = s.BeginTransaction())
            {
                String sql = $"ALTER TABLE \"Test\" ADD TESTID_TEMP INTEGER;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                foreach (string item in arr2)
                {
                    sql = $"ALTER TABLE {item} ADD TEST_TEMP INTEGER;";
                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                }

                tx.Commit();
            }

            #endregion

            #region STEP2

            using (ITransaction tx = s.BeginTransaction())
            {
                // "Test" rows draw the next values from the same sequence, continuing after the
                // persons.
                String sql = $"UPDATE \"Test\" SET TESTID_TEMP=GEN_ID(HIBERNATE_SEQUENCE,1);";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                foreach (String table in arr2)
                {
                    // This matches each result row on the old TEST and TESTID pair to copy the
                    // test's new integer.
                    sql = $"UPDATE {table} C SET C.TEST_TEMP=( SELECT M.TESTID_TEMP FROM \"Test\" M WHERE C.TEST = M.TESTID);";

                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                }

                tx.Commit();
            }

            #endregion

            #region STEP3

            // The old TEST columns are removed before "Test".TESTID is dropped.
            foreach (String table in arr2)
            {
                using (ITransaction tx = s.BeginTransaction())
                {
                    String sql = $"ALTER TABLE {table} DROP TEST;";

                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                    tx.Commit();
                }
            }

            #endregion

            #region STEP4

            using (ITransaction tx = s.BeginTransaction())
            {
                String sql = $"ALTER TABLE \"Test\" DROP TESTID;";

                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            #endregion

            #region STEP5

            using (ITransaction tx = s.BeginTransaction())
            {
                // The integer TESTID is filled from TESTID_TEMP in step six.
                String sql = $"ALTER TABLE \"Test\" ADD TESTID INTEGER DEFAULT 0 NOT NULL;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            #endregion

            #region STEP6

            using (ITransaction tx = s.BeginTransaction())
            {
                String sql = $"UPDATE \"Test\" SET TESTID = TESTID_TEMP;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            #endregion

            #region STEP7

            using (ITransaction tx = s.BeginTransaction())
            {
                string sql = $"ALTER TABLE \"Test\" DROP TESTID_TEMP;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                sql = $"ALTER TABLE \"Test\" ALTER COLUMN TESTID POSITION 1;";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            #endregion

            #region STEP8

            // For each table, the TEST column is re-added, copied from TEST_TEMP and the temp
            // column dropped, each in its own commit.
            foreach (String table in arr2)
            {
                using (ITransaction tx = s.BeginTransaction())
                {
                    String sql = $"ALTER TABLE {table} ADD TEST INTEGER;";

                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                    tx.Commit();
                }

                using (ITransaction tx = s.BeginTransaction())
                {
                    String sql = $"UPDATE {table} SET TEST = TEST_TEMP;";

                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                    tx.Commit();
                }

                using (ITransaction tx = s.BeginTransaction())
                {
                    String sql = $"ALTER TABLE {table} DROP TEST_TEMP;";

                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                    tx.Commit();
                }
            }

            #endregion

            s.Close();
        }

        #region STEP9

        // The primary key on TESTID is added last, in a fresh session.
        using (ISession s = NHibernateHelper.GetSession())
        {
            using (ITransaction tx = s.BeginTransaction())
            {
                String sql = $"ALTER TABLE \"Test\" ADD PRIMARY KEY(TESTID);";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            s.Close();
        }

        #endregion

        #region RESULT IDS

        // These are the result tables only, without TESTDATA, as in StartUpdate.
        var arr3 = arr2.Take(arr2.Length - 1).ToArray();

        #region STEP1

        using (ISession s = NHibernateHelper.GetSession())
        {
            foreach (String table in arr3)
            {
                #region STEP 1st

                using (ITransaction tx = s.BeginTransaction())
                {
                    // Unlike StartUpdate, every result table, including RUNNINGECONOMYTESTRESULT,
                    // drops its table-plus-ID column unconditionally. A missing column therefore
                    // throws here.
                    String sql = $"ALTER TABLE {table} DROP {table + "ID"};";
                    var query = s.CreateSQLQuery(sql).ExecuteUpdate();

                    tx.Commit();
                }

                #endregion
            }

            s.Close();
        }
        #endregion

        if (IoC.Get<ISystemSettings>().Version.CompareTo(new global::System.Version(10, 5, 57, 0)) >= 0)
        {
            #region STEP2

            using (ISession s = NHibernateHelper.GetSession())
            {
                // A failure here is logged and recorded in failed instead of thrown. The result ID
                // columns are therefore still rebuilt below.
                try
                {
                    using (ITransaction tx = s.BeginTransaction())
                    {
                        string sql = $"DROP DOMAIN CHARNN";
                        _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                        tx.Commit();
                    }
                }
                catch (Exception ex)
                {
                    IoC.Get<ILogger>().FatalFormat("Failed to DROP DOMAIN CHARNN");
                    IoC.Get<ILogger>().FatalFormat(ex.Message);
                    failed = true;
                }

                s.Close();
            }

            #endregion
        }

        #region STEP3

        // The integer ID columns are added back in a new session after all drops have committed.
        using (ISession s = NHibernateHelper.GetSession())
        {
            foreach (String table in arr3)
            {
                #region STEP 3rd

                using (ITransaction tx = s.BeginTransaction())
                {
                    // The guarded ADD runs only when RDB$RELATION_FIELDS shows no such column. The
                    // EXECUTE STATEMENT wrapper is needed because DDL cannot appear directly in an
                    // EXECUTE BLOCK.
                    string sql = $"EXECUTE BLOCK AS BEGIN IF(NOT EXISTS(select 1 from RDB$RELATION_FIELDS rf where rf.RDB$RELATION_NAME = '{table}' and rf.RDB$FIELD_NAME = '{table + "ID"}')) THEN EXECUTE STATEMENT 'ALTER TABLE {table} ADD {table + "ID"} INTEGER DEFAULT 0 NOT NULL'; END";
                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                    sql = $"ALTER TABLE {table} ALTER COLUMN {table + "ID"} POSITION 1;";
                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                    tx.Commit();
                }

                using (ITransaction tx = s.BeginTransaction())
                {
                    // Each result row takes the next sequence value. If the sequence stood at 500,
                    // a table with two rows gets 501 and 502, and the next table starts at 503.
                    string sql = $"UPDATE {table} SET {table + "ID"}=GEN_ID(HIBERNATE_SEQUENCE,1);";
                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                    tx.Commit();
                }
                #endregion
            }

            s.Close();
        }

        // UpdatedUniversalId is saved even when failed is true. Callers learn of the domain
        // failure only from the return value.
        var systemSettings = IoC.Get<ISystemSettings>();
        systemSettings.UpdatedUniversalId = true;
        NHibernateHelper.EmergencySave(systemSettings);

        #endregion

        #endregion

        return failed;
    }

    /// <summary>
    /// Rebuilds only JUMPTESTRESULT's key. The current JUMPTESTRESULTID is replaced by an INT
    /// column holding the JUMPTESTDATAID values, JUMPTESTDATAID is dropped, and the new column
    /// becomes the primary key in first position. Each statement group runs in its own session and
    /// commit. The method then marks both conversions done and requests a restart.
    /// </summary>
    public static void TransitionUpdate()
    {
        #region JUMP

        using (ISession s = NHibernateHelper.GetSession())
        {
            using (ITransaction tx = s.BeginTransaction())
            {
                String sql = $"ALTER TABLE JUMPTESTRESULT DROP JUMPTESTRESULTID;";
                var query = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            s.Close();
        }

        using (ISession s = NHibernateHelper.GetSession())
        {
            using (ITransaction tx = s.BeginTransaction())
            {
                // The new column is added before any value is copied into it; the next session
                // fills it.
                String sql = $"ALTER TABLE JUMPTESTRESULT ADD JUMPTESTRESULTID INT NOT NULL;";
                var query = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            s.Close();
        }

        using (ISession s = NHibernateHelper.GetSession())
        {
            using (ITransaction tx = s.BeginTransaction())
            {
                // Ids are copied rather than generated. JUMPTESTDATAID must therefore already hold
                // unique, non-null values, or adding the primary key next will fail.
                String sql = $"UPDATE JUMPTESTRESULT SET JUMPTESTRESULTID = JUMPTESTDATAID;";
                var query = s.CreateSQLQuery(sql).ExecuteUpdate();

                sql = $"ALTER TABLE JUMPTESTRESULT DROP JUMPTESTDATAID;";
                query = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            s.Close();
        }

        using (ISession s = NHibernateHelper.GetSession())
        {
            using (ITransaction tx = s.BeginTransaction())
            {
                // The primary key is added only after the copy and the drop of JUMPTESTDATAID have
                // committed.
                String sql = $"ALTER TABLE JUMPTESTRESULT ADD PRIMARY KEY (JUMPTESTRESULTID);";
                var query = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            s.Close();
        }

        using (ISession s = NHibernateHelper.GetSession())
        {
            using (ITransaction tx = s.BeginTransaction())
            {
                // ADD placed the column last, so it is moved back to the front.
                String sql = $"ALTER TABLE JUMPTESTRESULT ALTER COLUMN JUMPTESTRESULTID POSITION 1;";
                var query = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            s.Close();
        }

        #endregion

        // Both flags are set together and saved through EmergencySave.
        var systemSettings = IoC.Get<ISystemSettings>();
        systemSettings.UpdatedToGuid = true;
        systemSettings.UpdatedUniversalId = true;
        NHibernateHelper.EmergencySave(systemSettings);

        // The two false arguments travel with the restart request; their meaning is set by whoever
        // handles MessageForMainView.
        var message2 = new MessageForMainView(MessageActions.RestartApplication, new object[] { false, false });
        IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(message2);
    }

    /// <summary>
    /// Folds sPerson into fPerson. Every dependent row pointing at sPerson is re-pointed to fPerson
    /// in one transaction, sPerson is deleted, and fPerson is restored, cleaned of duplicate
    /// biometrics and persisted. sPerson's tests are captured before the re-pointing so they can be
    /// restored afterwards.
    /// </summary>
    public static void MergePerson(IPerson fPerson, IPerson sPerson)
    {
        // Both ids are read before any change, so every statement below uses the keys as they are
        // on entry.
        var fPersonid = fPerson.PersonId;
        Int32 sPersonid = sPerson.PersonId;

        var converter = new LittleEndianGuidConverter();

        // These are the same dependent tables as in the update routines. All the updates share one
        // transaction, so either every table is re-pointed or, if a statement throws before
        // Commit, none is.
        var arr = new String[] { "\"Test\"", "SPORT", "QUESTIONNAIRE", "\"Person_Group\"", "PERSONPROTOCOL", "INJURY",
            "EMGNORMALIZATION", "BIOMETRICS", "DSTPOSITION", "BIOFEEDBACK" };

        List<ITestBase>? selectedTests = null;

        using (ISession s = NHibernateHelper.GetSession())
        {
            using (ITransaction tx = s.BeginTransaction())
            {
                String sql = String.Empty;
                foreach (String table in arr)
                {
                    if (table == "\"Person_Group\"")
                    {
                        // Person_Group is matched on its quoted "Person" column; the other tables
                        // use PERSON.
                        sql = $"UPDATE {table} SET {table}.\"Person\"='{fPersonid}' WHERE {table}.\"Person\"='{sPersonid}'";
                    }
                    else
                    {
                        if (table == "\"Test\"")
                        {
                            // sPerson's tests are fetched when the loop reaches "Test", just
                            // before that table's rows are re-pointed to fPerson.
                            selectedTests = IoC.Get<IAppDataManager>().GetAllTests<IPerson>(RepAccessOptions.ByPerson, new List<IPerson> { sPerson });
                        }

                        sql = $"UPDATE {table} SET {table}.PERSON='{fPersonid}' WHERE {table}.PERSON='{sPersonid}'";
                    }

                    _ = s.CreateSQLQuery(sql).ExecuteUpdate();
                }

                tx.Commit();
            }

            s.Close();
        }

        using (ISession s = NHibernateHelper.GetSession())
        {
            using (ITransaction tx = s.BeginTransaction())
            {
                // The delete runs only after the re-pointing has committed, so none of the listed
                // tables still refers to sPerson.
                String sql = $"DELETE FROM PERSON WHERE PERSONID='{sPersonid}'";
                _ = s.CreateSQLQuery(sql).ExecuteUpdate();

                tx.Commit();
            }

            s.Close();
        }

        IAppDataManager dataManager = IoC.Get<IAppDataManager>();
        // Restore is called after both database changes have committed, before fPerson's
        // biometrics are read below.
        IoC.Get<IAppDataManager>().Restore(fPerson);

        // Keeps one biometrics entry per calendar date and weight. Two records on the same day
        // with weight 70 collapse to the first one seen, while 70 and 71 on that day both stay.
        // Time of day is ignored because only DateAndTime.Date is compared.
        List<IBiometrics> SelectedBiometrics = fPerson.Biometrics.ToList()
            .GroupBy(b => new { Date = b.DateAndTime.Date, Weight = b.Weight })
            .Select(gr => gr.First()).ToList();

        // The collection is cleared and refilled rather than replaced, so fPerson keeps the same
        // Biometrics object.
        fPerson.Biometrics.Clear();
        fPerson.Biometrics.AddRange(SelectedBiometrics);

        // The merged person has tests if either person had any.
        fPerson.HasTests = fPerson.HasTests || sPerson.HasTests;

        // A zero LocalId is taken from sPerson when that value is positive, otherwise from the
        // current tick count. For example, fPerson 0 and sPerson 42 gives 42; both 0 gives
        // DateTime.Now.Ticks.
        if (fPerson.LocalId == 0)
        {
            fPerson.LocalId = sPerson.LocalId > 0 ? sPerson.LocalId : DateTime.Now.Ticks;
        }

        // fPerson is persisted before sPerson's former tests are restored.
        dataManager.Persist(fPerson);

        // Each test captured before the merge is passed to Restore. A null result from the lookup
        // or an empty list skips this step.
        if (selectedTests != null)
        {
            if (selectedTests.Any())
            {
                foreach (ITestBase test in selectedTests)
                {
                    dataManager.Restore(test);
                }
            }
        }
    }
}
