/*
 * Contract describing a sport type's name and how its personal record is named and formatted, and
 * whether that record needs a distance.
 */
namespace Privivia.ObdeRex.Domain.Interfaces.Common
{
    public interface ISportType
    {
        int SportTypeId { get; set; }

        string Name { get; set; }
        string PrTypeName { get; set; }

        string PrStringFormat { get; set; }
        bool PrRequiresDistance { get; set; }

    }
}
