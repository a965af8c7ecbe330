using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// Contacts on a trigger mat: a stored test is recalculated from the mat's edges
    /// ([timestamp, 1 = falling (contact) / 0 = rising (release)]).
    /// </summary>
    public class ContactTimeTests
    {
        [Fact]
        public void ContactsGiveTimesFrequencyAndAverageAndAContactUnderTheMinimumIsDropped()
        {
            Lab.Services();
            var mat = Lab.Unit(9, nameof(TriggerUnit));
            var step = Lab.Step(TypeOfTest.ContactTimeTest, TestConditionCode.Ct, "CT", TriggerType.Automatic, mat);
            step.Template.SetProperty("MinContactTime", "50");
            var test = new ContactTimeTest(Lab.Type(TypeOfTest.ContactTimeTest), step);
            Lab.Set(test, nameof(TestBase.TestId), 7);
            test.Person = new Person(1);
            test.TimestampOffset = 1000;
            Lab.Stored(test, mat, new[]
            {
                new object[] { 1000, (byte)1 }, new object[] { 1200, (byte)0 },
                new object[] { 1500, (byte)1 }, new object[] { 1530, (byte)0 },
                new object[] { 2000, (byte)1 }, new object[] { 2250, (byte)0 },
            });

            test.Recalculate();
            test.CalculateResults();

            var contacts = test.Results.Cast<ContactTimeTestResult>().ToList();
            Assert.Equal(new[] { 200, 250 }, contacts.Select(c => c.ContactTime));
            Assert.Equal(new[] { 0, 1000 }, contacts.Select(c => c.Time));
            Assert.Equal(1.25, test.TotalTime, 3);
            Assert.Equal(1.6, test.Frequency, 3);
            Assert.Equal(225, test.AverageContactTime);
        }
    }
}
