/*
 * Maps one ordered part of an exercise instruction, with its text, image name and image bytes, to
 * the InstructionComponents table. It shares the InstructionId column with Instruction's
 * Components collection.
 */
using Privivia.ObdeRex.Domain.Entities.Instructions;
using FluentNHibernate;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Instructions;

public class InstructionComponentMap : ClassMap<InstructionComponent>
{
    public InstructionComponentMap()
    {
        Table("InstructionComponents");

        Not.LazyLoad();

        Id(_ => _.Id).GeneratedBy.Sequence("INSTRUCTIONCOMPONENT_SEQ");

        Map(_ => _.Sequence);

        Map(_ => _.ImageName);
        // The text is stored as a Firebird text BLOB rather than a VARCHAR.
        Map(_ => _.Text).CustomSqlType("BLOB SUB_TYPE TEXT SEGMENT SIZE 20").Length(5000);
        // Reveal.Member maps the non-public ImageData member, and its bytes go to the Image
        // column.
        Map(Reveal.Member<InstructionComponent>("ImageData"), "Image");

        References(_ => _.Instruction)
            .Cascade.None().Column("InstructionId").ForeignKey("FK_INSTRUCTION");
    }
}
