using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.Core.Logging;
using Castle.DynamicProxy;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.Protocol;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// Sets up what the program has when a test type runs: the IoC services (the data manager
    /// hands out a stored test's data and results, everything else answers with defaults) and a
    /// template with its units as the database rows describe them.
    /// </summary>
    internal static class Lab
    {
        public static readonly List<ITestData> StoredData = new();
        public static readonly List<ITestResult> StoredResults = new();
        /// <summary> The units the network proxy has connected. </summary>
        public static readonly List<IUnit> Connected = new();

        public static void Services()
        {
            StoredData.Clear();
            StoredResults.Clear();
            Connected.Clear();
            var generator = new ProxyGenerator();
            var dataManager = generator.CreateInterfaceProxyWithoutTarget<IAppDataManager>(new Answer(i =>
                i.Method.Name == "GetTestData" ? StoredData.ToList() :
                i.Method.Name == "GetTestResults" ? StoredResults.ToList() : null));
            var services = new Dictionary<Type, object>
            {
                { typeof(IEventAggregator), new EventAggregator() },
                { typeof(ILogger), NullLogger.Instance },
                { typeof(IAppDataManager), dataManager },
                { typeof(INetProxy), generator.CreateInterfaceProxyWithoutTarget<INetProxy>(new Answer(i =>
                    i.Method.Name == "get_Units" ? Connected : null)) },
                { typeof(ISystemSettings), generator.CreateInterfaceProxyWithoutTarget<ISystemSettings>(new Answer(_ => null)) },
            };
            IoC.GetInstance = (service, key) => services[service];
        }

        public static TemplateProtocolStep Step(TypeOfTest testType, TestConditionCode condition, string code,
            TriggerType trigger, params ITemplateUnit[] units)
        {
            var template = new Template(1)
            {
                Condition = new TestCondition { Id = (int)condition, Code = code },
                Trigger = new TestTrigger { TriggerType = trigger },
                TestType = Type(testType),
            };
            foreach (var unit in units)
            {
                template.AddTemplateUnit(unit);
                ((TemplateUnit)unit).Template = template;
            }

            return new TemplateProtocolStep(new ProtocolStepType()) { Template = template };
        }

        /// <summary>
        /// A template of the seeded test type, condition and unit types (MseId, MainboardId) saved
        /// as a user makes one (TemplateSave puts its step into protocol 1), and that step.
        /// </summary>
        public static TemplateProtocolStep SeededStep(TypeOfTest testType, TestConditionCode condition, TriggerType trigger,
            params (byte MseId, byte MainboardId)[] unitTypes)
        {
            var dataManager = IoC.Get<IAppDataManager>();
            var template = new Template(0)
            {
                Name = condition.ToString(),
                Description = condition.ToString(),
                TestType = (TestType)dataManager.GetTestType((int)testType),
                Condition = dataManager.GetTestCondition((int)condition),
                Trigger = new TestTrigger { TriggerType = trigger },
            };
            foreach (var (mseId, mainboardId) in unitTypes)
                template.AddTemplateUnit(new TemplateUnit { UnitType = dataManager.GetUnitType(mseId, mainboardId), IsPrimary = true, Template = template });
            dataManager.TemplateSave(template);
            return dataManager.GetProtocol(1).Steps.Cast<TemplateProtocolStep>().Single(s => s.Template == template);
        }

        /// <summary>
        /// A test of the step taken live by a new athlete: the connected unit chosen for the
        /// template's first unit, started, its sensor fed once the test listens, stopped and saved.
        /// </summary>
        public static async Task<T> Live<T>(TemplateProtocolStep step, IUnit unit, Func<TestType, TemplateProtocolStep, T> create,
            Action<Privivia.ObdeRex.Domain.Entities.Sensors.Sensor> feed) where T : TestBase
        {
            var templateUnit = (TemplateUnit)step.Template.UnitTypes[0];
            templateUnit.PreferredUnit = unit;
            var test = create((TestType)step.Template.TestType, step);
            test.Person = Athlete();
            test.Taken = DateTime.Now;
            test.UnitTypesList = step.Template.UnitTypes;
            var sensor = (Privivia.ObdeRex.Domain.Entities.Sensors.Sensor)templateUnit.PreferredSensor;

            Xunit.Assert.Equal(TestStartResult.NoError, test.Start());
            Xunit.Assert.True(System.Threading.SpinWait.SpinUntil(() => Attached(sensor), 5000));
            feed(sensor);
            await test.Stop();
            Xunit.Assert.True(test.SaveAll());
            return test;
        }

        /// <summary> The test loaded back after a new start of the program. </summary>
        public static async Task<TestBase> Restarted(ITestBase test)
        {
            await new AppBootstrapper().Start();
            return (TestBase)IoC.Get<IAppDataManager>().GetTest(test.TestId);
        }

        /// <summary> A new athlete of 75 kg, saved. </summary>
        public static Person Athlete()
        {
            var person = new Person(0) { FirstName = "Kari", LastName = "Lund" };
            person.Biometrics.Add(new Biometrics { DateAndTime = new DateTime(2026, 1, 1), Weight = 75 });
            person.Save();
            return person;
        }

        public static TestType Type(TypeOfTest testType)
        {
            var type = new TestType();
            Set(type, nameof(TestType.Id), (int)testType);
            return type;
        }

        /// <summary> A template unit of the unit type with the given MseId and class name. </summary>
        public static TemplateUnit Unit(byte mseId, string typeName, bool primary = true)
        {
            var unitType = new UnitType { TypeName = typeName, Name = typeName };
            Set(unitType, nameof(UnitType.MseId), mseId);
            return new TemplateUnit { UnitType = unitType, IsPrimary = primary };
        }

        /// <summary>
        /// A connected unit of the template unit's type, taken as the template unit's preferred
        /// unit, with the unit type as the unit reports it.
        /// </summary>
        public static T Connect<T>(TemplateUnit templateUnit) where T : Unit, new()
        {
            var unit = new T { UnitType = templateUnit.UnitType };
            templateUnit.PreferredUnit = unit;
            Connected.Add(unit);
            return unit;
        }

        /// <summary> Stored data of a test: samples keyed by timestamp, as TestData saves them. </summary>
        public static TestData Stored(ITestBase test, ITemplateUnit unit, IEnumerable<object[]> samples, int sampleRate = 1000)
        {
            var data = new TestData(test, unit) { SampleRate = sampleRate };
            foreach (var sample in samples)
                data.RawData[(int)sample[0]] = sample;
            data.SaveAll();
            data.RawData = null;
            StoredData.Add(data);
            return data;
        }

        /// <summary> True once a test listens to the sensor's data. </summary>
        public static bool Attached(Privivia.ObdeRex.Domain.Entities.Sensors.Sensor sensor) =>
            typeof(Privivia.ObdeRex.Domain.Entities.Sensors.Sensor).GetField("DataReceived", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(sensor) != null;

        public static void Set(object target, string property, object value)
        {
            var type = target.GetType();
            while (type.GetProperty(property, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly) == null)
                type = type.BaseType;
            type.GetProperty(property, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)
                .SetValue(target, value);
        }

        private class Answer : IInterceptor
        {
            private readonly Func<IInvocation, object> _answer;

            public Answer(Func<IInvocation, object> answer) => _answer = answer;

            public void Intercept(IInvocation invocation)
            {
                var value = _answer(invocation);
                var returnType = invocation.Method.ReturnType;
                invocation.ReturnValue = value ?? (returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null);
            }
        }
    }
}
