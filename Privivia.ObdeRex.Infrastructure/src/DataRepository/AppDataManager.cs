/*
 * Loads the application's tests, protocols, people and templates through one NHibernate session,
 * keeps them in lists, and answers queries about them. Initialize must run first: it opens the
 * session when there is none, subscribes to the event aggregator, and calls the loaders for tests,
 * protocols and people. Only after that does it turn enrollment on and publish the status to the
 * socket layer. GetProtocol, GetAllPeople and GetAllProtocols read only the cached lists. The
 * group and test queries go to the session on every call, and GetTemplate adds a template to the
 * cache when it has to fetch one.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.Protocol;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Services.Tools;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using FirebirdSql.Data.FirebirdClient;
using Castle.Core.Logging;
using NHibernate;
using NHibernate.Criterion;

#endregion

namespace Privivia.ObdeRex.Infrastructure.DataRepository
{
    public partial class AppDataManager : IAppDataManager, INotifyPropertyChanged, IHandle<MessageForDataRepository>
    {
        #region Fields

        private bool _testsLoaded;
        private bool _protocolsLoaded;
        private bool _protocolsUpdated;
        private bool _peopleLoaded;
        private bool _peopleListSent;
        private bool _protocolListSent;
        private bool _templatesLoaded;
        private bool _templateListSent;
        private bool _canPersistAwaitingObjs;
        private bool _sysInfoDumpet;
        private bool _abortSprintLegUpdate;
        private readonly object _addingTest = new object();
        private bool _userWarned;
        private bool _noErrorMessages;
        /// <summary>
        /// Starts false, so clients see enrollment as blocked until Initialize finishes or
        /// BlockUnblockEnroll changes it.
        /// </summary>
        private bool _canEnroll;
        private bool _abortLaserSprintRecalc;

        private ISessionFactory _sessionFactory;

        private IAppDataManager _appDataManagerImplementation;

        private List<ITemplate> _templates;
        private List<ITestBase> _tests;
        private List<IProtocol> _protocols;
        private List<IPerson> _people;
        private ISession _session1;
        private NamingConvention _namingConvention;

        /// <summary>
        /// Resolved in the field initializer when the object is constructed, so the IoC container
        /// must already be configured before an instance is created.
        /// </summary>
        private IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();
        private object _gettingTestResults = new object();
        private object _lock = new object();
        /// <summary>
        /// Shared across the partial class; all three are created when the object is constructed,
        /// so they are never null.
        /// </summary>
        private List<object> _awaitingPersistanceList = new List<object>();

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler PeopleListLoaded;
        public event EventHandler ProtocolsListLoaded;
        public event EventHandler TestsListLoaded;
        public event EventHandler ReloadPeopleGroups;
        public event EventHandler ReloadProtocolGroups;
        public event EventHandler ReloadTemplateGroups;

        #endregion

        #region Properties

        /// <summary>
        /// Private wrapper over _session1; every query in this file goes through it, and it stays
        /// null until a session is opened.
        /// </summary>
        private ISession _session
        {
            get { return _session1; }
            set { _session1 = value; }
        }

        public List<ITemplate> Templates
        {
            get { return _templates; }
        }

        public List<ITestBase> Tests
        {
            get { return _tests; }
        }

        public List<IProtocol> Protocols
        {
            get { return _protocols; }
        }

        public List<IPerson> People
        {
            get { return _people; }
        }

        public bool TestsAvailabilityChecked
        {
            get;
            set;
        }

        public NamingConvention NamingConvention
        {
            get { return _namingConvention; }
            set
            {
                // The equality check skips UpdatePeopleNamingConvention when the same convention
                // is assigned again.
                if (_namingConvention == value)
                {
                    return;
                }

                _namingConvention = value;
                UpdatePeopleNamingConvention();
            }
        }

        public bool CanEnroll
        {
            get { return _canEnroll; }
        }

        public bool DefaultSessionActive
        {
            // All three conditions must hold; a session that exists but is closed or disconnected
            // counts as inactive.
            get { return _session != null && _session.IsOpen && _session.IsConnected; }
        }

        #endregion

        #region Constructor

        public AppDataManager()
        {
	        
        }

        #endregion


        #region Functions

        /// <summary>
        /// When dummy is true, or the settings report that the GUID update has not run, this
        /// returns before opening anything, so the caches stay unset and CanEnroll stays false.
        /// </summary>
        public async Task Initialize(bool dummy = false)
        {
            if (dummy is true)
            {
                return;
            }

            var systemSettings = IoC.Get<ISystemSettings>();
            if (systemSettings.UpdatedToGuid is false)
            {
                return;
            }
            
            // The session has to exist before the loaders below run, because they query through
            // it.
            if (_session == null)
            {
                await OpenNewSession(true);
            }
            
            // Subscribing here, after the session is ready, means MessageForDataRepository
            // messages are only handled once queries can be served.
            _eventAggregator.SubscribeOnBackgroundThread(this);
            RetrieveAllTests();
            RetrieveAllProtocols();
            UpdateProtocols();
            RetrieveAllPeople();
            
            // Enrollment is enabled only after all loaders have been called, and the new status is
            // then pushed to clients.
            _canEnroll = true;
            var message = new MessageForMlSocket(MessageActions.EnrollStatus, _canEnroll);
            await _eventAggregator.PublishOnUIThreadAsync(message);
        }

        /// <summary>
        /// Inverts the flag: passing true blocks enrollment and publishes false. The publish task
        /// is not awaited, so this returns before delivery.
        /// </summary>
        public void BlockUnblockEnroll(bool shouldBlock)
        {
            _canEnroll = !shouldBlock;
            var message = new MessageForMlSocket(MessageActions.EnrollStatus, _canEnroll);
            _eventAggregator.PublishOnUIThreadAsync(message);
        }

        /// <summary>
        /// Opens a session on the mapped factory; with setAsDefault it replaces the shared session
        /// every query here goes through, otherwise the caller owns and disposes it. The session
        /// is open when the task is returned.
        /// </summary>
        private Task<ISession> OpenNewSession(bool setAsDefault)
        {
            var session = NHibernateHelper.GetSession();
            if (setAsDefault)
            {
                _session = session;
            }

            return Task.FromResult(session);
        }

        /// <summary>
        /// Loads every stored test into the cache, then recomputes the people's test flags.
        /// </summary>
        private void RetrieveAllTests()
        {
            _tests = _session.QueryOver<TestBase>().List<ITestBase>().ToList();
            _testsLoaded = true;
            OnTestsListLoaded();
            UpdatePeople();
        }

        /// <summary>
        /// Loads the templates and the protocols into their caches (ReloadProtocolsAndTemplates
        /// clears both flags and calls only this).
        /// </summary>
        private void RetrieveAllProtocols()
        {
            GetAllTemplates();
            _templatesLoaded = true;
            _protocols = _session.QueryOver<Protocol>().List<IProtocol>().ToList();
            _protocolsLoaded = true;
            OnProtocolsListLoaded();
        }

        /// <summary>
        /// Recomputes each cached protocol's HasTests flag from the stored tests and persists
        /// only the protocols whose flag changed, as UpdatePeople does for people.
        /// </summary>
        private void UpdateProtocols()
        {
            foreach (var protocol in _protocols)
            {
                var previous = protocol.HasTests;
                protocol.HasTests = HasAnyTests(Selections.Protocol, protocol.ProtocolId);
                if (previous != protocol.HasTests)
                    Persist(protocol);
            }

            _protocolsUpdated = true;
        }

        /// <summary>
        /// Loads every person into the cache with the current naming convention, then recomputes
        /// their test flags.
        /// </summary>
        private void RetrieveAllPeople()
        {
            _people = _session.QueryOver<Person>().List<IPerson>().ToList();
            UpdatePeopleNamingConvention();
            _peopleLoaded = true;
            OnPeopleListLoaded();
            UpdatePeople();
        }

        /// <summary>
        /// Saves or updates the object on the shared session in its own committed transaction.
        /// Units wait in the queue until PersistAwaitingObjs allows writing them. A failure is
        /// logged, rolled back and answered with false.
        /// </summary>
        public bool Persist<T>(T persistObject)
        {
            if (persistObject is Unit && !_canPersistAwaitingObjs)
            {
                _awaitingPersistanceList.Add(persistObject);
                return false;
            }

            try
            {
                using (var transaction = _session.BeginTransaction())
                {
                    _session.SaveOrUpdate(persistObject);
                    transaction.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                IoC.Get<ILogger>().Error($"[AppDataManager.Persist] {ex.Message}");
                return false;
            }
        }

        /// <returns>
        /// Tries to get all templates from the game_tt table
        /// returns all templates or an empty list
        /// </returns>
        public List<ITemplate> GetAllTemplates(List<TypeOfTest> exceptionList = null)
        {
            // Reloads the template cache from the database on every call.
            _templates = _session.QueryOver<Template>().List<ITemplate>().ToList();
      
            // This is the same list object as _templates, so the removals below also shrink the
            // cached list until the next call reloads it.
            var templates = _templates;
            
            if (exceptionList != null && exceptionList.Any())
            {
                var toBeRemoved = new List<ITemplate>();
                // Matches are collected first and removed afterwards, because removing items while
                // Where is still enumerating the list would throw. A template whose type appears
                // twice in exceptionList is added twice and removed twice, which does no harm.
                foreach (var exception in exceptionList)
                {
                    toBeRemoved.AddRange(templates.Where(t => t.TestType.TestTypeId == exception));
                }

                foreach (var template in toBeRemoved)
                {
                    templates.Remove(template);
                }
            }
          
            return templates;
        }

		  /// <summary>
		  /// Picks the query by option and reads parameters[0] as the key, so every option except
		  /// Normal needs at least one element. A key of the wrong type or a null key returns an
		  /// empty list; an unknown option leaves the list empty.
		  /// </summary>
		  public List<ITestBase> GetAllTests<T>(RepAccessOptions option, List<T> parameters)
        {
            List<ITestBase> tests = new List<ITestBase>();
            // Holding Locker serializes calls that lock on it, so the session is not queried from
            // two threads at once here.
            lock (Locker)
            {
                var attempt = false;
                do
                {
                    // A failed query flips attempt. The first failure sets it, so the body runs
                    // again; a second failure clears it, and the loop ends with whatever tests
                    // holds.
                    try
                    {
                        if (option == RepAccessOptions.Normal)
                        {
                            tests = _session.QueryOver<TestBase>().List<ITestBase>().ToList();
                        }
                        else if (option == RepAccessOptions.ByTypeOfTest)
                        {
                            TypeOfTest testType;
                            // TryParse takes the parameter's text, which can be an enum name or a
                            // number. Text that does not parse leaves the result empty instead of
                            // throwing.
                            var success = Enum.TryParse(parameters[0].ToString(), out testType);
                            if (success)
                            {
                                tests = _session.QueryOver<TestBase>()
                                    .JoinQueryOver(t => t.ProtocolStep)
                                    .JoinQueryOver(p => p.Template)
                                    .JoinQueryOver(templ => (TestType)templ.TestType)
                                    .Where(tt => tt.Id == (int) testType).List<ITestBase>().ToList();
                            }
                        }
                        else if (option == RepAccessOptions.ByPerson)
                        {
                            var person = parameters[0] as Person;
                            if (person == null)
                            {
                                return tests;
                            }

                            tests = _session.QueryOver<TestBase>()
                                .JoinQueryOver(t => t.Person)
                                .Where(p => p.PersonId == person.PersonId).List<ITestBase>().ToList();
                        }

                        else if (option == RepAccessOptions.ByTemplate)
                        {
                            var template = parameters[0] as Template;
                            if (template == null)
                            {
                                return tests;
                            }

                            tests = _session.QueryOver<TestBase>()
                                .JoinQueryOver(t => t.ProtocolStep)
                                .JoinQueryOver(p => p.Template)
                                .Where(templ => templ.TemplateId == template.TemplateId).List<ITestBase>().ToList();
                        }

                        else if (option == RepAccessOptions.ByTemplateByPerson)
                        {
                            var person = parameters[0] as Person;
                            
                            if (person == null)
                            {
                                return tests;
                            }

                            // Uses a LINQ query, not QueryOver, to filter along the
                            // ProtocolStep.Template.TestType path. It keeps the person's tests of
                            // every type except EasyPower and Picoline.
                            tests = _session.Query<TestBase>()
                                .Where(test => test.Person.PersonId == person.PersonId)
                                .Where(test => ((TestType)test.ProtocolStep.Template.TestType).Id != (int)TypeOfTest.EasyPower
                                               && ((TestType)test.ProtocolStep.Template.TestType).Id != (int)TypeOfTest.Picoline)
                                .ToList<ITestBase>().ToList();
                        }

                        else if (option == RepAccessOptions.ByProtocolStep)
                        {
                            var step = parameters[0] as ProtocolStep;
                            if (step == null)
                            {
                                return tests;
                            }

                            tests = _session.QueryOver<TestBase>().Where(t => t.ProtocolStep.ProtocolStepId == step.ProtocolStepId).List<ITestBase>().ToList();
                        }
                        else if (option == RepAccessOptions.ByProtocol)
                        {
                            var protocol = parameters[0] as Protocol;
                            if (protocol == null)
                            {
                                return tests;
                            }

                            // Joins each test to its ProtocolStep and keeps those whose step
                            // belongs to the given protocol.
                            tests = _session.QueryOver<TestBase>().JoinQueryOver(tb => tb.ProtocolStep).Where(t => t.Protocol.ProtocolId == protocol.ProtocolId).List<ITestBase>().ToList();
                        }

                        attempt = false;
                    }
                    catch (Exception e)
                    {
                        var logger = IoC.Get<ILogger>();
                        logger.Error(e.Message);
                        attempt = !attempt;
                    }

                } while (attempt);
            }
            return tests;
            
        }

		   public List<IProtocol> GetAllProtocols(bool exceptHidden = true)
        {
            // The hidden filter always builds a new list. Without it, the cached list itself is
            // returned, or a new empty list if protocols were never loaded.
            if (exceptHidden)
            {
                return _protocols?.Where(t => t.Hidden is false).ToList() ?? new List<IProtocol>();
            }
            return _protocols ?? new List<IProtocol>();
        }

	    public IEnumerable<IPerson> GetAllPeople()
	    {
		    // Returns the cached list itself, which is null until the people have been loaded.
		    return _people;
	    }


        public List<IGroup> GetAllGroups()
        {
            var resultCollection = new List<IGroup>();
            // Without a session this returns an empty list. Query errors are swallowed, so callers
            // cannot tell a failure from an empty table.
            if (_session == null)
            {
                return resultCollection;
            }
            
            try
            {
               resultCollection = new List<IGroup>(_session.QueryOver<Group>().List<IGroup>());
                
               
			}
            catch (Exception)
            {
                //ignore
            }
          return resultCollection;
        }

        public async Task<List<IGroup>> GetAllGroupsAsync()
        {
	        var resultCollection = new List<IGroup>();
	        if (_session == null)
		        return resultCollection;
            
	        try
	        {
		        // Polls every 10 ms on a pool thread until the session has no active transaction,
		        // then runs the query once the wait completes.
		        await Task.Run(async () =>
			        {
				        if (_session.Transaction.IsActive)
				        {
					        while (_session.Transaction.IsActive)
					        {
						        await Task.Delay(10);
					        }
				        }
			        });

		        IList<IGroup> collection = _session.QueryOver<Group>().List<IGroup>();
                
		        resultCollection = new List<IGroup>(collection);
	        }
	        catch (Exception ex)
	        {
		        IoC.Get<ILogger>().Warn(ex.Message);
                //ignore
	        }
	        return resultCollection;
        }

        public List<ITemplateGroup> GettAllTemplateGroups() 
		  {
			  // Opens a session first when none exists; unlike the other group readers, query
			  // errors are not caught here.
			  if (_session is null)
				  OpenNewSession(true);
			   return _session.QueryOver<TemplateGroup>().List<ITemplateGroup>().ToList();
		  }

        public List<IProtocolGroup> GetAllProtocolGroups()
        {
	        var resultCollection = new List<IProtocolGroup>();

	        if (_session == null)
	        {
		        return resultCollection;
	        }
	        
	        try
	        {
		        resultCollection =  _session.QueryOver<ProtocolGroup>().List<IProtocolGroup>().ToList();
	        }
	        catch (Exception e)
	        {
		        IoC.Get<ILogger>().Warn(e.Message);
		        //ignore
	        }

	        return resultCollection;
        }

        /// <summary>
        /// Both queries run on every call with no session check and no error handling.
        /// </summary>
        public List<ITestTypeGroup> GetAllTestTypeGroups()
        {
            return _session.QueryOver<TestTypeGroup>().List<ITestTypeGroup>().ToList();
        }

        public List<IMuscleGroup> GeAllMuscleGroups()
        {
            return _session.QueryOver<MuscleGroup>().List<IMuscleGroup>().ToList();
        }

        /// <summary>
        /// Returns all tests of a given template, only today's when ranked by date
        /// </summary>
        public List<ITestBase> GetTestsByDate(RankingTypes rankingType, ITemplate template)
        {
            var tests = new List<ITestBase>();
            // Passes the template typed as ITemplate; GetAllTests casts it to Template and returns
            // an empty list if the cast fails.
            tests = GetAllTests(RepAccessOptions.ByTemplate, new List<ITemplate>() { template});
            if (rankingType == RankingTypes.ByDate)
            {
                // Compares local calendar dates. For example, a test taken late yesterday is
                // dropped, and one taken at 00:05 today is kept.
                tests = tests.Where(t => t.Taken.Date == DateTime.Today).ToList().ToList();
            }

            return tests;
        }

        /// <summary>
        /// Retrieves a template by its templateId/gametypeId
        /// </summary>
        /// <param name="templateId"></param>
        /// <returns></returns>
        public ITemplate GetTemplate(int templateId)
        {
            // Checks the cache first and only queries the database on a miss.
            var templ = _templates?.FirstOrDefault(t => t.TemplateId == templateId);
            if (templ != null)
            {
                return templ;
            }

           
            // Criteria query on the mapped TemplateId property. UniqueResult returns null when no
            // row matches and throws if more than one row does.
            templ = _session.CreateCriteria<Template>()
                .Add(Restrictions.Eq("TemplateId", templateId))
                .UniqueResult<ITemplate>(); 
              
            if (templ != null)
            {
                // A fetched template is added to the cache, and the cache is created if no
                // templates were loaded yet, so the next lookup for it needs no query.
                if (_templates != null)
                {
                     _templates.Add(templ);
                }
                else
                {
                    _templates = new List<ITemplate> {templ};
                }
                return templ;
            }
            
            return null;
        }

        public bool NoErrorMessages
        {
            get => _noErrorMessages;
            set
            {
                if (value == _noErrorMessages)
                {
                    return;
                }

                _noErrorMessages = value;
                // Any change to this setting also clears _userWarned, so the user can be warned
                // again under the new setting.
                _userWarned = false;
            }
        }


        /// <summary>
        /// Retrieves a protocol by its gameprotocolid
        /// </summary>
        /// <returns></returns>
        public IProtocol GetProtocol(int protocolId)
        {
	        // Reads only the cache: returns null when protocols are not loaded yet or the id is
	        // not among them.
	        IProtocol protocol = null;
	        if (_protocols != null)
	        {
		        protocol = _protocols.FirstOrDefault(t => t.ProtocolId == protocolId);
	        }

	        return protocol;
        }

        #endregion
    }
}
