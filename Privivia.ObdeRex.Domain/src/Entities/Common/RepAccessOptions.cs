/*
 * Record access conditions: none, or by template, protocol, person, step, created, updated or
 * type.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum RepAccessOptions
    {
        Normal,
        ByTemplate,
        ByProtocol,
        ByPerson,
        PersonNoRawOrPvm,
        ByProtocolStep,
        Created,
        Updated,
        ByTypeOfTest,
        ByTemplateByPerson,
        FilteredByPersonsCondition,
        ReadTests,
        SingleMuscle,
        AllTests,
        InclView
    }
}
