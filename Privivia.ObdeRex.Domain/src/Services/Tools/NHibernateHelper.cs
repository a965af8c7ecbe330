/*
 * Builds and caches one NHibernate session factory for an embedded Firebird database and hands out
 * short-lived sessions for simple queries and writes. The database path comes from an XML file
 * named in the application settings, with a default file under the common application data folder
 * as fallback. The static FluentConfig builder gets that path and every entity map just before the
 * factory is built on first use through the SessionFactory property. Setting SchemaNeedsUpdate
 * before that first use makes the build run an NHibernate schema update and makes GetSession
 * update sequence generators once. The static _sessionFactory field is shared by every method:
 * GetSessionWithoutMapping replaces it with a factory that has no mappings, and
 * CloseSessionFactory clears it so the next session rebuilds it. Most helpers open their own
 * session, run one query or write and dispose it, so the entities they return are detached.
 */
using Castle.Core.Logging;
using Caliburn.Micro;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using FirebirdSql.Data.FirebirdClient;
using System.IO;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Helpers;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Cfg.Loquacious;
using NHibernate.Criterion;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Tool.hbm2ddl;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Mappings.Common;
using Privivia.ObdeRex.Domain.Mappings.Instructions;
using Privivia.ObdeRex.Domain.Mappings.Person;
using Privivia.ObdeRex.Domain.Mappings.Protocol;
using Privivia.ObdeRex.Domain.Mappings.Qualifications;
using Privivia.ObdeRex.Domain.Mappings.System;
using Privivia.ObdeRex.Domain.Mappings.Template;
using Privivia.ObdeRex.Domain.Mappings.TestResults;
using Privivia.ObdeRex.Domain.Mappings.Tests;
using Privivia.ObdeRex.Domain.Mappings.Units;
using System;
using System.Configuration;
using Configuration = NHibernate.Cfg.Configuration;
using System.IO;
using System.Linq;

namespace Privivia.ObdeRex.Domain.Services.Tools
{
    /// <summary>
    ///     https://springframework.svn.sourceforge.net/svnroot/springframework/trunk/applications/spring-reference-application/NHibernateHelper.cs
    /// </summary>
    public class NHibernateHelper
    {
        #region

        /// <summary>
        /// Holds the Firebird settings most recently applied by SetupFluentConfig; in the shown
        /// code it is only assigned there, once for each build of the mapped factory.
        /// </summary>
        private static FirebirdConfiguration _fbConfig;

        /// <summary>
        /// Shared builder with every entity map and no database yet; SetupFluentConfig supplies the
        /// database just before each build. Create, SkipCreation and UpdateOnCreation repeat this
        /// same map list in their own builders, so a map added here must also be added there for
        /// those factories to know the entity.
        /// </summary>
        private static readonly FluentConfiguration FluentConfig = Fluently.Configure()
            .Mappings(m => m.FluentMappings.Conventions.Add<InterfaceAssociationConvention>())
            .Mappings(m => m.FluentMappings.Add<BiofeedbackMap>())
            .Mappings(m => m.FluentMappings.Add<BiometricsMap>())
            .Mappings(m => m.FluentMappings.Add<CountryMap>())
            .Mappings(m => m.FluentMappings.Add<GroupMap>())
            .Mappings(m => m.FluentMappings.Add<InjuryMap>())
            .Mappings(m => m.FluentMappings.Add<LanguageMap>())
            .Mappings(m => m.FluentMappings.Add<MediaMap>())
            .Mappings(m => m.FluentMappings.Add<MuscleGroupMap>())
            .Mappings(m => m.FluentMappings.Add<MuscleMap>())
            .Mappings(m => m.FluentMappings.Add<SportMap>())
            .Mappings(m => m.FluentMappings.Add<SportTypeMap>())
            .Mappings(m => m.FluentMappings.Add<InstructionComponentMap>())
            .Mappings(m => m.FluentMappings.Add<InstructionMap>())
            .Mappings(m => m.FluentMappings.Add<PersonMap>())
            .Mappings(m => m.FluentMappings.Add<PersonProtocolMap>())
            .Mappings(m => m.FluentMappings.Add<ProtocolGroupMap>())
            .Mappings(m => m.FluentMappings.Add<ProtocolMap>())
            .Mappings(m => m.FluentMappings.Add<ProtocolStepMap>())
            .Mappings(m => m.FluentMappings.Add<ProtocolStepTypeMap>())
            .Mappings(m => m.FluentMappings.Add<QualificationMap>())
            .Mappings(m => m.FluentMappings.Add<MiscServiceMap>())
            .Mappings(m => m.FluentMappings.Add<SettingsMap>())
            .Mappings(m => m.FluentMappings.Add<CombinedTemplateUnitMap>())
            .Mappings(m => m.FluentMappings.Add<DataGraphMap>())
            .Mappings(m => m.FluentMappings.Add<DstPositionMap>())
            .Mappings(m => m.FluentMappings.Add<EmgNormalizationMap>())
            .Mappings(m => m.FluentMappings.Add<ManualTestPropertyMap>())
            .Mappings(m => m.FluentMappings.Add<NoiseLevelMap>())
            .Mappings(m => m.FluentMappings.Add<PropertyOfInterestMap>())
            .Mappings(m => m.FluentMappings.Add<TemplateGroupMap>())
            .Mappings(m => m.FluentMappings.Add<TemplateMap>())
            .Mappings(m => m.FluentMappings.Add<TemplateProtocolStepMap>())
            .Mappings(m => m.FluentMappings.Add<TemplateUnitMap>())
            .Mappings(m => m.FluentMappings.Add<AdvancedTestResultMap>())
            .Mappings(m => m.FluentMappings.Add<ContactTimeTestResultMap>())
            .Mappings(m => m.FluentMappings.Add<DynamicStrengthTestResultMap>())
            .Mappings(m => m.FluentMappings.Add<GaitPhasesTestResultMap>())
            .Mappings(m => m.FluentMappings.Add<IsometricStrengthTestResultMap>())
            .Mappings(m => m.FluentMappings.Add<JointFlexibilityTestResultMap>())
            .Mappings(m => m.FluentMappings.Add<JumpTestResultMap>())
            .Mappings(m => m.FluentMappings.Add<ManualTestResultMap>())
            .Mappings(m => m.FluentMappings.Add<PolingTestResultMap>())
            .Mappings(m => m.FluentMappings.Add<PosturalSwayTestResultMap>())
            .Mappings(m => m.FluentMappings.Add<RunningEconomyTestResultMap>())
            .Mappings(m => m.FluentMappings.Add<SpeedTestResultMap>())
            .Mappings(m => m.FluentMappings.Add<TappingTestResultMap>())
            .Mappings(m => m.FluentMappings.Add<AdvancedTestMap>())
            .Mappings(m => m.FluentMappings.Add<ContactTimeTestMap>())
            .Mappings(m => m.FluentMappings.Add<DynamicStrengthTestMap>())
            .Mappings(m => m.FluentMappings.Add<GaitPhasesTestMap>())
            .Mappings(m => m.FluentMappings.Add<IsometricStrengthTestMap>())
            .Mappings(m => m.FluentMappings.Add<JointFlexibilityTestMap>())
            .Mappings(m => m.FluentMappings.Add<JumpTestMap>())
            .Mappings(m => m.FluentMappings.Add<ManualTestMap>())
            .Mappings(m => m.FluentMappings.Add<MultiTestDataMap>())
            .Mappings(m => m.FluentMappings.Add<PolingTestMap>())
            .Mappings(m => m.FluentMappings.Add<PosturalSwayTestMap>())
            .Mappings(m => m.FluentMappings.Add<PvmTestMap>())
            .Mappings(m => m.FluentMappings.Add<RunningEconomyTestMap>())
            .Mappings(m => m.FluentMappings.Add<SpeedTestMap>())
            .Mappings(m => m.FluentMappings.Add<TappingTestMap>())
            .Mappings(m => m.FluentMappings.Add<TestBaseMap>())
            .Mappings(m => m.FluentMappings.Add<TestConditionMap>())
            .Mappings(m => m.FluentMappings.Add<TestDataMap>())
            .Mappings(m => m.FluentMappings.Add<TestParameterMap>())
            .Mappings(m => m.FluentMappings.Add<TestTriggerMap>())
            .Mappings(m => m.FluentMappings.Add<TestTypeGroupMap>())
            .Mappings(m => m.FluentMappings.Add<TestTypeMap>())
            .Mappings(m => m.FluentMappings.Add<BasicMap>())
            .Mappings(m => m.FluentMappings.Add<CombinedUnitTypeMap>())
            .Mappings(m => m.FluentMappings.Add<DsuLiteMap>())
            .Mappings(m => m.FluentMappings.Add<DsuMap>())
            .Mappings(m => m.FluentMappings.Add<DynaSpeedUnitMap>())
            .Mappings(m => m.FluentMappings.Add<EgmDualUnitMap>())
            .Mappings(m => m.FluentMappings.Add<EmgDualUnitMap>())
            .Mappings(m => m.FluentMappings.Add<EncoderUnitMap>())
            .Mappings(m => m.FluentMappings.Add<FcwUnitMap>())
            .Mappings(m => m.FluentMappings.Add<FingerStrengthUnitMap>())
            .Mappings(m => m.FluentMappings.Add<ForcePlateUnitMap>())
            .Mappings(m => m.FluentMappings.Add<ForceUnitMap>())
            .Mappings(m => m.FluentMappings.Add<ImuUnitMap>())
            .Mappings(m => m.FluentMappings.Add<IrMatUnitMap>())
            .Mappings(m => m.FluentMappings.Add<LaserUnitMap>())
            .Mappings(m => m.FluentMappings.Add<LixMap>())
            .Mappings(m => m.FluentMappings.Add<PhotocellLegacyUnitMap>())
            .Mappings(m => m.FluentMappings.Add<PhotocellUnitMap>())
            .Mappings(m => m.FluentMappings.Add<PvmUnitMap>())
            .Mappings(m => m.FluentMappings.Add<RfHostMap>())
            .Mappings(m => m.FluentMappings.Add<SdiMap>())
            .Mappings(m => m.FluentMappings.Add<StartSprintUnitMap>())
            .Mappings(m => m.FluentMappings.Add<TappingPadUnitMap>())
            .Mappings(m => m.FluentMappings.Add<TriggerUnitMap>())
            .Mappings(m => m.FluentMappings.Add<UnitMap>())
            .Mappings(m => m.FluentMappings.Add<UnitPropertyMap>())
            .Mappings(m => m.FluentMappings.Add<UnitTypeMap>());


