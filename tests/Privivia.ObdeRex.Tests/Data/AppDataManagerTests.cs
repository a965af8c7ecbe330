/*
 * Starts the program through AppBootstrapper and then uses the IAppDataManager it registers to
 * save, find and delete people, protocols, templates and tests on the database shared by the whole
 * test run. Reading back after a second Start checks that a change reached the database and not
 * only the loaded lists. Taken and Jump save a person and seed a template step before building a
 * test object, which SaveAll or Persist then writes. Lookups have to allow for rows that other
 * tests of the run have stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.Protocol;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Infrastructure.DataRepository;
using Xunit;

namespace Privivia.ObdeRex.Tests.Data
{
    /// <summary>
    /// The persistence jobs through AppDataManager as the program's start joins it, on this run's
    /// database.
    /// </summary>
    public class AppDataManagerTests
    {
        /// <summary>
        /// Each call starts the program anew and returns the data manager that start registered in
        /// IoC, so a later call reads the database again.
        /// </summary>
        private static async Task<IAppDataManager> Start()
        {
            await new AppBootstrapper().Start();
            return IoC.Get<IAppDataManager>();
        }

        [Fact]
        public async Task StartOpensTheDatabaseAndLoadsTheLists()
        {
            var dataManager = await Start();

            Assert.True(dataManager.DefaultSessionActive);
            Assert.NotNull(dataManager.People);
            Assert.NotNull(dataManager.Tests);
            // Protocol 1 is expected after every start, and the template tests below look for
            // their steps in it.
            Assert.Contains(dataManager.Protocols, p => p.ProtocolId == 1);
            Assert.NotNull(dataManager.Templates);
        }
            [Fact]
        public async Task APersonSavedIsThereAfterANewStart()
        {
            var person = new Person(0) { FirstName = "Ann", LastName = "Berg" };
            await Start();
            person.Save();

            // The second start reads the person from the database, so the object found is a
            // different instance from the one saved.
            var again = (await Start()).GetPerson(person.PersonId);

            Assert.NotSame(person, again);
            Assert.Equal("Berg", again.LastName);
        }

        [Fact]
        public async Task ADeletedPersonIsGoneWithTheRowsOnIt()
        {
            var dataManager = await Start();
            var person = new Person(0) { FirstName = "Ole", LastName = "Dahl" };
            dataManager.People.Add(person);
            person.Save();

            person.Delete();

            // Delete takes the person out of the loaded list at once, and a new start finds no row
            // either.
            Assert.DoesNotContain(person, dataManager.People);
            Assert.Null((await Start()).GetPerson(person.PersonId));
        }

        [Fact]
        public async Task AProtocolWithoutTestsIsRemoved()
        {
            var protocol = new Protocol { Name = "Spare", Steps = new List<IProtocolStep>() };
            (await Start()).Persist(protocol);
            // The protocol is persisted on one start and removed on a later one, so the removal
            // acts on the loaded copy; the cast reaches RemoveProtocol on the concrete class.
            var dataManager = (AppDataManager)await Start();

            dataManager.RemoveProtocol(1, protocol.ProtocolId);

            Assert.Null(dataManager.GetProtocol(protocol.ProtocolId));
        }

        [Fact]
        public async Task ATemplateIsSavedBesideAProtocolStepThatIsNoTemplateStep()
        {
            var dataManager = await Start();
            var notes = new Protocol { Name = "Notes", Steps = new List<IProtocolStep>() };
            dataManager.Persist(notes);
            // A plain step, not a TemplateProtocolStep, in another protocol; the restart below
            // loads it before the template is saved.
            dataManager.Persist(new ProtocolStep { Protocol = notes, Name = "Warm-up", Position = 1, ProtocolStepType = dataManager.GetProtocolStepType(1) });
            await Start();

            var template = Calc.Lab.SeededStep(TypeOfTest.JumpTest, TestConditionCode.Cmj, TriggerType.Manual, (7, 21)).Template;

            // The saved template must show up in protocol 1 as a TemplateProtocolStep after one
            // more start.
            Assert.Contains((await Start()).GetProtocol(1).Steps, s => s is TemplateProtocolStep t && t.Template.TemplateId == template.TemplateId);
        }

        [Fact]
        public async Task AnUnknownIdIsAnsweredWithNothing()
        {
            var dataManager = await Start();

            // An id that no row has gives null, not an exception, for both people and tests.
            Assert.Null(dataManager.GetPerson(987654));
            Assert.Null(dataManager.GetTest(987654));
        }
            /// <summary>
        /// A test of the seeded test type and condition, taken now by the person (saved) on a new
        /// template with a unit of the seeded unit type (TemplateSave puts its step into protocol 1).
        /// </summary>
        internal static (T Test, TemplateUnit Unit) Taken<T>(TypeOfTest type,
            TestConditionCode condition, byte mseId, byte mainboardId, Person person) where T : TestBase
        {
            var step = Calc.Lab.SeededStep(type, condition, TriggerType.Manual, (mseId, mainboardId));
            // The seeded template's first unit type must be a TemplateUnit, or the cast throws.
            var unit = (TemplateUnit)step.Template.UnitTypes[0];
            person.Save();

            // A type parameter can only be built with new() when its constructor takes no
            // arguments, so reflection calls T's constructor that takes the test type, the step
            // and the flag. A T without such a constructor fails with MissingMethodException.
            var test = (T)Activator.CreateInstance(typeof(T), (TestType)step.Template.TestType, step, true);
            test.Person = person;
            test.Taken = DateTime.Now;
            return (test, unit);
        }

        /// <summary>
        /// A counter-movement jump on the contact mat with one result and one stored sample.
        /// </summary>
        private static JumpTest Jump(IAppDataManager dataManager)
        {
            var (test, mat) = Taken<JumpTest>(TypeOfTest.JumpTest, TestConditionCode.Cmj, 7, 21,
                new Person(0) { FirstName = "Kari", LastName = "Lund" });
            test.Results.Add(new JumpTestResult(test));
            var data = new TestData(test, mat) { SampleRate = 1000 };
            data.RawData[0] = new object[] { 0, (byte)1 };
            test.Data.Add(data);
            return test;
        }

        [Fact]
        public async Task ATestSavedWithResultsAndSamplesLoadsBack()
        {
            var test = Jump(await Start());

            // SaveAll reports success as a bool, and the lines below read the results and data
            // back on a new start.
            Assert.True(test.SaveAll());

            var dataManager = await Start();
            var stored = dataManager.GetTest(test.TestId);
            Assert.Single(dataManager.GetTestData(stored));
            Assert.Single(dataManager.GetTestResults(stored));
        }
            [Fact]
        public async Task TestsAreFoundByPersonTemplateStepDateAndTestType()
        {
            var test = Jump(await Start());
            test.SaveAll();
            var dataManager = await Start();

            var byPerson = dataManager.GetAllTests(RepAccessOptions.ByPerson, new List<IPerson> { test.Person });
            var byTemplate = dataManager.GetAllTests(RepAccessOptions.ByTemplate, new List<ITemplate> { test.ProtocolStep.Template });
            var byStep = dataManager.GetAllTests(RepAccessOptions.ByProtocolStep, new List<IProtocolStep> { test.ProtocolStep });
            var today = dataManager.GetTestsByDate(RankingTypes.ByDate, test.ProtocolStep.Template);
            var byTemplateAndPerson = dataManager.GetAllTests(RepAccessOptions.ByTemplateByPerson, new List<IPerson> { test.Person });
            var byType = dataManager.GetAllTests(RepAccessOptions.ByTypeOfTest, new List<TypeOfTest> { TypeOfTest.JumpTest });

            // Each of these lookups is narrowed to this test's new person or template, so it must
            // find exactly this test. The lookup by type may also return jump tests saved by other
            // tests of the run, so it only has to contain this one and hold nothing but JumpTest
            // objects.
            Assert.All(new[] { byPerson, byTemplate, byStep, today, byTemplateAndPerson }, found => Assert.Equal(test.TestId, Assert.Single(found).TestId));
            Assert.Contains(byType, t => t.TestId == test.TestId);
            Assert.All(byType, t => Assert.IsType<JumpTest>(t));
        }

        [Fact]
        public async Task ADeletedTestTakesItsResultsAndSamplesWithIt()
        {
            var dataManager = await Start();
            var test = Jump(dataManager);
            test.SaveAll();

            // No restart follows, so the deletion has to show on the same data manager, both for
            // the test and for the results and data tied to it.
            dataManager.Delete(test);

            Assert.Null(dataManager.GetTest(test.TestId));
            Assert.Empty(dataManager.GetTestData(test));
            Assert.Empty(dataManager.GetTestResults(test));
        }

        [Fact]
        public async Task ATemplateKeepsOneNoiseLevelPerVariable()
        {
            var dataManager = await Start();
            var template = Calc.Lab.SeededStep(TypeOfTest.JumpTest, TestConditionCode.Cmj, TriggerType.Manual, (7, 21)).Template;
            // Two different variables give two noise levels, and both must come back after the
            // restart.
            template.NoiseLevels.Add(new NoiseLevel { Template = template, Variable = Variable.ConcentricDisplacement, Min = 5 });
            template.NoiseLevels.Add(new NoiseLevel { Template = template, Variable = Variable.ConcentricVelocityAverage, Min = 0.1 });
            dataManager.Persist(template);

            var stored = (await Start()).GetTemplate(template.TemplateId);

            Assert.Equal(2, stored.NoiseLevels.Count);
        }

        [Fact]
        public async Task ATemplateKeepsEachSettingUnderItsOwnKey()
        {
            var dataManager = await Start();
            var template = Calc.Lab.SeededStep(TypeOfTest.JumpTest, TestConditionCode.Cmj, TriggerType.Manual, (7, 21)).Template;
            // Two keys set on one template must come back with their own values, with neither
            // overwriting the other.
            template.SetProperty("StartMode", "1");
            template.SetProperty("Mode", "2");
            dataManager.Persist(template);

            var stored = (await Start()).GetTemplate(template.TemplateId);

            Assert.Equal("1", stored.GetProperty("StartMode"));
            Assert.Equal("2", stored.GetProperty("Mode"));
        }
    }
}
