/*
 * Central data contract: it exposes cached lists of templates, tests, protocols and people, looks
 * up single records by id, and wraps persistence in generic save, persist, restore, merge, delete
 * and unload calls. Initialize, OpenSession and ReinitializeSession return Task, while
 * CloseSession, CloseAndClear and FlushTheSession are synchronous. Listeners learn of reloaded
 * lists through the Loaded and Reload events. A large set of maintenance and migration routines
 * rewrites stored sprint, shuttle, laps, Dynaspeed and EMG data, and some of them have Count and
 * Abort companions.
 */
using System.Collections;
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.System;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Interfaces.Repository
{
    public interface IAppDataManager : INotifyPropertyChanged
    {
        bool TestsAvailabilityChecked { get; set; }

        bool NoErrorMessages { get; set; }

        NamingConvention NamingConvention { get; set; }

        event EventHandler PeopleListLoaded;


        event EventHandler ProtocolsListLoaded;
        event EventHandler TestsListLoaded;
        event EventHandler ReloadPeopleGroups;
        event EventHandler ReloadProtocolGroups;
        event EventHandler ReloadTemplateGroups;
        bool CanEnroll { get; }

        bool DefaultSessionActive { get; }


        /// <summary>
        /// These properties have no setter, but they return mutable List&lt;T&gt; objects, so a
        /// caller can still add or remove items in them.
        /// </summary>
        List<ITemplate> Templates { get; }

        List<ITestBase> Tests { get; }

        List<IProtocol> Protocols { get; }

        List<IPerson> People { get; }

        List<ITemplate> GetAllTemplates(List<TypeOfTest> exceptionList = null);

        /// <summary>
        /// T only types the parameters list; the RepAccessOptions value passed with it decides how
        /// the list is used.
        /// </summary>
        List<ITestBase> GetAllTests<T>(RepAccessOptions option, List<T> parameters);

        List<IProtocol> GetAllProtocols(bool exceptHidden = true);

        IEnumerable<IPerson> GetAllPeople();

        List<IGroup> GetAllGroups();

        /// <summary>
        /// GetAllGroupsAsync returns the same element type as GetAllGroups, wrapped in a Task.
        /// </summary>
        Task<List<IGroup>> GetAllGroupsAsync();


        List<IProtocolGroup> GetAllProtocolGroups();

        List<ITestTypeGroup> GetAllTestTypeGroups();

        List<IMuscleGroup> GeAllMuscleGroups();

        List<ITestBase> GetTestsByDate(RankingTypes rankingType, ITemplate template);

        ITemplate GetTemplate(int templateId);

        IProtocol GetProtocol(int protocolId);

        IMiscService GetMiscService(NamesOfServices name);

        IProtocolStepType GetProtocolStepType(int stepTypeId);

        List<IProtocolStepType> GetAllProtocolStepTypes();

        /// <summary>
        /// Besides the int id, the lookup takes a webUser flag and a Guid, which match
        /// IPerson.WebUser and IPerson.UniversalId. Both are optional.
        /// </summary>
        IPerson GetPerson(int personId, bool webUser = false, Guid uniId = default);
        List<IUnit> GetUnits(IUnitType unittype, int channel);

        /// <summary>
        /// Generic over the object's type, so the caller gets back a value typed as the one it
        /// passed in.
        /// </summary>
        T RollBack<T>(T objToRollBack);


        List<ITestTypeGroup> GetTestTypeGroups();

        ITestType GetTestType(int testTypeId);

        List<ITestType> GetAllTestTypes();

        Task Initialize(bool dummy = false);

        void RemovePerson(int personId);

        void DeleteResult(ITestResult result);

        ITestBase GetTest(int testId);

        void Test();

        void UpdateProtocolProperty(int protocolId, string propertyName);

        void UpdatePersonProperty(int personId, string propertyName);

        void TestsProtocolMigration(IProtocol oldProtocol, IProtocol newProtocol);

        IEnumerable<IProtocol> GetTemplateProtocolList(ITestBase test);

        List<ITestData> GetTestData(ITestBase test);

        void ReloadProtocolsAndTemplates();

        List<ITestResult> GetTestResults(ITestBase test);

        void TemplateSave(ITemplate newTemplate);

        bool ProtocolUsed(IProtocolStep protocolStep);
        void UpdateTestsWeight(IBiometrics biometrics);

        /// <summary>
        /// SaveOrUpdate, Persist, Restore, Delete, DeleteMany, Merge and Unload are all generic
        /// over the entity type. Only Persist reports an outcome, as a bool, and Delete returns a
        /// T.
        /// </summary>
        void SaveOrUpdate<T>(T saveObject);

        bool Persist<T>(T persistObject);

        void Restore<T>(T restoreObject);

        T Delete<T>(T objectToDelete);

        void DeleteMany<T>(List<T> objectsToDelete);
        List<ITemplateGroup> GettAllTemplateGroups();

        // migration update of sprint results from legacy
        void UpdateLegacySprintTests(bool invertData);

        /// <summary>
        /// Takes the same invertData flag as UpdateLegacySprintTests, so the count and the later
        /// update use the same selection; AbortSprintLegacyUpdate is the matching abort call.
        /// </summary>
        int CountLegacySprintToUpdate(bool invertData);
        /// <summary>
        /// Pairs with RecalcLaserSprintTests and AbortLaserSprintRecalc in the same way that the
        /// legacy count pairs with its update.
        /// </summary>
        int CountLaserSprintToUpdate();

        void RecalcLaserSprintTests();

        void AbortSprintLegacyUpdate();


        void AbortLaserSprintRecalc();

        void DbaseCleanUp();

        IList<DstPosition> GetDstPosOffset(IPerson person, ITemplate template);

        void FixResultsPrimaryKey();

        void FixPolingTests();

        void Unload<T>(T objectToUnload);
        void CheckCollection(AppSections collection);

        void Merge<T>(T objectToMerge);

        /// <summary>
        /// id and personId default to 0, and the Selections value chooses what is checked.
        /// </summary>
        bool HasAnyTests(Selections selection, int id = 0, int personId = 0);

        MlSettings GetSettings();

        void AddBiometrics();

        void BlockUnblockEnroll(bool shouldBlock);

        void DropAllConstraints();

        // This is a bypass solution for the updating the unit info of the shuttle results
        void UpdateShuttleTestResults();

        void RsiValueCorrection();

        void UpdateDynaspeedTests(string whatToUpdate);

        string CalculateSprintResultsUpdateTime();

        (string, bool) UpdateSprintResultsDb86(bool status = false);
        void ConvertToStepDetectionSprint();
        void RecalcDsTests();

        void RemoveImuStepDetection();

        void TemplatesEmgNorm();

        void RecalcAllSpeed();

        void UpdatePeopleVelOn20M();

        void UpdateStartModeAndTemplateUnits();

        void UpdateSprintStartMode();

        void UpdateLapsAndShuttleStartMode();

        Task ReinitializeSession();

        Task OpenSession();

        void CloseSession();

        void CloseAndClear();

        void RemoveBasicFlagFromTgTestResults();

        void RemoveStandardResistedSprintTests();
        /// <summary>
        /// Takes an untyped object and returns T, so the caller chooses the target type.
        /// </summary>
        T UnProxy<T>(object obj);

        void UpdateSprintStepDetectionUnits();


        ITestCondition GetTestCondition(int i);

        /// <summary>
        /// The unit type is looked up by two byte values; ISensor exposes MseId as an int.
        /// </summary>
        IUnitType GetUnitType(byte mseId, byte mainboardId);


        void FlushTheSession();
    }
}