        /// <summary>
        /// Set to true before the first session is requested to have the factory build apply a
        /// schema update and GetSession update sequence generators. The SessionFactory getter
        /// clears it only in the branch where it builds the factory. If the factory already exists
        /// when this is set, no schema update runs, and every GetSession call keeps calling
        /// UpdateSequenceGenerators until the flag is cleared.
        /// </summary>
        public static bool SchemaNeedsUpdate = false;

        /// <summary>
        ///     The session factory.
        /// </summary>
        private static ISessionFactory _sessionFactory;

        /// <summary>
        /// Lazily builds the mapped factory and caches it in _sessionFactory; later reads return
        /// whatever factory is cached, including the mapping-less one from
        /// CreateSessionFactoryWithoutMapping.
        /// </summary>
        private static ISessionFactory SessionFactory
        {
            get
            {
                // Schema-update branch, taken only when nothing is built yet and an update was
                // requested; because it assigns _sessionFactory, the plain branch below is then
                // skipped.
                if (_sessionFactory == null && SchemaNeedsUpdate)
                {
                    // Resolving the logger through the Caliburn.Micro IoC container means that
                    // container has to be configured before the first session is requested.
                    var logger = IoC.Get<ILogger>();
                    logger.Debug($"[NHibernateHelper.SessionFactory] > 1");
                    // The connection string is read at build time, not at type load, so a changed
                    // database path takes effect on the next build after CloseSessionFactory.
                    SetupFluentConfig();
                    // The built NHibernate Configuration is handed to
                    // UpdateSchema, which alters the tables to match the maps before the factory
                    // is created; the alteration runs for this build only.
                    var configuration = FluentConfig.BuildConfiguration();
                    UpdateSchema(configuration);
                    _sessionFactory = configuration.BuildSessionFactory();
                    // Cleared only after a successful build; if building throws, the flag stays
                    // true and the next access tries the update again.
                    SchemaNeedsUpdate = false;
                }

                // Normal path: builds the factory from the maps without touching the schema.
                if (_sessionFactory == null)
                {
                    var logger = IoC.Get<ILogger>();
                    logger.Debug($"[NHibernateHelper.SessionFactory] > 2");
                    SetupFluentConfig();
                    _sessionFactory = FluentConfig.BuildConfiguration().BuildSessionFactory();
                }
                return _sessionFactory;
            }
        }
        /// <summary>
        /// Has to run before every build from FluentConfig, since that builder holds no database
        /// settings until Database is called here.
        /// </summary>
        private static void SetupFluentConfig()
        {
            var connString = GetConnectionString();
            _fbConfig = GetFbConfiguration(connString);
            // Database keeps a connection string set by an earlier build; this makes the current
            // one count.
            FluentConfig.Database(_fbConfig).ExposeConfiguration(c => c.SetProperty(NHibernate.Cfg.Environment.ConnectionString, connString));
        }

        #endregion

