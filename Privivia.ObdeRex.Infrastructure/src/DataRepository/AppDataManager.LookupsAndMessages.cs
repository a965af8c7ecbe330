/*
 * Serves lookups for people, units, protocols, step types, positions and tests, first from the
 * in-memory caches (_people, _protocols) and otherwise through the shared NHibernate session
 * _session or short-lived sessions from NHibernateHelper. Units that have no unit type are purged,
 * and any template that prefers them is cleared and saved first. Incoming MessageForDataRepository
 * messages are dispatched to add, update, delete and persist helpers. The loaded and sent flags
 * make list-ready notifications go out once per load. Moving tests between protocols updates each
 * test's step and its HasTests flags, then deletes the emptied protocol.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.Protocol;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.System;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Services.Tools;
using FirebirdSql.Data.FirebirdClient;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Util;

namespace Privivia.ObdeRex.Infrastructure.DataRepository;

/// <summary>
///     This should be a singleton class
/// </summary>
public partial class AppDataManager : IAppDataManager, INotifyPropertyChanged, IHandle<MessageForDataRepository>
{
    /// <summary>
    ///     Returns the selected service.
    /// </summary>
    /// <param name="servicename">The name of the service.</param>
    /// <returns>The selected service.</returns>
    public IMiscService GetMiscService(NamesOfServices servicename)
    {
        // Stays null when no service has the requested name.
        IMiscService service = null;

        // With the shared session open, the query runs on it; otherwise a stateless session is
        // opened only for this query and disposed by the using block.
        if (_session != null)
        {
            // The whole MiscService table is loaded and then filtered in memory, so the first
            // match in list order wins.
            service = _session.QueryOver<MiscService>().List<IMiscService>().ToList()
                .FirstOrDefault(t => t.Name == servicename);
        }
        else
        {
            using (IStatelessSession statelessDataSession = NHibernateHelper.GetStatelessSession())
            {
                service = statelessDataSession.QueryOver<MiscService>().List<IMiscService>().ToList()
                    .FirstOrDefault(t => t.Name == servicename);
            }
        }

        return service;
    }

    /// <summary>
    ///     Returns the selected person.
    /// </summary>
    /// <param name="personId">The id of the person.</param>
    /// <returns>The selected person.</returns>
    public IPerson GetPerson(int personId, bool webUser = false, Guid uniId = default)
    {
        IPerson person = null;

        // There are three paths. A web user with a non-empty universal id is looked up by
        // UniversalId. A web user with Guid.Empty falls to the bare true case and gets null
        // without any query. Every other call is looked up by PersonId.
        switch (webUser)
        {
            case true when uniId != Guid.Empty:
                {
                    // The cache is checked first, and a database hit is added to _people so later
                    // calls are served from memory.
                    person = _people.FirstOrDefault(t => t.UniversalId == uniId);

                    if (person == null)
                    {
                        // All people are loaded and filtered in memory, and SingleOrDefault throws
                        // if two people share the same UniversalId.
                        person = _session.QueryOver<Person>().List()
                            .SingleOrDefault(p => p.UniversalId == uniId);

                        if (person != null)
                        {
                            _people.Add(person);
                        }
                    }

                    break;
                }
            case true:
                // A web user without a universal id has nothing to match on, so the result stays
                // null.
                break;
            default:
                {
                    person = _people.FirstOrDefault(t => t.PersonId == personId);

                    if (person == null)
                    {
                        // SingleOrDefault throws here if more than one person has the same
                        // PersonId.
                        person = _session.QueryOver<Person>().List()
                            .SingleOrDefault(p => p.PersonId == personId);

                        if (person != null)
                        {
                            _people.Add(person);
                        }
                    }

                    break;
                }
        }

        return person;
    }

    /// <summary>
    ///     Returns the units by unit type and channel.
    /// </summary>
    /// <param name="unitType">The unit type.</param>
    /// <param name="channel">The channel.</param>
    /// <returns>The units.</returns>
    public List<IUnit> GetUnits(IUnitType unitType, int channel)
    {
        List<IUnit> units = new List<IUnit>();

        // The lock lets only one caller at a time run the purge-and-read sequence over the units
        // and templates.
        lock (_lock)
        {
            try
            {
                if (_session != null)
                {
                    // All templates are loaded up front so their references to a unit can be
                    // cleared before that unit is deleted.
                    List<ITemplate> templates =
                        _session.QueryOver<Template>()?.List<ITemplate>()?.ToList();

                    IList<IUnit> unitsInDb = _session.QueryOver<Unit>().List<IUnit>();
                    // The loop walks a copy because it removes items from unitsInDb, and removing
                    // from the collection being enumerated would throw.
                    foreach (IUnit unit in unitsInDb.ToList())
                    {
                        // A unit with no unit type is purged. For example, if unit 7 has no type
                        // and two templates prefer it, both templates are saved with PreferredUnit
                        // set to null, then unit 7 is deleted.
                        if (unit.UnitType == null)
                        {
                            foreach (ITemplate template in templates
                                         .Where(t => t.UnitTypes.Any(tu => tu.PreferredUnit == unit))
                                         .ToList())
                            {
                                foreach (ITemplateUnit templateUnit in template.UnitTypes
                                             .Where(t => t.PreferredUnit == unit).ToList())
                                {
                                    templateUnit.PreferredUnit = null;
                                }

                                // Each template is saved before the unit is deleted, so no saved
                                // template still points at the deleted unit.
                                Persist(template);
                            }

                            // The unit is also dropped from the local list so the final filter
                            // cannot return it.
                            unitsInDb.Remove(unit);
                            Delete(unit);
                        }
                    }

                    // Only units whose UnitType equals the requested type are returned.
                    units.AddRange(unitsInDb.ToList().Where(t => Equals(t.UnitType, unitType)));
                }
            }
            catch (Exception e)
            {
                // Any failure is logged as two warnings and passed on to the caller.
                IoC.Get<ILogger>().Warn("[Data Repository] > Error on getting units");
                IoC.Get<ILogger>().Warn(e.Message);
                throw;
            }
        }

        // The result is never null, only possibly empty.
        return units;
    }

    /// <summary>
    ///     Returns the selected unit type.
    /// </summary>
    /// <param name="mseId">The id for the selected MSE.</param>
    /// <param name="mainboardId">The id for the selected mainboard.</param>
    /// <returns>The selected unit type.</returns>
    public IUnitType GetUnitType(byte mseId, byte mainboardId)
    {
        IList<UnitType> unitTypes;
        // A fresh session is opened just for this read and disposed before the in-memory match on
        // both MseId and MainboardId. The result is null when no pair matches.
        using (ISession statelessDataSession = NHibernateHelper.GetSession())
        {
            unitTypes = statelessDataSession.QueryOver<UnitType>().List();
        }

        return unitTypes.FirstOrDefault(t => t.MseId == mseId && t.MainboardId == mainboardId);
    }

    /// <summary>
    ///     Rolls back the object to the state in the database.
    /// </summary>
    /// <param name="objToRollBack">The object that should be rolled back.</param>
    /// <typeparam name="T">The object type.</typeparam>
    /// <returns></returns>
    public T RollBack<T>(T objToRollBack)
    {
        // Refresh reloads the entity's state from the database through the shared session,
        // discarding unsaved in-memory changes. The same instance is returned.
        _session.Refresh(objToRollBack);
        return objToRollBack;
    }

    /// <summary>
    ///     Returns the selected protocol step type.
    /// </summary>
    /// <param name="stepTypeId">The type of step.</param>
    /// <returns>The selected protocol step type.</returns>
    public IProtocolStepType GetProtocolStepType(int stepTypeId)
    {
        IProtocolStepType protocolStepType = null;
        // The id filter runs in the query, and the first row is returned, or null when there is
        // none.
        IList<ProtocolStepType> list = _session.QueryOver<ProtocolStepType>()
            .Where(t => t.ProtocolStepTypeId == stepTypeId).List();

        if (list.Any())
        {
            protocolStepType = list.FirstOrDefault();
        }

        return protocolStepType;
    }

    /// <summary>
    ///     Returns all protocol step types.
    /// </summary>
    /// <returns>A list with all the protocol step types in the database.</returns>
    public List<IProtocolStepType> GetAllProtocolStepTypes()
    {
        // Every step type is read through the shared session.
        return _session.QueryOver<ProtocolStepType>().List<IProtocolStepType>().ToList();
    }

    /// <summary>
    ///     Removes the selected person.
    /// </summary>
    /// <param name="personId">The id of the person.</param>
    public void RemovePerson(int personId)
    {
        // Only cached people are handled, so an id missing from _people does nothing.
        IPerson person = _people.FirstOrDefault(t => t.PersonId == personId);
        if (person != null)
        {
            // The person leaves the cache first. Then every test found for just this person with
            // SingleMuscle access is unloaded.
            _people.Remove(person);

            RepAccessOptions accessType = RepAccessOptions.SingleMuscle;

            List<IPerson> people = new List<IPerson> { person };

            List<ITestBase> tests = GetAllTests(accessType, people);
            foreach (ITestBase test in tests)
            {
                Unload(test);
            }
        }
    }

    /// <summary>
    ///     Retrieves the positions offset values
    /// </summary>
    /// <param name="person"></param>
    /// <param name="template"></param>
    /// <returns>Returns a list with the positions offsets</returns>
    public IList<DstPosition> GetDstPosOffset(IPerson person, ITemplate template)
    {
        try
        {
            // There are two query shapes: person and template together filter on both, and a
            // person alone filters on the person only. A null person falls through to the empty
            // list at the end. The strings "Person" and "Template" must match the mapped property
            // names of DstPosition.
            if (person != null && template != null)
            {
                IList dstPosList = _session.CreateCriteria<DstPosition>()
                    .Add(Restrictions.Eq("Person", person))
                    .Add(Restrictions.Eq("Template", template))
                    .List();

                IList<DstPosition> positions = new List<DstPosition>();

                // With no rows, the empty list created above is returned.
                if (dstPosList.Any())
                {
                    positions = dstPosList.Cast<DstPosition>().ToList();
                }

                return positions;
            }

            if (person != null && template == null)
            {
                IList dstPosList = _session.CreateCriteria<DstPosition>()
                    .Add(Restrictions.Eq("Person", person))
                    .List();

                IList<DstPosition> positions = new List<DstPosition>();

                if (dstPosList.Any())
                {
                    positions = dstPosList.Cast<DstPosition>().ToList();
                }

                return positions;
            }
        }
        catch (Exception ex)
        {
            // Query failures are written to the console and passed on to the caller.
            Console.WriteLine(ex);
            throw;
        }

        return new List<DstPosition>();
    }

    /// <summary>
    ///     Removes a result
    /// </summary>
    /// <param name="result">The result to be removed</param>
    public void DeleteResult(ITestResult result)
    {
        // The test is captured before the delete so the result can still be detached from it, and
        // the test is then saved without that result.
        ITestBase test = result.Test;
        Delete(result);
        test.RemoveResult(result);
        Persist(test);
    }
    
    /// <summary>
    ///     Retrieves a test
    /// </summary>
    /// <param name="testId"></param>
    /// <returns></returns>
    public ITestBase GetTest(int testId)
    {
        // The result is null when no test has this id, and SingleOrDefault throws if the query
        // yields more than one row.
        return _session.QueryOver<TestBase>().Where(t => t.TestId == testId).SingleOrDefault();
    }

    public void Test()
    {
    }
    
    /// <summary>
    ///     Updates a protocol property
    /// </summary>
    public void UpdateProtocolProperty(int protocolId, string propertyName)
    {
        // Only cached protocols are handled, so an unknown id returns without any work.
        IProtocol protocol = _protocols.FirstOrDefault(t => t.ProtocolId == protocolId);

        if (protocol is null) return;

        using (ISession statelessSession = NHibernateHelper.GetSession())
        {
            // Lock with LockMode.None attaches the cached protocol to the new session without a
            // version check, so its lazy collections can load. Count() then forces Steps or
            // OpenedBy to load, and any other property name loads nothing.
            statelessSession.Lock(protocol, LockMode.None);

            switch (propertyName)
            {
                case "Steps":
                    protocol.Steps.Count();
                    break;

                case "OpenedBy":
                    protocol.OpenedBy.Count();
                    break;
            }

            // The session is closed explicitly here, and the using block disposes it afterwards.
            statelessSession.Close();
        }
    }

    /// <summary>
    /// Uses the same attach-and-touch approach for a cached person. Only "Biometrics" forces a
    /// collection to load, while "OpenedBy" and unknown names load nothing.
    /// </summary>
    public void UpdatePersonProperty(int personId, string propertyName)
    {
        IPerson person = _people.FirstOrDefault(t => t.PersonId == personId);

        if (person is null) return;

        using (ISession statelessSession = NHibernateHelper.GetSession())
        {
            statelessSession.Lock(person, LockMode.None);

            switch (propertyName)
            {
                case "Biometrics":
                    person.Biometrics.Count();
                    break;

                case "OpenedBy":
                    break;
            }

            statelessSession.Close();
        }
    }

    /// <summary>
    /// Messages are dispatched by Action. Parameters[0] is cast to the entity type each action
    /// expects, so a missing or wrongly typed first parameter throws. The result actions are
    /// received but ignored here.
    /// </summary>
    public async Task HandleAsync(MessageForDataRepository message, CancellationToken ct)
    {
        switch (message.Action)
        {
            case MessageActions.InitializeTests:
                RetrieveAllTests();
                break;
            
            case MessageActions.AddTest:
                ITestBase testToAdd = (ITestBase)message.Parameters[0];
                AddNewTest(testToAdd);
                break;

            case MessageActions.RemoveTest:
                ITestBase testToRemove = (ITestBase)message.Parameters[0];
                Delete(testToRemove);
                break;

            case MessageActions.AddNewTemplate:
            // New and updated templates go through the same add-or-update path.
            case MessageActions.UpdateTemplate:
                ITemplate templateToUpdate = (ITemplate)message.Parameters[0];
                AddOrUpdateTemplate(templateToUpdate);
                break;

            case MessageActions.AddNewProtocol:
                IProtocol protocol = (IProtocol)message.Parameters[0];
                // Selections.New is passed for a new protocol, while UpdateProtocol below passes
                // Selections.Copy.
                AddOrUpdateProtocol(Selections.New, protocol);
                break;

            case MessageActions.DeleteProtocol:
                IProtocol protocolToPersist = (IProtocol)message.Parameters[0];
                DeleteProtocol(protocolToPersist);
                break;

            case MessageActions.RetrievePeopleList:
                // The people list is announced only once loading has finished and only once per
                // load. A request that arrives earlier publishes nothing.
                if (_peopleLoaded && !_peopleListSent)
                {
                    _peopleListSent = true;

                    MessageForPersonListViewModel listViewModel =
                        new MessageForPersonListViewModel(MessageActions.RetrievePeopleListResult);
                    // The notification is published on the UI thread so the receiving view model
                    // can update bound collections.
                    await _eventAggregator.PublishOnUIThreadAsync(listViewModel);
                }

                break;

            case MessageActions.RetrievePeopleListResult:
                break;

            case MessageActions.RetrieveProtocolListResult:
                break;

            case MessageActions.RetrieveProtocolList:
                if (_protocolsLoaded && !_protocolListSent)
                {
                    // The sent flag blocks repeat announcements until it is reset.
                    _protocolListSent = true;

                    MessageForProtocolListViewModel listViewModel =
                        new MessageForProtocolListViewModel(MessageActions.RetrieveProtocolListResult);
                    await _eventAggregator.PublishOnUIThreadAsync(listViewModel);
                }

                break;

            case MessageActions.RetrieveTemplateListResult:
                break;

            case MessageActions.RetrieveTemplateList:
                // ReloadProtocolsAndTemplates clears _templateListSent, so the template list can
                // be announced again after a reload.
                if (_templatesLoaded && !_templateListSent)
                {
                    _templateListSent = true;

                    MessageForTemplateList listViewModel = new MessageForTemplateList(MessageActions.RetrieveTemplateListResult);
                    await _eventAggregator.PublishOnUIThreadAsync(listViewModel);
                }

                break;

            case MessageActions.UpdateProtocol:
                IProtocol protocolFromSetup = (IProtocol)message.Parameters[0];
                AddOrUpdateProtocol(Selections.Copy, protocolFromSetup);

                break;

            case MessageActions.AddNewPerson:
                IPerson person = (IPerson)message.Parameters[0];
                AddNewPerson(person);
                break;

            case MessageActions.PersistAwaitingObjs:
                // Writes any objects that are waiting to be saved.
                PersistAwaitingObjects();
                break;
        }
    }

    public void TestsProtocolMigration(IProtocol oldProtocol, IProtocol newProtocol)
    {
        // Recomputes HasTests from the stored tests for both protocols, and each protocol is
        // persisted only if its flag changed. For example, if the old protocol's last test moved
        // away, its flag goes from true to false and it is saved. If the new protocol gets its
        // first test, its flag goes from false to true and it is saved too.
        bool oldHasTest = oldProtocol.HasTests;
        oldProtocol.HasTests = HasAnyTests(Selections.All, oldProtocol.ProtocolId);
        if (oldHasTest != oldProtocol.HasTests)
        {
            Persist(oldProtocol);
        }

        bool newHasTest = newProtocol.HasTests;
        newProtocol.HasTests = HasAnyTests(Selections.All, newProtocol.ProtocolId);
        if (newHasTest != newProtocol.HasTests)
        {
            Persist(newProtocol);
        }
    }

    /// <summary>
    ///     Removes a protocol
    /// </summary>
    /// <param name="newId">The id of the new protocol where the tests should be assigned to</param>
    /// <param name="oldId">The id of the protocol that will be deleted</param>
    public void RemoveProtocol(int newId, int oldId)
    {
        // Collects every test of all people whose step belongs to the protocol being removed.
        List<ITestBase> tests = GetAllTests(RepAccessOptions.AllTests, GetAllPeople().ToList()).Where(t => t.ProtocolStep.Protocol.ProtocolId == oldId)
            .ToList();

        foreach (ITestBase testBase in tests)
        {
            // The new step is the step in protocol newId with the same step type id. For example,
            // a test on step type 3 of the old protocol moves to the step of type 3 in the new
            // protocol. The change handler is detached before this swap and reattached afterwards,
            // so only the new step raises OnProtocolChanged for this test. A test whose step type
            // the new protocol lacks keeps its step.
            testBase.ProtocolStep = (TemplateProtocolStep)GetProtocol(newId).Steps
                .FirstOrDefault(t => t.ProtocolStepType.ProtocolStepTypeId == testBase.ProtocolStep.ProtocolStepType.ProtocolStepTypeId) ?? testBase.ProtocolStep;
            // Raises a "TestAdded" notification on the step the test now belongs to.
            testBase.ProtocolStep.Notify("TestAdded");
            
            Persist(testBase);
        }

        // The old protocol is deleted once its tests, if any, have moved.
        DeleteProtocol(GetProtocol(oldId));
    }

    /// <summary>
    ///     Returns a list of templates containing the protocol in use
    /// </summary>
    /// <param name="test">The test</param>
    /// <returns>A list of protocols</returns>
    public IEnumerable<IProtocol> GetTemplateProtocolList(ITestBase test)
    {
        IProtocol protocol = test.ProtocolStep.Protocol;
        
        ITemplate template = test.ProtocolStep.Template;

        // Returns the other cached protocols that have a step for the same template, excluding the
        // test's own protocol and the protocol with id 1.
        return _protocols.Where(t => t.ProtocolId != protocol.ProtocolId && t.ProtocolId != 1 && t.Steps
            .Any(s => (s as TemplateProtocolStep).Template.TemplateId == template.TemplateId)).ToList();
    }

    public void ReloadProtocolsAndTemplates()
    {
        // With these flags cleared, list requests publish nothing until loading finishes again,
        // and the template list can then be re-announced.
        _templatesLoaded = false;
        _protocolsLoaded = false;
        _templateListSent = false;
        
        // Protocols are reloaded on a background task, and the method returns without waiting for
        // it.
        Task.Factory.StartNew(RetrieveAllProtocols);
    }
}
