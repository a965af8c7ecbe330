/*
 * Checks Koos.Scoring: a dictionary of answers keyed by question code goes in, and a dictionary of
 * named subscale scores comes out.
 */
using System.Collections.Generic;
using Privivia.ObdeRex.Domain.Services.Calc;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    public class KoosTests
    {
        [Fact]
        public void AnswersGiveTheFiveSubscalesAndUnknownQuestionsAreIgnored()
        {
            var scores = Koos.Scoring(new Dictionary<string, int>
            {
                { "P1", 4 }, { "P2", 5 }, { "S1", 7 }, { "A1", 10 }, { "A2", 7 },
                { "SP1", 5 }, { "Q1", 4 }, { "X1", 4 },
            });

            // Dictionary equality compares every key, so an extra entry for the X1 answer would
            // fail this.
            Assert.Equal(new Dictionary<string, float>
            {
                { "Pain", 75 }, { "Symptoms", 75 }, { "ADL", 75 }, { "SportAndRec", 75 }, { "QOL", 75 },
            }, scores);
        }
    }
}