        /// <summary>
        /// Wraps a connection string in FluentNHibernate Firebird settings: driver-based connection
        /// provider, Firebird dialect and client driver, SQL logging through ShowSql, and ADO.NET
        /// batching of up to 100 statements per round trip.
        /// </summary>
        private static FirebirdConfiguration GetFbConfiguration(string connString)
        {
            return new FirebirdConfiguration()
                .Provider("NHibernate.Connection.DriverConnectionProvider")
                .Dialect("NHibernate.Dialect.FirebirdDialect")
                .Driver("NHibernate.Driver.FirebirdClientDriver")
                .ConnectionString(connString)
                .ShowSql()
                .AdoNetBatchSize(100);
        }

        /// <summary>
        /// Derives the embedded Firebird connection string from a database path found in an
        /// external XML file, or from the default path when no path is found or its file is
        /// missing.
        /// </summary>
        private static string GetConnectionString()
        {
            // read from config file
            var configFile = ConfigurationManager.AppSettings["activeRecordConfigSource"];
            // The app setting holds the file path of an XML document with activerecord/config
            // entries, and ConfigXmlDocument loads it from that path.
            var doc = new ConfigXmlDocument();
            doc.Load(configFile);
            // Only the add element whose key is connection.connection_string is used; its value
            // attribute holds a semicolon-separated connection string.
            var connectNode = doc.SelectSingleNode("activerecord/config/add[@key='connection.connection_string']");
            // Splits the value on ';' and keeps the first part containing database= in any letter
            // case. Example: Server=x;Database=C:\Data\lab.fdb;Dialect=3 yields
            // Database=C:\Data\lab.fdb. When the node is missing, the split runs on an empty
            // string, no part matches and dbString is null.
            // A full server connection string (one naming a DataSource) is used as it stands.
            if (connectNode != null && new FbConnectionStringBuilder(connectNode.Attributes!["value"].Value).DataSource != "")
                return connectNode.Attributes!["value"].Value;
            var dbString = (connectNode == null ? "" : connectNode.Attributes!["value"].Value).Split(';').FirstOrDefault(a => a.ToLower().Contains("database="));
            var database = "";
            var useDefaultFile = false;
            if (dbString != null)
            {
                // Takes the text between the first and second '=': Database=C:\Data\lab.fdb gives
                // C:\Data\lab.fdb; anything after a second '=' in that part is dropped.
                database = dbString.Split('=')[1];
                // A configured path whose file does not exist is not used; the default file below
                // takes its place.
                if (!File.Exists(database))
                {
                    useDefaultFile = true;
                }
            }
            else
            {
                // No database= part, or no config node at all, also leads to the default file.
                useDefaultFile = true;
            }

            // After this block database holds either an existing configured file or the default
            // path.
            if (useDefaultFile)
            {
                // Fallback: use the default database file based on Constants
                database = Path.Combine(Entities.Shared.Constants.CommonApplicationDataFolder, Entities.Shared.Constants.DefaultDatabaseFile);
            }
            
            // Uses the embedded server type, so the database file is opened in-process through the
            // client library at the given relative path rather than through a running server, with
            // fixed credentials.
            var builder = new FbConnectionStringBuilder
            {
                UserID = "sysdba",
                Password = "masterkey",
                ServerType = FbServerType.Embedded,
                Database = database,
                ClientLibrary = "Firebird5\\fbclient.dll",
            };
            // The builder serializes its properties into the key=value string taken by both
            // GetFbConfiguration and CreateSessionFactoryWithoutMapping.
            return builder.ConnectionString;
        }

        #region


