/*
 * Maps an instruction as a one-to-one extension of its template, sharing the template's key, with
 * a video path and owned components.
 */
using FluentNHibernate.Mapping;
using Privivia.ObdeRex.Domain.Entities.Instructions;

namespace Privivia.ObdeRex.Domain.Mappings.Instructions;

public class InstructionMap : ClassMap<Instruction>
{
    public InstructionMap()
    {
        Table("Instructions");

        // The id is copied from Template, so Template must be set before the instruction is saved.
        Id(_ => _.InstructionId).GeneratedBy.Foreign("Template");
        Map(_ => _.VideoPath);
        HasOne(x => x.Template)
            .Constrained();

        
        // Components removed from this collection are deleted.
        HasMany(_ => _.Components)
            .Cascade.AllDeleteOrphan().LazyLoad().KeyColumn("InstructionId");
    }
}
