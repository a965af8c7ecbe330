/*
 * Record access conditions: none, or by template, protocol, person, step, created, updated or
 * type.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum RepAccessOptions
    {
        NoCondition,
        Template,
        Protocol,
        Person,
        PersonNoRawOrPvm,
        ProtocolStep,
        Created,
        Updated,
        ByType
    }
}