        /// <summary>
        ///     Fill empty Database for Unit Tests
        /// </summary>
        private static void FillDatabase(ISessionFactory sessionFactory)
        {
            // Runs the SQL script SqlDump.txt, looked up relative to the current working
            // directory, through one session of the given factory.
            using (var session = sessionFactory.OpenSession())
            {
                // ReadLines streams the file one line at a time while the loop runs.
                var lines = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "SqlDump.txt"));
                // Buffers the lines of a statement that spans several lines until the line holding
                // its ';' arrives.
                var sqlQuery = string.Empty;
                // Statements run inside a transaction that is committed and replaced each time a
                // COMMIT statement is met.
                var transaction = session.BeginTransaction();
                foreach (var line in lines)
                {
                    var trimmedLine = string.Empty;
                    // A line without ';' is appended to the buffer as-is, with no separator added,
                    // so the whitespace between joined lines must already be in the file. Example:
                    // "INSERT INTO T (A) " then "VALUES (1);" become "INSERT INTO T (A) VALUES
                    // (1);".
                    if (!line.Contains(';'))
                    {
                        sqlQuery += line;
                    }
                    else
                    {
                        // With an empty buffer the ';' line is a whole statement by itself and is
                        // used trimmed.
                        if (sqlQuery.IsNullOrEmpty())
                        {
                            trimmedLine = line.Trim();
                            if (trimmedLine.IsNullOrEmpty()) continue;
                        }
                        else
                        {
                            // Completes the buffered statement with its ';' line and empties the
                            // buffer for the next statement.
                            sqlQuery += line;
                            trimmedLine = sqlQuery;
                            sqlQuery = string.Empty;
                        }

                        // Any statement whose text contains COMMIT in upper case ends the current
                        // transaction instead of being sent as SQL, and a fresh transaction starts
                        // for the statements that follow.
                        if (trimmedLine.Contains("COMMIT"))
                        {
                            transaction.Commit();
                            transaction = session.BeginTransaction();
                        }
                        else
                        {
                            var query = trimmedLine;
                            // Every other statement is sent as native SQL, trailing ';' included,
                            // and its affected-row count is ignored.
                            session.CreateSQLQuery(query).ExecuteUpdate();
                        }
                    }
                }
            }
        }

        #endregion

        #region scheme actions
        /// <summary>
        /// Runs an NHibernate SchemaUpdate: the first argument false keeps the generated DDL off
        /// the console and the second true applies it, adding missing tables and columns without
        /// dropping existing ones.
        /// </summary>
        private static void BuildSchema(Configuration config)
        {
            // this NHibernate tool takes a configuration (with mapping info in)
            // and exports a Database schema from it
            new SchemaUpdate(config).Execute(false, true);
        }

        /// <summary>
        /// SchemaExport.Create drops and re-creates every mapped table, so rows stored in them are
        /// lost; the arguments keep the script off standard output and execute it.
        /// </summary>
        private static void CreateSchema(Configuration config)
        {
            // this NHibernate tool takes a configuration (with mapping info in)
            // and exports a Database schema from it
            new SchemaExport(config).Create(false, true);
        }

        /// <summary>
        /// Same call as BuildSchema; this is the one called by the SessionFactory getter and
        /// handed to ExposeConfiguration by UpdateOnCreation.
        /// </summary>
        private static void UpdateSchema(Configuration config)
        {
            new SchemaUpdate(config).Execute(false, true);
        }

        private static void SkipSchema(Configuration config)
        {
            config = null;
            new SchemaUpdate(config).Execute(false, true);
        }
        #endregion

        /// <summary>
        /// Returns a new session that the caller owns and must dispose. The flag is read before
        /// SessionFactory because the getter clears it while building. Trace: flag true and no
        /// factory, updateSequences becomes true, the getter runs the schema update and sets the
        /// flag false, and this session still gets its sequence generators updated.
        /// </summary>
        public static ISession GetSession()
        {
            var updateSequences = SchemaNeedsUpdate;
            var newSession = SessionFactory.OpenSession();
            if(updateSequences)
            {
                // A database the update has just built gets the seed rows the program relies on.
                if (newSession.Get<Entities.System.MlSettings>(1) == null)
                    FillDatabase(_sessionFactory);
                // Called only in the update case, on the fresh session, after the factory build
                // has already applied the schema update.
                MappingHelper.UpdateSequenceGenerators(newSession);
            }
            return newSession;
        }

        /// <summary>
        /// Get a session without any mapping logic - used for emergency saves when NHibernate mapping may be broken
        /// </summary>
        /// <returns></returns>
        public static ISession GetSessionWithoutMapping()
        {
            // Overwrites the shared _sessionFactory, so until CloseSessionFactory is called every
            // later GetSession, helper method and GetStatelessSession uses this factory without
            // entity maps.
            CreateSessionFactoryWithoutMapping();
            return _sessionFactory?.OpenSession();
        }

        /// <summary>
        /// Reads the field directly instead of the SessionFactory property, so it returns null
        /// until an earlier call has built a factory; otherwise it opens a stateless session from
        /// whichever factory is cached.
        /// </summary>
        public static IStatelessSession GetStatelessSession()
        {
            return _sessionFactory?.OpenStatelessSession();
        }

        /// <summary>
        /// Builds a factory with the Firebird connection, dialect and driver but no class mappings,
        /// so its sessions can run plain SQL while entity operations find no mapping for their
        /// class.
        /// </summary>
        private static ISessionFactory CreateSessionFactoryWithoutMapping()
        {
            _sessionFactory = new Configuration()
                .DataBaseIntegration(db =>
                {
                    db.ConnectionString = GetConnectionString();
                    db.Dialect<FirebirdDialect>();
                    db.Driver<FirebirdClientDriver>();
                    // AutoQuote imports Firebird reserved words so NHibernate quotes identifiers
                    // that clash with them.
                    db.KeywordsAutoImport = Hbm2DDLKeyWords.AutoQuote;
                })
                .SetProperty("show_sql", "true")
                .SetProperty("format_sql", "true")
                .BuildSessionFactory();
            
            return _sessionFactory;
        }

        /// <summary>
        /// Closes and disposes the cached factory and clears the field, so the next SessionFactory
        /// read builds a new one and reads the connection string again; with no factory it does
        /// nothing.
        /// </summary>
        public static void CloseSessionFactory()
        {
            if (_sessionFactory == null) return;

            _sessionFactory.Close();
            _sessionFactory.Dispose();
            _sessionFactory = null;
        }
        #region EmergencySave
        /// <summary>
        /// Saves or updates obj in its own session inside one transaction; a null obj is ignored.
        /// If SaveOrUpdate or Commit throws, the transaction is disposed without a commit and
        /// NHibernate rolls it back.
        /// </summary>
        internal static void EmergencySave(object obj)
        {
            if (obj == null)
                return;
            // GetSession may apply a pending schema update first, as for any other session.
            using (var session = GetSession())
            using (var tx = session.BeginTransaction())
            {
                session.SaveOrUpdate(obj);
                tx.Commit();
            }
        }
        #endregion
        #region EmergencyDelete
        /// <summary>
        /// Deletes the row of obj in its own committed transaction; obj may come from another,
        /// already closed session, since NHibernate associates it with this one by its identifier.
        /// A null obj is ignored.
        /// </summary>
        internal static void EmergencyDelete(object obj)
        {
            if (obj == null)
                return;
            using (var session = GetSession())
            using (var tx = session.BeginTransaction())
            {
                session.Delete(obj);
                tx.Commit();
            }
        }
        #endregion
        /// <summary>
        ///     Find all instances for class T
        /// </summary>
        /// <returns></returns>
        public static IList<T> FindAll<T>() where T : class
        {
            var list = new List<T>();
            using (var session = GetSession())
            {
                // ToList copies the results into a list before the session is disposed; the
                // returned entities are detached, so associations left unloaded here cannot be
                // loaded lazily afterwards.
                list = session.QueryOver<T>().List<T>().ToList();
            }
            return list;
        }

        /// <summary>
        ///     Find all Instances for class T, using Hibernate Criterias
        /// </summary>
        /// <typeparam name="T">Target Object</typeparam>
        /// <param name="criterias">Criterias to search</param>
        /// <returns></returns>
        public static IList<T> FindAll<T>(params ICriterion[] criterias) where T : class
        {
            Array resultArray = null;
            using (var session = GetSession())
            {
                var lCrit = session.CreateCriteria(typeof(T));
                // Criteria added one by one with Add are combined with AND.
                foreach (var crit in criterias)
                {
                    lCrit.Add(crit);
                }
                // Passing null adds no order, so rows come back in whatever order the database
                // returns them.
                AddOrdersToCriteria(lCrit, null);
                // BuildArray copies the untyped results into an array of T while the session is
                // still open.
                resultArray = BuildArray(typeof(T), lCrit.List());
            }
            // OfType<T> keeps only elements of type T, and a null or empty array yields a new
            // empty list, so callers always get a list, never null.
            return resultArray != null && resultArray.Length > 0 ? new List<T>(resultArray.OfType<T>()) : new List<T>();
        }

        /// <summary>
        ///     Find All 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="criteria"></param>
        /// <returns></returns>
        public static IList<T> FindAll<T>(ICriteria criteria) where T : class
        {
            Array resultArray = null;
            // The caller builds criteria on a session it owns and must keep open during this call;
            // a null criteria gives an empty list without querying.
            if (criteria != null)
            {
                AddOrdersToCriteria(criteria, null);
                resultArray = BuildArray(typeof(T), criteria.List());
            }
            return resultArray != null && resultArray.Length > 0 ? new List<T>(resultArray.OfType<T>()) : new List<T>();
        }

        /// <summary>
        ///     Refresh instance State From Database
        /// </summary>
        /// <param name="obj">Object to Save</param>
        public static void Refresh(object obj)
        {
            // Re-reads the row of obj into obj itself through a short-lived session, overwriting
            // unsaved changes on it; a null obj is ignored.
            if (obj == null)
                return;
            using (var session = GetSession())
            {
                session.Refresh(obj);
            }
        }

        /// <summary>
        ///     Save And Flush 
        /// </summary>
        /// <param name="obj">Object to Save</param>
        public static void SaveAndFlush(object obj)
        {
            // Saves or updates obj and flushes the pending SQL before the session closes, without
            // an explicit transaction; a null obj is ignored.
            if (obj == null)
                return;
            using (var session = GetSession())
            {
                session.SaveOrUpdate(obj);
                session.Flush();
            }
        }

        /// <summary>
        ///     Instance Exists
        /// </summary>
        public static Boolean Exists<T>(object id) where T : class
        {
            var exists = false;
            using (var session = GetSession())
            {
                // Get returns null when no row has this id, so the result tells whether that row
                // exists; the loaded entity is dropped with the session.
                exists = session.Get<T>(id) != null;
            }
            return exists;
        }

        /// <summary>
        ///     Instance Exists
        /// </summary>
        public static bool Exists<T>(params ICriterion[] criterias) where T : class
        {
            // Count returns 0 without querying when no criteria are given, so calling this with no
            // arguments is false even when rows of T exist.
            return Count<T>(criterias) > 0;
        }

        /// <summary>
        ///     Find First result for Searched Instances
        /// </summary>
        /// <param name="orders">Orders</param>
        /// <param name="criterias">Criterias</param>
        /// <returns></returns>
        public static T FindFirst<T>(Order[] orders = null, params ICriterion[] criterias) where T : class
        {
            // Asks SlicedFindAll for rows starting at index 0 with at most 1 result, so the orders
            // decide which row counts as first; without orders any matching row may come back.
            var result = SlicedFindAll(typeof(T), 0, 1, orders, criterias);
            // Returns null when nothing matches; otherwise element 0 is cast back to T.
            return result != null && result.Length > 0 ? (T)result.GetValue(0) : null;
        }

        #region FindByPrimaryKey

        /// <summary>
        ///     Find an instance of Class T by its primary key
        /// </summary>
        /// <typeparam name="T">Type returned object</typeparam>
        /// <param name="id">primary key object</param>
        /// <returns></returns>
        public static T FindByPrimaryKey<T>(object id)
        {
            T result;
            try
            {
                using (var session = GetSession())
                {
                    // Get returns the entity with this id, or default(T), null for reference
                    // types, when none exists; the session closes before returning, so the entity
                    // is detached.
                    result = session.Get<T>(id);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }
        #endregion
        /// <summary>
        ///     Count how many result are concerned by search
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="criterias">Criterias used for search</param>
        /// <returns>int</returns>
        private static int Count<T>(ICriterion[] criterias) where T : class
        {
            // Null or empty criteria mean 0 rather than a count of all rows of T.
            if (criterias == null || !criterias.Any()) return 0;
            using (var session = GetSession())
            {
                var criteria = session.CreateCriteria(typeof(T));
                AddCriterionToCriteria(criteria, criterias);
                // The RowCount projection turns the query into a count, so UniqueResult returns a
                // single number, converted to int below.
                criteria.SetProjection(Projections.RowCount());
                return Convert.ToInt32(criteria.UniqueResult());
            }
        }

        /// <summary>
        /// Retrieves entities by a property
        /// </summary>
        /// <returns></returns>
        // ReSharper disable once UnusedMethodReturnValue.Local
        public static T GetByProperty<T>(string propertyName, object value) where T : class
        {
            // Adds an equality restriction on the named property and limits the query to one row,
            // returning that entity or null. propertyName must name a mapped property of T, not a
            // column.
            using (var session = GetSession())
            {
                return session.CreateCriteria<T>()
                    .Add(Restrictions.Eq(propertyName, value))
                    .SetMaxResults(1).List<T>().FirstOrDefault();
            }
        }

        #region Criteria

        /// <summary>
        /// Adds each criterion to criteria; a null array adds nothing.
        /// </summary>
        private static void AddCriterionToCriteria(ICriteria criteria, ICriterion[] criterions)
        {
            if (criterions != null)
                foreach (var criterion in criterions)
                {
                    criteria.Add(criterion);
                }
        }

        /// <summary>
        /// Adds orders in sequence, so the first order is the primary sort key; null adds nothing.
        /// </summary>
        private static void AddOrdersToCriteria(ICriteria criteria, IEnumerable<Order> orders)
        {
            if (orders != null)
                foreach (var ord in orders)
                {
                    criteria.AddOrder(ord);
                }
        }

        /// <summary>
        /// Creates an array whose element type is targetType, sized to the result count, and copies
        /// the results in; CopyTo throws if a result cannot be stored as that type. An empty list
        /// gives a zero-length array.
        /// </summary>
        private static Array BuildArray(Type targetType, IList list)
        {
            var array = Array.CreateInstance(targetType, list.Count);
            list.CopyTo(array, 0);
            return array;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Runs one paged criteria query in its own session: criteria are combined with AND, orders
        /// applied in sequence, then firstResult rows are skipped and at most maxResults returned.
        /// Example: firstResult 0 and maxResults 1 return at most the first row under the given
        /// orders.
        /// </summary>
        private static Array SlicedFindAll(Type targetType, int firstResult, int maxResults, Order[] orders, params ICriterion[] criteria)
        {
            Array resultArray;
            using (var session = GetSession())
            {
                var lCrit = session.CreateCriteria(targetType);
                foreach (var crit in criteria)
                {
                    lCrit.Add(crit);
                }
                if (orders != null)
                    foreach (var ord in orders)
                    {
                        lCrit.AddOrder(ord);
                    }
                // NHibernate renders paging through the dialect as part of the whole query, so
                // skipping and limiting act on rows already filtered and sorted.
                lCrit.SetFirstResult(firstResult);
                lCrit.SetMaxResults(maxResults);
                resultArray = BuildArray(targetType, lCrit.List());
            }
            return resultArray;
        }

        /// <summary>
        /// Builds a separate factory from the given settings and the full map list, and through
        /// CreateSchema drops and re-creates all mapped tables before the factory exists;
        /// _sessionFactory is left untouched and the caller owns the result.
        /// </summary>
        private static ISessionFactory Create(FirebirdConfiguration cfg)
        {
            return Fluently.Configure()
                .Database(cfg)
                .Mappings(m => m.FluentMappings.Add<BiofeedbackMap>())
                .Mappings(m => m.FluentMappings.Add<BiometricsMap>())
                .Mappings(m => m.FluentMappings.Add<CountryMap>())
                .Mappings(m => m.FluentMappings.Add<GroupMap>())
                .Mappings(m => m.FluentMappings.Add<InjuryMap>())
                .Mappings(m => m.FluentMappings.Add<LanguageMap>())
                .Mappings(m => m.FluentMappings.Add<MediaMap>())
                .Mappings(m => m.FluentMappings.Add<MuscleGroupMap>())
                .Mappings(m => m.FluentMappings.Add<MuscleMap>())
                .Mappings(m => m.FluentMappings.Add<SportMap>())
                .Mappings(m => m.FluentMappings.Add<SportTypeMap>())
                .Mappings(m => m.FluentMappings.Add<InstructionComponentMap>())
                .Mappings(m => m.FluentMappings.Add<InstructionMap>())
                .Mappings(m => m.FluentMappings.Add<PersonMap>())
                .Mappings(m => m.FluentMappings.Add<PersonProtocolMap>())
                .Mappings(m => m.FluentMappings.Add<ProtocolGroupMap>())
                .Mappings(m => m.FluentMappings.Add<ProtocolMap>())
                .Mappings(m => m.FluentMappings.Add<ProtocolStepMap>())
                .Mappings(m => m.FluentMappings.Add<ProtocolStepTypeMap>())
                .Mappings(m => m.FluentMappings.Add<QualificationMap>())
                .Mappings(m => m.FluentMappings.Add<MiscServiceMap>())
                .Mappings(m => m.FluentMappings.Add<SettingsMap>())
                .Mappings(m => m.FluentMappings.Add<CombinedTemplateUnitMap>())
                .Mappings(m => m.FluentMappings.Add<DataGraphMap>())
                .Mappings(m => m.FluentMappings.Add<DstPositionMap>())
                .Mappings(m => m.FluentMappings.Add<EmgNormalizationMap>())
                .Mappings(m => m.FluentMappings.Add<ManualTestPropertyMap>())
                .Mappings(m => m.FluentMappings.Add<NoiseLevelMap>())
                .Mappings(m => m.FluentMappings.Add<PropertyOfInterestMap>())
                .Mappings(m => m.FluentMappings.Add<TemplateGroupMap>())
                .Mappings(m => m.FluentMappings.Add<TemplateMap>())
                .Mappings(m => m.FluentMappings.Add<TemplateProtocolStepMap>())
                .Mappings(m => m.FluentMappings.Add<TemplateUnitMap>())
                .Mappings(m => m.FluentMappings.Add<AdvancedTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<ContactTimeTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<DynamicStrengthTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<GaitPhasesTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<IsometricStrengthTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<JointFlexibilityTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<JumpTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<ManualTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<PolingTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<PosturalSwayTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<RunningEconomyTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<SpeedTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<TappingTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<AdvancedTestMap>())
                .Mappings(m => m.FluentMappings.Add<ContactTimeTestMap>())
                .Mappings(m => m.FluentMappings.Add<DynamicStrengthTestMap>())
                .Mappings(m => m.FluentMappings.Add<GaitPhasesTestMap>())
                .Mappings(m => m.FluentMappings.Add<IsometricStrengthTestMap>())
                .Mappings(m => m.FluentMappings.Add<JointFlexibilityTestMap>())
                .Mappings(m => m.FluentMappings.Add<JumpTestMap>())
                .Mappings(m => m.FluentMappings.Add<ManualTestMap>())
                .Mappings(m => m.FluentMappings.Add<MultiTestDataMap>())
                .Mappings(m => m.FluentMappings.Add<PolingTestMap>())
                .Mappings(m => m.FluentMappings.Add<PosturalSwayTestMap>())
                .Mappings(m => m.FluentMappings.Add<PvmTestMap>())
                .Mappings(m => m.FluentMappings.Add<RunningEconomyTestMap>())
                .Mappings(m => m.FluentMappings.Add<SpeedTestMap>())
                .Mappings(m => m.FluentMappings.Add<TappingTestMap>())
                .Mappings(m => m.FluentMappings.Add<TestBaseMap>())
                .Mappings(m => m.FluentMappings.Add<TestConditionMap>())
                .Mappings(m => m.FluentMappings.Add<TestDataMap>())
                .Mappings(m => m.FluentMappings.Add<TestParameterMap>())
                .Mappings(m => m.FluentMappings.Add<TestTriggerMap>())
                .Mappings(m => m.FluentMappings.Add<TestTypeGroupMap>())
                .Mappings(m => m.FluentMappings.Add<TestTypeMap>())
                .Mappings(m => m.FluentMappings.Add<BasicMap>())
                .Mappings(m => m.FluentMappings.Add<CombinedUnitTypeMap>())
                .Mappings(m => m.FluentMappings.Add<DsuLiteMap>())
                .Mappings(m => m.FluentMappings.Add<DsuMap>())
                .Mappings(m => m.FluentMappings.Add<DynaSpeedUnitMap>())
                .Mappings(m => m.FluentMappings.Add<EgmDualUnitMap>())
                .Mappings(m => m.FluentMappings.Add<EmgDualUnitMap>())
                .Mappings(m => m.FluentMappings.Add<EncoderUnitMap>())
                .Mappings(m => m.FluentMappings.Add<FcwUnitMap>())
                .Mappings(m => m.FluentMappings.Add<FingerStrengthUnitMap>())
                .Mappings(m => m.FluentMappings.Add<ForcePlateUnitMap>())
                .Mappings(m => m.FluentMappings.Add<ForceUnitMap>())
                .Mappings(m => m.FluentMappings.Add<ImuUnitMap>())
                .Mappings(m => m.FluentMappings.Add<IrMatUnitMap>())
                .Mappings(m => m.FluentMappings.Add<LaserUnitMap>())
                .Mappings(m => m.FluentMappings.Add<LixMap>())
                .Mappings(m => m.FluentMappings.Add<PhotocellLegacyUnitMap>())
                .Mappings(m => m.FluentMappings.Add<PhotocellUnitMap>())
                .Mappings(m => m.FluentMappings.Add<PvmUnitMap>())
                .Mappings(m => m.FluentMappings.Add<RfHostMap>())
                .Mappings(m => m.FluentMappings.Add<SdiMap>())
                .Mappings(m => m.FluentMappings.Add<StartSprintUnitMap>())
                .Mappings(m => m.FluentMappings.Add<TappingPadUnitMap>())
                .Mappings(m => m.FluentMappings.Add<TriggerUnitMap>())
                .Mappings(m => m.FluentMappings.Add<UnitMap>())
                .Mappings(m => m.FluentMappings.Add<UnitPropertyMap>())
                .Mappings(m => m.FluentMappings.Add<UnitTypeMap>())

                .ExposeConfiguration(CreateSchema)
                .BuildConfiguration()
                .BuildSessionFactory();
        }

        /// <summary>
        /// Create session without making any changes to schema save foreign keys
        /// </summary>
        /// <returns></returns>
        private static ISessionFactory SkipCreation(FirebirdConfiguration cfg)
        {
            // The factory is returned to the caller, not stored in _sessionFactory, so the caller
            // owns and must close it; no ExposeConfiguration step is registered on this builder.
            return Fluently.Configure()
                .Database(cfg)
                .Mappings(m => m.FluentMappings.Add<BiofeedbackMap>())
                .Mappings(m => m.FluentMappings.Add<BiometricsMap>())
                .Mappings(m => m.FluentMappings.Add<CountryMap>())
                .Mappings(m => m.FluentMappings.Add<GroupMap>())
                .Mappings(m => m.FluentMappings.Add<InjuryMap>())
                .Mappings(m => m.FluentMappings.Add<LanguageMap>())
                .Mappings(m => m.FluentMappings.Add<MediaMap>())
                .Mappings(m => m.FluentMappings.Add<MuscleGroupMap>())
                .Mappings(m => m.FluentMappings.Add<MuscleMap>())
                .Mappings(m => m.FluentMappings.Add<SportMap>())
                .Mappings(m => m.FluentMappings.Add<SportTypeMap>())
                .Mappings(m => m.FluentMappings.Add<InstructionComponentMap>())
                .Mappings(m => m.FluentMappings.Add<InstructionMap>())
                .Mappings(m => m.FluentMappings.Add<PersonMap>())
                .Mappings(m => m.FluentMappings.Add<PersonProtocolMap>())
                .Mappings(m => m.FluentMappings.Add<ProtocolGroupMap>())
                .Mappings(m => m.FluentMappings.Add<ProtocolMap>())
                .Mappings(m => m.FluentMappings.Add<ProtocolStepMap>())
                .Mappings(m => m.FluentMappings.Add<ProtocolStepTypeMap>())
                .Mappings(m => m.FluentMappings.Add<QualificationMap>())
                .Mappings(m => m.FluentMappings.Add<MiscServiceMap>())
                .Mappings(m => m.FluentMappings.Add<SettingsMap>())
                .Mappings(m => m.FluentMappings.Add<CombinedTemplateUnitMap>())
                .Mappings(m => m.FluentMappings.Add<DataGraphMap>())
                .Mappings(m => m.FluentMappings.Add<DstPositionMap>())
                .Mappings(m => m.FluentMappings.Add<EmgNormalizationMap>())
                .Mappings(m => m.FluentMappings.Add<ManualTestPropertyMap>())
                .Mappings(m => m.FluentMappings.Add<NoiseLevelMap>())
                .Mappings(m => m.FluentMappings.Add<PropertyOfInterestMap>())
                .Mappings(m => m.FluentMappings.Add<TemplateGroupMap>())
                .Mappings(m => m.FluentMappings.Add<TemplateMap>())
                .Mappings(m => m.FluentMappings.Add<TemplateProtocolStepMap>())
                .Mappings(m => m.FluentMappings.Add<TemplateUnitMap>())
                .Mappings(m => m.FluentMappings.Add<AdvancedTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<ContactTimeTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<DynamicStrengthTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<GaitPhasesTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<IsometricStrengthTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<JointFlexibilityTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<JumpTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<ManualTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<PolingTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<PosturalSwayTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<RunningEconomyTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<SpeedTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<TappingTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<AdvancedTestMap>())
                .Mappings(m => m.FluentMappings.Add<ContactTimeTestMap>())
                .Mappings(m => m.FluentMappings.Add<DynamicStrengthTestMap>())
                .Mappings(m => m.FluentMappings.Add<GaitPhasesTestMap>())
                .Mappings(m => m.FluentMappings.Add<IsometricStrengthTestMap>())
                .Mappings(m => m.FluentMappings.Add<JointFlexibilityTestMap>())
                .Mappings(m => m.FluentMappings.Add<JumpTestMap>())
                .Mappings(m => m.FluentMappings.Add<ManualTestMap>())
                .Mappings(m => m.FluentMappings.Add<MultiTestDataMap>())
                .Mappings(m => m.FluentMappings.Add<PolingTestMap>())
                .Mappings(m => m.FluentMappings.Add<PosturalSwayTestMap>())
                .Mappings(m => m.FluentMappings.Add<PvmTestMap>())
                .Mappings(m => m.FluentMappings.Add<RunningEconomyTestMap>())
                .Mappings(m => m.FluentMappings.Add<SpeedTestMap>())
                .Mappings(m => m.FluentMappings.Add<TappingTestMap>())
                .Mappings(m => m.FluentMappings.Add<TestBaseMap>())
                .Mappings(m => m.FluentMappings.Add<TestConditionMap>())
                .Mappings(m => m.FluentMappings.Add<TestDataMap>())
                .Mappings(m => m.FluentMappings.Add<TestParameterMap>())
                .Mappings(m => m.FluentMappings.Add<TestTriggerMap>())
                .Mappings(m => m.FluentMappings.Add<TestTypeGroupMap>())
                .Mappings(m => m.FluentMappings.Add<TestTypeMap>())
                .Mappings(m => m.FluentMappings.Add<BasicMap>())
                .Mappings(m => m.FluentMappings.Add<CombinedUnitTypeMap>())
                .Mappings(m => m.FluentMappings.Add<DsuLiteMap>())
                .Mappings(m => m.FluentMappings.Add<DsuMap>())
                .Mappings(m => m.FluentMappings.Add<DynaSpeedUnitMap>())
                .Mappings(m => m.FluentMappings.Add<EgmDualUnitMap>())
                .Mappings(m => m.FluentMappings.Add<EmgDualUnitMap>())
                .Mappings(m => m.FluentMappings.Add<EncoderUnitMap>())
                .Mappings(m => m.FluentMappings.Add<FcwUnitMap>())
                .Mappings(m => m.FluentMappings.Add<FingerStrengthUnitMap>())
                .Mappings(m => m.FluentMappings.Add<ForcePlateUnitMap>())
                .Mappings(m => m.FluentMappings.Add<ForceUnitMap>())
                .Mappings(m => m.FluentMappings.Add<ImuUnitMap>())
                .Mappings(m => m.FluentMappings.Add<IrMatUnitMap>())
                .Mappings(m => m.FluentMappings.Add<LaserUnitMap>())
                .Mappings(m => m.FluentMappings.Add<LixMap>())
                .Mappings(m => m.FluentMappings.Add<PhotocellLegacyUnitMap>())
                .Mappings(m => m.FluentMappings.Add<PhotocellUnitMap>())
                .Mappings(m => m.FluentMappings.Add<PvmUnitMap>())
                .Mappings(m => m.FluentMappings.Add<RfHostMap>())
                .Mappings(m => m.FluentMappings.Add<SdiMap>())
                .Mappings(m => m.FluentMappings.Add<StartSprintUnitMap>())
                .Mappings(m => m.FluentMappings.Add<TappingPadUnitMap>())
                .Mappings(m => m.FluentMappings.Add<TriggerUnitMap>())
                .Mappings(m => m.FluentMappings.Add<UnitMap>())
                .Mappings(m => m.FluentMappings.Add<UnitPropertyMap>())
                .Mappings(m => m.FluentMappings.Add<UnitTypeMap>())

                .BuildConfiguration()
                .BuildSessionFactory();
        }

        /// <summary>
        /// Builds a separate factory whose build applies UpdateSchema, adding missing tables and
        /// columns without dropping data; like Create and SkipCreation it leaves _sessionFactory
        /// alone, and the caller owns the result.
        /// </summary>
        private static ISessionFactory UpdateOnCreation(FirebirdConfiguration cfg)
        {
            var fluentConfiguration = Fluently.Configure()
                .Database(cfg)
                .Mappings(m => m.FluentMappings.Add<BiofeedbackMap>())
                .Mappings(m => m.FluentMappings.Add<BiometricsMap>())
                .Mappings(m => m.FluentMappings.Add<CountryMap>())
                .Mappings(m => m.FluentMappings.Add<GroupMap>())
                .Mappings(m => m.FluentMappings.Add<InjuryMap>())
                .Mappings(m => m.FluentMappings.Add<LanguageMap>())
                .Mappings(m => m.FluentMappings.Add<MediaMap>())
                .Mappings(m => m.FluentMappings.Add<MuscleGroupMap>())
                .Mappings(m => m.FluentMappings.Add<MuscleMap>())
                .Mappings(m => m.FluentMappings.Add<SportMap>())
                .Mappings(m => m.FluentMappings.Add<SportTypeMap>())
                .Mappings(m => m.FluentMappings.Add<InstructionComponentMap>())
                .Mappings(m => m.FluentMappings.Add<InstructionMap>())
                .Mappings(m => m.FluentMappings.Add<PersonMap>())
                .Mappings(m => m.FluentMappings.Add<PersonProtocolMap>())
                .Mappings(m => m.FluentMappings.Add<ProtocolGroupMap>())
                .Mappings(m => m.FluentMappings.Add<ProtocolMap>())
                .Mappings(m => m.FluentMappings.Add<ProtocolStepMap>())
                .Mappings(m => m.FluentMappings.Add<ProtocolStepTypeMap>())
                .Mappings(m => m.FluentMappings.Add<QualificationMap>())
                .Mappings(m => m.FluentMappings.Add<MiscServiceMap>())
                .Mappings(m => m.FluentMappings.Add<SettingsMap>())
                .Mappings(m => m.FluentMappings.Add<CombinedTemplateUnitMap>())
                .Mappings(m => m.FluentMappings.Add<DataGraphMap>())
                .Mappings(m => m.FluentMappings.Add<DstPositionMap>())
                .Mappings(m => m.FluentMappings.Add<EmgNormalizationMap>())
                .Mappings(m => m.FluentMappings.Add<ManualTestPropertyMap>())
                .Mappings(m => m.FluentMappings.Add<NoiseLevelMap>())
                .Mappings(m => m.FluentMappings.Add<PropertyOfInterestMap>())
                .Mappings(m => m.FluentMappings.Add<TemplateGroupMap>())
                .Mappings(m => m.FluentMappings.Add<TemplateMap>())
                .Mappings(m => m.FluentMappings.Add<TemplateProtocolStepMap>())
                .Mappings(m => m.FluentMappings.Add<TemplateUnitMap>())
                .Mappings(m => m.FluentMappings.Add<AdvancedTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<ContactTimeTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<DynamicStrengthTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<GaitPhasesTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<IsometricStrengthTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<JointFlexibilityTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<JumpTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<ManualTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<PolingTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<PosturalSwayTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<RunningEconomyTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<SpeedTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<TappingTestResultMap>())
                .Mappings(m => m.FluentMappings.Add<AdvancedTestMap>())
                .Mappings(m => m.FluentMappings.Add<ContactTimeTestMap>())
                .Mappings(m => m.FluentMappings.Add<DynamicStrengthTestMap>())
                .Mappings(m => m.FluentMappings.Add<GaitPhasesTestMap>())
                .Mappings(m => m.FluentMappings.Add<IsometricStrengthTestMap>())
                .Mappings(m => m.FluentMappings.Add<JointFlexibilityTestMap>())
                .Mappings(m => m.FluentMappings.Add<JumpTestMap>())
                .Mappings(m => m.FluentMappings.Add<ManualTestMap>())
                .Mappings(m => m.FluentMappings.Add<MultiTestDataMap>())
                .Mappings(m => m.FluentMappings.Add<PolingTestMap>())
                .Mappings(m => m.FluentMappings.Add<PosturalSwayTestMap>())
                .Mappings(m => m.FluentMappings.Add<PvmTestMap>())
                .Mappings(m => m.FluentMappings.Add<RunningEconomyTestMap>())
                .Mappings(m => m.FluentMappings.Add<SpeedTestMap>())
                .Mappings(m => m.FluentMappings.Add<TappingTestMap>())
                .Mappings(m => m.FluentMappings.Add<TestBaseMap>())
                .Mappings(m => m.FluentMappings.Add<TestConditionMap>())
                .Mappings(m => m.FluentMappings.Add<TestDataMap>())
                .Mappings(m => m.FluentMappings.Add<TestParameterMap>())
                .Mappings(m => m.FluentMappings.Add<TestTriggerMap>())
                .Mappings(m => m.FluentMappings.Add<TestTypeGroupMap>())
                .Mappings(m => m.FluentMappings.Add<TestTypeMap>())
                .Mappings(m => m.FluentMappings.Add<BasicMap>())
                .Mappings(m => m.FluentMappings.Add<CombinedUnitTypeMap>())
                .Mappings(m => m.FluentMappings.Add<DsuLiteMap>())
                .Mappings(m => m.FluentMappings.Add<DsuMap>())
                .Mappings(m => m.FluentMappings.Add<DynaSpeedUnitMap>())
                .Mappings(m => m.FluentMappings.Add<EgmDualUnitMap>())
                .Mappings(m => m.FluentMappings.Add<EmgDualUnitMap>())
                .Mappings(m => m.FluentMappings.Add<EncoderUnitMap>())
                .Mappings(m => m.FluentMappings.Add<FcwUnitMap>())
                .Mappings(m => m.FluentMappings.Add<FingerStrengthUnitMap>())
                .Mappings(m => m.FluentMappings.Add<ForcePlateUnitMap>())
                .Mappings(m => m.FluentMappings.Add<ForceUnitMap>())
                .Mappings(m => m.FluentMappings.Add<ImuUnitMap>())
                .Mappings(m => m.FluentMappings.Add<IrMatUnitMap>())
                .Mappings(m => m.FluentMappings.Add<LaserUnitMap>())
                .Mappings(m => m.FluentMappings.Add<LixMap>())
                .Mappings(m => m.FluentMappings.Add<PhotocellLegacyUnitMap>())
                .Mappings(m => m.FluentMappings.Add<PhotocellUnitMap>())
                .Mappings(m => m.FluentMappings.Add<PvmUnitMap>())
                .Mappings(m => m.FluentMappings.Add<RfHostMap>())
                .Mappings(m => m.FluentMappings.Add<SdiMap>())
                .Mappings(m => m.FluentMappings.Add<StartSprintUnitMap>())
                .Mappings(m => m.FluentMappings.Add<TappingPadUnitMap>())
                .Mappings(m => m.FluentMappings.Add<TriggerUnitMap>())
                .Mappings(m => m.FluentMappings.Add<UnitMap>())
                .Mappings(m => m.FluentMappings.Add<UnitPropertyMap>())
                .Mappings(m => m.FluentMappings.Add<UnitTypeMap>());

                //to create new db with all tables
                fluentConfiguration.ExposeConfiguration(UpdateSchema);
                fluentConfiguration.BuildConfiguration();
                return fluentConfiguration.BuildSessionFactory();
        }
        #endregion
    }
}
