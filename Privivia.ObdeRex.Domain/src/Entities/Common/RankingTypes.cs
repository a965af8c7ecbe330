/*
 * Chooses between today's ranking (0) and an all-time ranking (1).
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum RankingTypes
    {
        TodaysRanking = 0,
        AllTimeRanking = 1,
        ByDate
    }
}
