using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Xunit;

namespace Privivia.ObdeRex.Tests.Data
{
    /// <summary>
    /// The persistence jobs through AppDataManager as the program's start joins it, on this run's
    /// database.
    /// </summary>
    public class AppDataManagerTests
    {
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
            Assert.Contains(dataManager.Protocols, p => p.ProtocolId == 1);
            Assert.NotNull(dataManager.Templates);
        }
            [Fact]
        public async Task APersonSavedIsThereAfterANewStart()
        {
            var person = new Person(0) { FirstName = "Ann", LastName = "Berg" };
            await Start();
            person.Save();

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

            Assert.DoesNotContain(person, dataManager.People);
            Assert.Null((await Start()).GetPerson(person.PersonId));
        }

        [Fact]
        public async Task AnUnknownIdIsAnsweredWithNothing()
        {
            var dataManager = await Start();

            Assert.Null(dataManager.GetPerson(987654));
            Assert.Null(dataManager.GetTest(987654));
        }
    }
}
